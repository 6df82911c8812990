using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ZalraTix.DataAccessLayer.Config;
using ZalraTix.FileAccessLayer;

namespace ZalraTix.Scripts
{
	/// <summary>
	/// Runs the SQL scripts shipped inside the program as embedded resources against the Veldalia
	/// database.
	/// </summary>
	public class VELDALIAScript
	{
		private const string ResourcePrefix = "ZalraTix.Scripts.";

		/// <summary>
		/// The start of this run's window, in the "yyyy/MM/dd HH:mm:ss" form of environ.ini; scripts
		/// receive it as @LastRunDateTime.
		/// </summary>
		public static string LastRunDateTime { get; set; }

		public static string ProviderBillingRuleCheck => "ProviderBillingRuleCheck.sql";

		/// <summary>
		/// One result set: its column names and its rows, each row's values keyed by column.
		/// </summary>
		public class ScriptResult
		{
			public List<string> Columns { get; } = new List<string>();
			public List<Dictionary<string, object>> Rows { get; } = new List<Dictionary<string, object>>();
		}

		public class ScriptFile
		{
			public string FileName { get; set; }
			public string Contents { get; set; }
		}

		/// <summary>
		/// Runs the named script through Setup.VeldaliaSqlConnectionString and returns one
		/// ScriptResult for each result set, in order.
		/// </summary>
		public static List<ScriptResult> ExecuteScript(string script)
		{
			var results = new List<ScriptResult>();
			using (var connection = new SqlConnection(Setup.VeldaliaSqlConnectionString))
			using (var command = new SqlCommand(ReadScript(script), connection))
			{
				var lastRun = DateTime.ParseExact(LastRunDateTime, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
				command.Parameters.AddWithValue("@LastRunDateTime", lastRun);
				connection.Open();
				using (var reader = command.ExecuteReader())
				{
					do
					{
						var result = new ScriptResult();
						for (var i = 0; i < reader.FieldCount; i++)
						{
							result.Columns.Add(reader.GetName(i));
						}

						while (reader.Read())
						{
							result.Rows.Add(result.Columns.ToDictionary(c => c, c => reader[c]));
						}

						results.Add(result);
					}
					while (reader.NextResult());
				}
			}

			return results;
		}

		public static List<ScriptFile> GetAllScriptFiles()
		{
			return Assembly.GetExecutingAssembly().GetManifestResourceNames()
				.Where(n => n.StartsWith(ResourcePrefix) && n.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
				.Select(n => n.Substring(ResourcePrefix.Length))
				.Select(f => new ScriptFile {FileName = f, Contents = ReadScript(f)})
				.ToList();
		}

		private static string ReadScript(string script)
		{
			using (var reader = new StreamReader(EmbeddedResourceFile.GetResourceStream(ResourcePrefix + script)))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
