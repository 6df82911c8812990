/*
 * Maps portal settings to the PortalSettings table. Only Id and the client id are configured, with
 * the client id capped at 50 characters.
 */
using System.Data.Entity.ModelConfiguration;
using ZalraTix.Entity;

namespace ZalraTix.DataAccessLayer.Models.Mapping
{
    public class PortalSettingsMap : EntityTypeConfiguration<PortalSetting>
    {
        public PortalSettingsMap()
        {
            // Primary Key
            HasKey(t => t.Id);

            // Properties
            Property(t => t.ClientId)
                .HasMaxLength(50);

            // Table & Column Mappings
            ToTable("PortalSettings");
            Property(t => t.ClientId).HasColumnName("clientid");
        }
    }
}
