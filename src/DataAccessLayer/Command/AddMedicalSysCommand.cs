/*
 * Stages a new MedicalSys row in the medical context when a DataStore runs it; nothing reaches the
 * database until SaveChanges is called on that context.
 */
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using System.Data.Entity;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Command
{
	public class AddMedicalSysCommand : DataStoreCommand<MedicalVeldaliaContext>
	{
		private readonly MedicalSys _sys;

		public AddMedicalSysCommand(MedicalSys sys)
		{
			_sys = sys;
		}

		internal override void Execute(MedicalVeldaliaContext veldaliaContext)
		{
			veldaliaContext.MedicalSyses.Add(_sys);
		}
	}
}
