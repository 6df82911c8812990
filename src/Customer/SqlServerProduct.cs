/*
 * Probes SQL Server instances with Windows integrated authentication and a six-second connection
 * timeout. The instance constructor connects synchronously to one named server, reads its version
 * row and database names, and copies formatted results into get-only properties. The static
 * AutoDetectSqlServer first tries the server named in settings, then the registry server, then
 * probes the local default instance and every instance listed in the registry in parallel. It
 * keeps the first probe that finds a database ending in "Veldalia". Most failures are logged
 * through the optional log or swallowed, so callers get empty strings, false or null instead of
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using ZalraTix.Customer.Interface;
using ZalraTix.FileAccessLayer.Interface;
using ZalraTix.Registry;
using Microsoft.Win32;

namespace ZalraTix.Customer
{
	/// <summary>
	/// Probes SQL Server instances by name over integrated security, reading version, edition and
	/// database names, and auto-detects which local server holds the Veldalia database.
	/// </summary>
	public class SqlServerProduct : ISqlServerRetriever
	{
		private readonly IRegistrationLog _log;

		/// <summary>
		/// Shared by all instances and replaced by each AutoDetectSqlServer call that reaches the
		/// parallel search.
		/// </summary>
		private static List<SqlServerInfo> _sqlServers;

		/// <summary>
		/// Returns one row whose four columns GetSqlServerVersion reads by position, so the column
		/// order here must match the reader indexes.
		/// </summary>
		private readonly string VersionSql = "SELECT \r\n    @@VERSION AS FullDisplayVersion,\r\n    SERVERPROPERTY('ProductVersion') AS ProductVersion,\r\n    SERVERPROPERTY('ProductLevel') AS ProductLevel,\r\n    SERVERPROPERTY('Edition') AS Edition\r\n";

		private readonly string DatabaseEnumerationSql = "Select * From sys.databases";

		/// <summary>
		/// Used by GetSqlServerProductAsync, which sets only SqlServerName, Exists and ClientId
		/// through their private setters; the get-only properties stay null.
		/// </summary>
		public SqlServerProduct()
		{
		}

		public SqlServerProduct(string sqlServerName, string databasePrefix, IRegistrationLog log)
		{
			_log = log;
			SqlServerInfo info;

			// A blank name skips any connection. The empty info has a null version, so every
			// SqlVer property becomes "", Exists is false, and SqlServerName and DatabasePrefix
			// stay null.
			if (string.IsNullOrWhiteSpace(sqlServerName))
			{
				info = new SqlServerInfo();
			}
			else
			{
				info = GetSqlServerInfo(sqlServerName);
				SqlServerName = sqlServerName;
				DatabasePrefix = databasePrefix;
			}

			var version = info.SqlServerVersion;
			SqlVerName = GetFormattedSqlVersionName(version?.ProductVersionDisplayName, version?.ProductVersion);
			SqlVerNumber = version?.ProductVersion ?? "";
			SqlVerLevel = version?.ProductLevel ?? "";
			SqlVerEdition = version?.ProductEdition ?? "";
			Exists = info.IsActive;
		}
		public string ClientId { get; private set; }
		public bool Exists { get; private set; }
		public string SqlServerName { get; private set; }
		public string DatabasePrefix { get; }
		public string SqlVerName { get; }
		public string SqlVerNumber { get; }
		public string SqlVerLevel { get; }
		public string SqlVerEdition { get; }

		/// <summary>
		/// Only checks whether a connection opens; it reads neither the version nor the database
		/// names.
		/// </summary>
		public static async Task<bool> CanConnectToSqlServerAsync(string sqlServerName)
		{
			var product = new SqlServerProduct(sqlServerName, "", null);
			var info = await GetSqlServerInfoAsync(sqlServerName);
			return info.IsActive;
		}

		/// <summary>
		/// Example: raw "Microsoft SQL Server 2019 (RTM) - 15.0.2000.5 (X64)" with number
		/// "15.0.2000.5" loses the number, then "(X64)" case-insensitively, is trimmed to end in
		/// "-", and is cut at the last "-" to give "Microsoft SQL Server 2019 (RTM)". Matches at
		/// index 0 are not removed. A non-blank raw name with a null number throws inside the try
		/// block; the error is logged and the raw name is returned unchanged.
		/// </summary>
		private string GetFormattedSqlVersionName(string rawSqlVerName, string sqlVerNumber)
		{
			if (string.IsNullOrWhiteSpace(rawSqlVerName) &&
				string.IsNullOrWhiteSpace(sqlVerNumber))
			{
				return "";
			}

			var sqlVerName = rawSqlVerName ?? "";
			try
			{
				var index = sqlVerName.IndexOf(sqlVerNumber, StringComparison.OrdinalIgnoreCase);
				if (index > 0)
				{
					sqlVerName = sqlVerName.Remove(index, sqlVerNumber.Length);
				}

				index = sqlVerName.IndexOf("(x64)", StringComparison.OrdinalIgnoreCase);
				if (index > 0)
				{
					sqlVerName = sqlVerName.Remove(index, "(x64)".Length);
				}

				sqlVerName = sqlVerName.Trim();
				if (sqlVerName.EndsWith("-"))
				{
					sqlVerName = sqlVerName.Substring(0, sqlVerName.LastIndexOf("-", StringComparison.OrdinalIgnoreCase));
					sqlVerName = sqlVerName.Trim();
				}
			}
			catch (Exception ex)
			{
				_log?.Error(ex);
			}

			return sqlVerName;
		}

		/// <summary>
		/// Exists is true only when a database whose name ends in "Veldalia" is found; any
		/// connection or query failure leaves it false instead of throwing. The delay runs before
		/// the connection opens.
		/// </summary>
		private static async Task<SqlServerProduct> GetSqlServerProductAsync(string sqlServerName, int msDelay = 0)
		{
			var connStr = "Integrated Security=SSPI;Addr=" + sqlServerName + ";Connection Timeout=6";
			using (var connection = new SqlConnection(connStr))
			{
				var exists = false;
				try
				{
					await Task.Delay(msDelay);
					// The leading wildcard matches any database name ending in Veldalia, including
					// prefixed names.
					var sql = "SELECT Top(1) database_id FROM sys.databases WHERE Name Like '%Veldalia'";
					using (var sqlCmd = new SqlCommand(sql, connection))
					{
						await connection.OpenAsync();
						var result = await sqlCmd.ExecuteScalarAsync();
						var dbId = 0;
						if (result != null)
						{
							// A result that fails to parse leaves dbId at 0, so exists stays
							// false.
							int.TryParse(result.ToString(), out dbId);
						}

						exists = dbId > 0;
					}
				}
				catch (Exception)
				{
				}

				// The client id is read only from a database named exactly "Veldalia", even when
				// the match above was a prefixed name.
				return new SqlServerProduct
				{
					SqlServerName = sqlServerName,
					Exists = exists,
					ClientId = exists ? await GetClientIdAsync(sqlServerName, "Veldalia") : ""
				};
			}
		}

		private static async Task<string> GetClientIdAsync(string sqlServerName, string databaseName)
		{
			try
			{
				var connStr = "Integrated Security=SSPI;Addr=" + sqlServerName + ";Database=" + databaseName +
							  ";Connection Timeout=6";
				using (var connection = new SqlConnection(connStr))
				{
					// Returns the first non-empty ClientID. No row, or any connection or query
					// error, yields "".
					var sql = "SELECT TOP(1) ClientID FROM PortalSettings Where ClientID IS NOT NULL And Len(ClientID) > 0";
					using (var sqlCmd = new SqlCommand(sql, connection))
					{
						await connection.OpenAsync();
						var result = await sqlCmd.ExecuteScalarAsync();
						return result?.ToString() ?? "";
					}
				}
			}
			catch (Exception)
			{
			}

			return "";
		}

		/// <summary>
		/// Tries three sources in order and returns the first server that has a Veldalia database.
		/// If the parallel search finds none, it returns the last probe to finish, with Exists
		/// false, rather than null. Any exception escaping these steps results in null.
		/// </summary>
		public static async Task<SqlServerProduct> AutoDetectSqlServer(IEnvironSettings settings, LocalMachineRegistry registry)
		{
			try
			{
				// Check Settings location
				var sqlServerNameFromSettings = settings?.SqlServerName;
				if (!string.IsNullOrWhiteSpace(sqlServerNameFromSettings))
				{
					var sqlServer = await GetSqlServerProductAsync(sqlServerNameFromSettings);
					if (sqlServer?.Exists == true)
					{
						return sqlServer;
					}
				}

				// Check Registry location
				var sqlServerNameFromRegistry = registry.GetValue("SOFTWARE\\ObbeBex\\VELDALIADent", "Server", "");
				// A registry name equal to the settings name, ignoring case, has already been
				// probed and is not tried again.
				if (!sqlServerNameFromRegistry.Equals(sqlServerNameFromSettings, StringComparison.OrdinalIgnoreCase))
				{
					if (!string.IsNullOrWhiteSpace(sqlServerNameFromRegistry))
					{
						var sqlServer = await GetSqlServerProductAsync(sqlServerNameFromRegistry);
						if (sqlServer?.Exists == true)
						{
							return sqlServer;
						}
					}
				}

				// Otherwise search for known servers

				var sqlServerList = new List<string> { Environment.MachineName };
				var knownSqlServerList = GetSqlServerInstanceNames()
					.Select(iName => { return Environment.MachineName + "\\" + iName; });
				sqlServerList.AddRange(knownSqlServerList);

				// Names are upper-cased before being stored in the shared list that the probes are
				// started from.
				_sqlServers = new List<SqlServerInfo>(sqlServerList
					.Distinct()
					.Where(n => !string.IsNullOrWhiteSpace(n))
					.Select(n => n.ToUpper())
					.Select(s => new SqlServerInfo
					{
						SqlServerName = s,
						IsActive = false
					}));

				// All probes start at once because Select runs as WhenAny materialises the list.
				var detectedSqlServer = await WhenAny(_sqlServers
					.Select(s => GetSqlServerProductAsync(s.SqlServerName)), (s) => s.Exists);

				return detectedSqlServer;
			}
			catch (Exception)
			{
				// ignored
			}

			return null;
		}

		/// <summary>
		/// Awaits tasks in completion order, removing each finished one, until a result satisfies
		/// the predicate or none remain. It then returns the last completed result whether or not
		/// that result matched. Unfinished tasks keep running and are not cancelled. An empty
		/// sequence makes Task.WhenAny throw ArgumentException.
		/// </summary>
		private static async Task<T> WhenAny<T>(IEnumerable<Task<T>> tasks, Func<T, bool> predicate)
		{
			var taskList = tasks.ToList();
			Task<T> completedTask;
			do
			{
				completedTask = await Task.WhenAny(taskList);
				taskList.Remove(completedTask);
			}
			while (!predicate(await completedTask) && taskList.Any());

			return await completedTask;
		}

		/// <summary>
		/// Example: for ["master", "Clinic_Veldalia"] there is no exact "Veldalia", so the prefix
		/// is "Clinic". If "Veldalia" itself is present, the prefix is "".
		/// </summary>
		private string AutoDetectDatabasePrefix(List<string> databaseNames)
		{
			try
			{
				// Is Veldalia db there get no prefix
				var isPrefix = string.IsNullOrWhiteSpace(databaseNames.FirstOrDefault(d => d.Equals("Veldalia", StringComparison.OrdinalIgnoreCase)));
				if (!isPrefix)
				{
					return "";
				}

				// Is _Veldalia in the list
				var prefixedDatabaseName = databaseNames.FirstOrDefault(d => d.EndsWith("_Veldalia", StringComparison.OrdinalIgnoreCase));
				if (!string.IsNullOrWhiteSpace(prefixedDatabaseName))
				{
					var indexOf = prefixedDatabaseName.IndexOf("_Veldalia", StringComparison.OrdinalIgnoreCase);
					// A name that is exactly "_Veldalia" has index 0 and gives no prefix.
					if (indexOf > 0)
					{
						return prefixedDatabaseName.Substring(0, indexOf);
					}
				}
			}
			catch (Exception ex)
			{
				_log?.Error(ex);
			}

			return "";
		}

		/// <summary>
		/// Reports only whether the connection opens; the version and database names are left null.
		/// </summary>
		private static async Task<SqlServerInfo> GetSqlServerInfoAsync(string name)
		{
			var connStr = "Integrated Security=SSPI;Addr=" + name + ";Connection Timeout=6";
			using (var connection = new SqlConnection(connStr))
			{
				try
				{
					await connection.OpenAsync();
				}
				catch (Exception)
				{
					return new SqlServerInfo
					{
						IsActive = false,
						SqlServerName = name
					};
				}

				return new SqlServerInfo
				{
					IsActive = true,
					SqlServerName = name
				};
			}
		}

		/// <summary>
		/// Each reader is disposed before the next command runs on the same connection, because
		/// that connection can serve only one open reader at a time unless multiple active result
		/// sets are enabled.
		/// </summary>
		private SqlServerInfo GetSqlServerInfo(string name)
		{
			var connStr = "Integrated Security=SSPI;Addr=" + name + ";Connection Timeout=6";
			using (var connection = new SqlConnection(connStr))
			{
				try
				{
					connection.Open();
				}
				catch (Exception ex)
				{
					_log?.Error(ex);
					return new SqlServerInfo
					{
						IsActive = false,
						SqlServerName = name
					};
				}

				var version = GetSqlServerVersion(connection);
				var databaseNames = GetDatabaseNames(connection);
				return new SqlServerInfo
				{
					IsActive = true,
					SqlServerName = name,
					SqlServerVersion = version,
					DatabaseNames = databaseNames
				};
			}
		}

		private SqlServerVersion GetSqlServerVersion(SqlConnection connection)
		{
			try
			{
				var sqlCmd = new SqlCommand(VersionSql, connection);
				using (var reader = sqlCmd.ExecuteReader())
				{
					// With no row, or when a column cannot be read as a string, GetEmpty is
					// returned so callers see "" instead of null.
					if (reader.Read())
					{
						return new SqlServerVersion
						{
							ProductVersionDisplayName = GetFriendlyName(reader.GetString(0)),
							ProductVersion = reader.GetString(1),
							ProductLevel = reader.GetString(2),
							ProductEdition = reader.GetString(3)
						};
					}
				}
			}
			catch (Exception ex)
			{
				_log?.Error(ex);
			}

			return SqlServerVersion.GetEmpty();
		}

		private List<string> GetDatabaseNames(SqlConnection connection)
		{
			var list = new List<string>();
			try
			{
				var sqlCmd = new SqlCommand(DatabaseEnumerationSql, connection);
				using (var reader = sqlCmd.ExecuteReader())
				{
					while (reader.Read())
					{
						var name = reader.GetString(0);
						list.Add(name);
					}
				}
			}
			catch (Exception ex)
			{
				_log?.Error(ex);
			}

			return list;
		}

		/// <summary>
		/// Example: "Veldalia" together with "Clinical" gives Medical, "Veldalia" alone gives
		/// Dental, and "Clinical" alone gives Unknown.
		/// </summary>
		private ProductDepartment AutoDetectDepartment(List<string> databaseNames)
		{
			var dbMedical = databaseNames.FirstOrDefault(s => s.EndsWith("Clinical", StringComparison.InvariantCultureIgnoreCase));
			var dbVeldalia = databaseNames.FirstOrDefault(s => s.EndsWith("Veldalia", StringComparison.OrdinalIgnoreCase));

			if (dbVeldalia != null)
			{
				// Veldalia plus a "Clinical" database means Medical; Veldalia alone means Dental.
				return dbMedical == null ? ProductDepartment.Dental : ProductDepartment.Medical;
			}

			return ProductDepartment.Unknown;
		}

		/// <summary>
		/// Reads the 64-bit registry view, where each value name under the key is an installed
		/// instance name. If the key is missing or cannot be read, only the machine name is
		/// returned.
		/// </summary>
		private static List<string> GetSqlServerInstanceNames()
		{
			try
			{
				using (var instanceKey =
					RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (var instanceNamesKey = instanceKey
						.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false))
				{
					// return List of SQL Server instances
					var instanceNames = instanceNamesKey?.GetValueNames() ?? new[] {Environment.MachineName};
					return instanceNames.ToList();
				}
			}
			catch (Exception)
			{
			}

			return new List<string>()
			{
				Environment.MachineName
			};
		}

		private string GetFriendlyName(string allVersionInfo)
		{
			return allVersionInfo?.Split(new[] {"\n"}, StringSplitOptions.None).FirstOrDefault()?.Trim() ?? "";
		}

		/// <summary>
		/// SqlServerVersion and DatabaseNames are filled only by GetSqlServerInfo; the other
		/// producers leave them null.
		/// </summary>
		private class SqlServerInfo
		{
			public bool IsActive { get; set; }
			public string SqlServerName { get; set; }
			public SqlServerVersion SqlServerVersion { get; set; }
			public List<string> DatabaseNames { get; set; }
		}

		private class SqlServerVersion
		{
			/// <summary>
			/// Gives the constructor non-null empty strings when the version query fails.
			/// </summary>
			public static SqlServerVersion GetEmpty()
			{
				return new SqlServerVersion
				{
					ProductVersionDisplayName = "",
					ProductVersion = "",
					ProductLevel = "",
					ProductEdition = ""
				};
			}

			public string ProductVersionDisplayName { get; set; }
			public string ProductVersion { get; set; }
			public string ProductLevel { get; set; }
			public string ProductEdition { get; set; }
		}
	}
}
