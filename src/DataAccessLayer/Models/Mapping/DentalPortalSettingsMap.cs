/*
 * Maps PortalSetting onto the PortalSettings table for the dental context, keyed on Id, with
 * ClientId stored in the clientid column.
 */
using ZalraTix.Entity;
using System.Data.Entity.ModelConfiguration;

namespace ZalraTix.DataAccessLayer.Models.Mapping
{
    public class DentalPortalSettingsMap : EntityTypeConfiguration<PortalSetting>
    {
        public DentalPortalSettingsMap()
        {
            // Primary Key
            this.HasKey(t => new {t.Id});

            // Entity Framework checks this 50-character limit before saving, so a longer ClientId
            // fails in SaveChanges.
            this.Property(t => t.ClientId).HasMaxLength(50);

            // Table & Column Mappings
            this.ToTable("PortalSettings");

            this.Property(t => t.ClientId).HasColumnName("clientid");
        }
    }
}
