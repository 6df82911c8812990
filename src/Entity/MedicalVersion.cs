/*
 * Database version and build as text, with the date of the update.
 */
using System;

namespace ZalraTix.Entity
{
	public class MedicalVersion
	{

		public DateTime UpdateDate { get; set; }

		public string DatabaseVersion { get; set; }

		public string DatabaseBuild { get; set; }
	}
}
