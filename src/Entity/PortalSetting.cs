/*
 * An integer-keyed row holding a ClientId.
 */
namespace ZalraTix.Entity
{
	public class PortalSetting
	{
		public int Id { get; set; }
		public string ClientId { get; set; }
	}
}
