/*
 * Writes timestamped Info and Err lines to the application log, echoes info to the console and
 * collects logged exceptions in Errors. GetValue parses the line format that WriteMessage
 * produces, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraTix.FileAccessLayer.Interface;

namespace ZalraTix.FileAccessLayer
{
	public class RegistrationLog : IRegistrationLog
	{
		/// <summary>
		/// Static, so it applies to every instance, and each constructor resets it to false.
		/// </summary>
		public static bool ShowErrorsOnScreen { get; set; }

		public RegistrationLog(IVeldaliaFileSystem fileSystem, bool deleteOldLogFile = false)
		{
			FileSystem = fileSystem;
			if (deleteOldLogFile)
				FileSystem.DeleteLogFile();
			Errors = new List<Exception>();
			ShowErrorsOnScreen = false;
		}

		/// <summary>
		/// Per instance: the first entry an instance writes gets an extra blank line, which
		/// separates runs in a shared log.
		/// </summary>
		private bool _firstTimeUp = true;

		public void Info(string message)
		{
			Console.WriteLine(message);
			WriteMessage("Info  " + message);
		}

		public void Error(string errorMessage)
		{
			WriteMessage("Err   " + errorMessage);
		}

		public void KeyValuePair(string key, string value)
		{
			var formattedKeyValuePairMessage = $"{key}: {value}";
			Info(formattedKeyValuePairMessage);
		}

		public string GetValue(string key)
		{
			// timestamp "Info" key:  value
			try
			{
				var contents = FileSystem.ReadLogFile().ToList();
				var searchString = "Info  " + key + ":";
				var lastEntry = contents.FindLast(l => l.Contains(searchString));
				if (!string.IsNullOrWhiteSpace(lastEntry))
				{
					var index = lastEntry.IndexOf(searchString);
					// Skips the space after the colon. For example, KeyValuePair("Port", "1433")
					// logs Info  Port: 1433, and GetValue("Port") returns 1433. A missing key or
					// an unreadable log gives an empty string.
					return lastEntry.Substring(index + searchString.Length + 1).Trim();
				}
			}
			catch
			{

			}
			return "";
		}

		public void Error(Exception error)
		{
			Errors.Add(error);
			if (ShowErrorsOnScreen) Console.WriteLine(@"Error: " + error.Message);
			WriteMessage($@"Err   {error.Message}{Environment.NewLine}Stack Trace: {error}");
		}

		public void File(string fileName, string contents)
		{
			FileSystem.WriteContentsToFile(fileName, contents);
		}

		public IVeldaliaFileSystem FileSystem { get; }

		public List<Exception> Errors { get; }

		private void WriteMessage(string message)
		{
			var spacer = _firstTimeUp ? Environment.NewLine : "";
			// Each entry starts with a line break, so the newest line is never newline-terminated.
			var entry = $"{spacer}{Environment.NewLine}{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}";
			FileSystem.WriteMessageToAppLog(entry);
			_firstTimeUp = false;
		}
	}
}
