/*
 * Stages a MedicalVersion for insertion into the medical context's MedicalVersions set. Nothing is
 * written until DataStore.SaveChanges or another SaveChanges call runs on the same context.
 */
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using System.Data.Entity;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Command
{
	public class AddMedicalVersionCommand : DataStoreCommand<MedicalVeldaliaContext>
	{
		private readonly MedicalVersion _medicalVersion;

		public AddMedicalVersionCommand(MedicalVersion medicalVersion)
		{
			_medicalVersion = medicalVersion;
		}

		internal override void Execute(MedicalVeldaliaContext veldaliaContext)
		{
			veldaliaContext.MedicalVersions.Add(_medicalVersion);
		}
	}
}
