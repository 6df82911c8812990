/*
 * Looks up the first medical system with the given Snum, overwrites its ClientId and BusinessName,
 * and commits immediately with SaveChanges.
 */
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Command
{
	public class UpdateMedicalSysCommand : DataStoreCommand<MedicalVeldaliaContext>
	{
		private readonly string _clientId;
		private readonly string _businessName;
		private readonly string _snum;

		public UpdateMedicalSysCommand(string forSnumId, string withClientId, string withBusinessName)
		{
			_snum = forSnumId;
			_clientId = withClientId;
			_businessName = withBusinessName;
		}

		internal override void Execute(MedicalVeldaliaContext dbContext)
		{
			// A missing Snum is a silent no-op. Null arguments are written as nulls.
			var sys = dbContext.MedicalSyses.FirstOrDefault(s => s.Snum == _snum);
			if (sys != null)
			{
				sys.ClientId = _clientId;
				sys.BusinessName = _businessName;
				dbContext.SaveChanges();
			}
		}
	}
}
