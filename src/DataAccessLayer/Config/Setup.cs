using System.Data.Entity;
using System.Data.Entity.SqlServer;

namespace ZalraTix.DataAccessLayer.Config
{
	/// <remarks>
	/// I would have preferred the DataAccessLayer had no knowledge whatsoever of the ApplicationSettings concerns.
	/// Unfortunately, EntityFramework doesn't allow for DbContext objects to be constructed with inversion of control. 
	/// So the options were to have the code in this DataAccessLayer have knowledge of the ApplicationSettings concerns, 
	/// or to manually construct each context outside of this project. I chose the simple and correct solution.
	/// </remarks>
	public class Setup
	{
		/// <summary>
		/// These static values apply to the whole process, and connection strings read them each
		/// time they are requested.
		/// </summary>
		private static string _sqlServerName = @"(local)";
		private static string _databasePrefix = "";
		private static readonly string _entityFrameworkConnectionStringFormat
			= @"Data Source = {0}; Initial Catalog = {1}; Integrated Security = True; MultipleActiveResultSets=True; App=EntityFramework";

		/// <summary>
		/// Call this before asking for any connection string; until then they point at (local) with
		/// no prefix.
		/// </summary>
		public static void ConfigureDataAccess(string sqlServerName, string databasePrefix)
		{
			_sqlServerName = sqlServerName;
			_databasePrefix = databasePrefix;
		}

		public static string VeldaliaEntityFrameworkConnectionString
		{
			get { return string.Format(_entityFrameworkConnectionStringFormat, _sqlServerName, GetDatabaseName("Veldalia")); }
		}

		public static string PortalEntityFrameworkConnectionString
		{
			// This always resolves to the Portal database for now, because IsConsolidated returns
			// false.
			get { return string.Format(_entityFrameworkConnectionStringFormat, _sqlServerName, GetDatabaseName(IsConsolidated() ? "Veldalia" : "Portal")); }
		}

		public static string VeldaliaSqlConnectionString
		{
			get { return @"Integrated Security=SSPI;Addr=" + _sqlServerName + @";Database=" + GetDatabaseName("Veldalia"); }
		}

		/// <summary>
		/// For example, prefix "ABC" with root "Veldalia" gives ABC_Veldalia; an empty or blank
		/// prefix gives Veldalia.
		/// </summary>
		private static string GetDatabaseName(string rootDatabaseName)
		{
			if (!string.IsNullOrWhiteSpace(_databasePrefix))
				return _databasePrefix + @"_" + rootDatabaseName;
			else
				return rootDatabaseName;
		}

		private static bool IsConsolidated()
		{
			return false;
		}

		private void FixEntityFrameworkProviderServicesProblem()
		{
			// Reading the instance creates a reference to EntityFramework.SqlServer, so the
			// provider assembly is deployed alongside.
			var peek = SqlProviderServices.Instance;
		}
	}
}
