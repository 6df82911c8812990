/*
 * Concrete file access for the application. It reads ini keys through the Windows profile API,
 * writes them by rewriting the file's lines, and appends to a log file named after the running
 * executable. The log path is fixed in the constructor and also decides where WriteContentsToFile
 * puts its files. Several methods swallow or print their exceptions instead of throwing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ZalraTix.FileAccessLayer.Interface;
using System.Linq;

namespace ZalraTix.FileAccessLayer
{
	public class VeldaliaFileSystem : IVeldaliaFileSystem
	{
		[DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
		private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder val, int size, string filepath);

		[DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
		private static extern long WritePrivateProfileString(string section, string key, string val,
		   string filePath);

		/// <param name="appLogFolder">Specify a writable folder if the application log file name and folder should be different from the application's path and name</param>
		public VeldaliaFileSystem(string appLogFolder = null)
		{
			var applicationPath = Install.ApplicationFiles.AppPath;
			if (string.IsNullOrWhiteSpace(appLogFolder))
				appLogFolder = Path.GetDirectoryName(applicationPath) ?? "";

			// For example, an application at C:\App\tool.exe with no folder given logs to
			// C:\App\tool.log.
			AppLogFilePath = Path.Combine(appLogFolder, Path.GetFileNameWithoutExtension(applicationPath)) + ".log";
		}

		public string AppLogFilePath { get; }

		public string GetIniSetting(string settingsFilePath, string sectionName, string settingName)
		{
			var temp = new StringBuilder(255);
			// The 255-character buffer caps values at 254 characters. A missing file or key
			// returns the empty default.
			GetPrivateProfileString(sectionName, settingName, "", temp, 255, settingsFilePath);
			return temp.ToString();
		}

		public void SaveIniSetting(string settingsFilePath, string sectionName, string settingName, string settingValue)
		{
			// A missing file is started with the VELDALIA section header so that the profile API
			// can read the keys back.
			var fileContents = File.Exists(settingsFilePath)
				? File.ReadAllLines(settingsFilePath).ToList()
				: new System.Collections.Generic.List<string> { "[VELDALIA]" };

			var text = $"{settingName}={settingValue}";
			// Matches the exact-case prefix NAME= including the equals sign, so SQLSERVER does not
			// match SQLSERVERX=. The last such line is replaced; otherwise the pair is appended at
			// the end of the file.
			var i = fileContents.FindLastIndex(s => s.StartsWith($"{settingName}="));
			if (i >= 0)
				fileContents[i] = text;
			else
				fileContents.Add(text);

			File.WriteAllLines(settingsFilePath, fileContents);
		}

		public void WriteMessageToAppLog(string message)
		{
			try
			{
				// Appends without a line break; RegistrationLog puts the line breaks at the start
				// of each entry.
				File.AppendAllText(AppLogFilePath, message);
			}
			catch (Exception e)
			{
				Console.WriteLine("Unable to write to log file:" + Environment.NewLine + e.Message);
			}
		}

		public void WriteContentsToFile(string fileName, string contents)
		{
			// Files go beside the log file and overwrite any existing file of that name.
			File.WriteAllText(Path.Combine(Path.GetDirectoryName(AppLogFilePath), fileName), contents);
		}

		public bool FileExists(string path)
		{
			return File.Exists(path);
		}

		public bool DirectoryExists(string folderPath)
		{
			return Directory.Exists(folderPath);
		}

		public void SaveFile(string filePath, string contents)
		{
			File.WriteAllText(filePath, contents);
		}

		public void DeleteLogFile()
		{
			try
			{
				// Failures, such as the file being locked, are ignored.
				if (FileExists(AppLogFilePath))
					File.Delete(AppLogFilePath);
			}
			catch
			{

			}
		}

		public string[] ReadLogFile()
		{
			if (FileExists(AppLogFilePath))
				return File.ReadAllLines(AppLogFilePath);
			// An absent log reads as no lines rather than as an error.
			return new string[0];
		}

		public void DeleteFile(string filePath)
		{
			try
			{
				File.Delete(filePath);
			}
			catch
			{

			}
		}

		public void MoveDirectory(string sourceFolderPath, string destinationFolderPath)
		{
			try
			{
				// Failures are swallowed, so callers must check the destination to learn whether
				// the move happened.
				Directory.Move(sourceFolderPath, destinationFolderPath);
			}
			catch
			{
			}
		}

		public void CreateDirectory(string folder)
		{
			// Also creates missing parent folders, and does nothing if the folder already exists.
			Directory.CreateDirectory(folder);
		}
	}
}
