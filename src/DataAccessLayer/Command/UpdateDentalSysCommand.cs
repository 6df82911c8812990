/*
 * Finds the first dental system whose Snum equals the given value, sets its business name and
 * saves at once, so callers need no separate SaveChanges.
 */
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Command
{
	public class UpdateDentalSysCommand : DataStoreCommand<DentalVeldaliaContext>
	{
		private readonly string _clientId;
		private readonly string _businessName;
		private readonly string _snum;

		public UpdateDentalSysCommand(string forSnumId, string withClientId, string withBusinessName)
		{
			_snum = forSnumId;
			_clientId = withClientId;
			_businessName = withBusinessName;
		}

		internal override void Execute(DentalVeldaliaContext dbContext)
		{
			// If nothing matches, the database is left untouched and no error is raised. With
			// duplicate Snum values, only the first row returned is changed.
			var sys = dbContext.DentalSyses.FirstOrDefault(s => s.Snum == _snum);
			if(sys != null)
			{
				sys.BusinessName = _businessName;
				dbContext.SaveChanges();
			}
		}
	}
}
