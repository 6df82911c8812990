/*
 * Probes a SQL Server instance on this machine with Windows authentication and reports whether it
 * answers, its version details and its database names. GetSqlServerInfo opens one connection, and
 * only if the open succeeds runs the version query and then the database listing over that same
 * connection. No failure escapes. A failed open returns an inactive result carrying the exception.
 * A failed version query yields empty version strings along with the error. A failed listing is
 * printed to the console and yields the names read so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace ZalraTix.DataAccessLayer
{
	public class MasterDatabase
	{
		private readonly string _sqlServerName;
		private readonly string VersionSql = "SELECT \r\n    @@VERSION AS FullDisplayVersion,\r\n    SERVERPROPERTY('ProductVersion') AS ProductVersion,\r\n    SERVERPROPERTY('ProductLevel') AS ProductLevel,\r\n    SERVERPROPERTY('Edition') AS Edition\r\n";
		private readonly string DatabaseEnumerationSql = @"Select * From sys.databases";

		public MasterDatabase(string sqlServerInstanceName)
		{
			// The default instance name MSSQLSERVER maps to the bare machine name; any other name,
			// such as SQLEXPRESS, becomes <machine>\SQLEXPRESS.
			_sqlServerName = sqlServerInstanceName == "MSSQLSERVER"
				? Environment.MachineName : Environment.MachineName + "\\" + sqlServerInstanceName;
		}

		public SqlServerInfo GetSqlServerInfo()
		{
			// A five-second connection timeout keeps an absent or stopped instance from stalling
			// the probe for long.
			using (var connection = new SqlConnection("Integrated Security=SSPI;Addr=" + _sqlServerName + ";Connection Timeout=5"))
			{
				try
				{
					connection.Open();
				}
				catch (Exception exception)
				{
					return new SqlServerInfo
					{
						IsActive = false,
						SqlServerName = _sqlServerName,
						Error = exception
					};
				}
				var version = GetSqlServerVersion(connection);
				var databaseNames = GetDatabaseNames(connection);
				// Only version errors surface in Error; errors from the database listing never
				// reach the result.
				var error = version.Error;
				return new SqlServerInfo
				{
					IsActive = true,
					SqlServerName = _sqlServerName,
					SqlServerVersion = version,
					DatabaseNames = databaseNames,
					Error = error
				};
			}
		}

		private SqlServerVersion GetSqlServerVersion(SqlConnection connection)
		{
			try
			{
				var command = new SqlCommand(VersionSql, connection);
				using (var reader = command.ExecuteReader())
				{
					if (reader.Read())
					{
						return new SqlServerVersion
						{
							ProductVersionDisplayName = GetFriendlyName(reader.GetString(0)),
							ProductVersion = reader.GetString(1),
							ProductLevel = reader.GetString(2),
							ProductEdition = reader.GetString(3),
						};
					}
					// A query that returns no row gives empty strings and a null Error.
					return SqlServerVersion.GetEmpty(null);
				}
			}
			catch (Exception exception)
			{
				return SqlServerVersion.GetEmpty(exception);
			}
		}

		private List<string> GetDatabaseNames(SqlConnection connection)
		{
			var list = new List<string>();
			try
			{
				var command = new SqlCommand(DatabaseEnumerationSql, connection);
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// Reads the first column of each row, which in sys.databases is the
						// database name.
						var name = reader.GetString(0);
						list.Add(name);
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
			return list;
		}

		private string GetFriendlyName(string allVersionInfo)
		{
			// Keeps only the first line of @@VERSION, trimmed; null input gives an empty string.
			return (allVersionInfo?.Split(new[] { "\n" }, StringSplitOptions.None).FirstOrDefault() ?? "").Trim();
		}

		public class SqlServerInfo
		{
			public bool IsActive { get; set; }
			public string SqlServerName { get; set; }
			public SqlServerVersion SqlServerVersion { get; set; }
			public List<string> DatabaseNames { get; set; }
			public Exception Error { get; set; }
		}

		public class SqlServerVersion
		{
			public static SqlServerVersion GetEmpty(Exception error)
			{
				return new SqlServerVersion
				{
					ProductVersionDisplayName = "",
					ProductVersion = "",
					ProductLevel = "",
					ProductEdition = "",
					Error = error
				};
			}

			public string ProductVersionDisplayName { get; set; }
			public string ProductVersion { get; set; }
			public string ProductLevel { get; set; }
			public string ProductEdition { get; set; }
			public Exception Error { get; set; }
		}
	}
}
