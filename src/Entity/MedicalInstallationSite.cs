/*
 * Records whether a medical installation is done, its site Guid and when it was created.
 */
using System;

namespace ZalraTix.Entity
{
	public class MedicalInstallationSite
	{
		public bool Installed { get; set; }
		public Guid SiteId { get; set; }
		public DateTime CreationDateTime { get; set; }
	}
}
