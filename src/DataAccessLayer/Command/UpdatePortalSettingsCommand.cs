/*
 * Updates the stored portal setting whose Id matches the supplied one, copies across only its
 * ClientId and saves through the portal context. When no row has that Id, nothing is written.
 */
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Command
{
	public class UpdatePortalSettingsCommand : DataStoreCommand<PortalContext>
	{
		/// <summary>
		/// Carries both the Id to look up and the ClientId to copy until Execute runs.
		/// </summary>
		private readonly PortalSetting _portalSetting;

		public UpdatePortalSettingsCommand(PortalSetting portalSetting)
		{
			_portalSetting = portalSetting;
		}

		internal override void Execute(PortalContext portalContext)
		{
			var storedSetting = portalContext.PortalSettings.FirstOrDefault(s => s.Id == _portalSetting.Id);
			if (storedSetting != null)
			{
				storedSetting.ClientId = _portalSetting.ClientId;
				portalContext.SaveChanges();
			}
		}
	}
}
