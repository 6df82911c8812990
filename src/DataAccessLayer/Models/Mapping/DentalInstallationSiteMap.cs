/*
 * Maps the DentalInstallationSite entity onto the InstallationSite table, keyed on its Installed
 * property, with SiteId and CreationDateTime read from lower-case columns.
 */
using ZalraTix.Entity;
using System.Data.Entity.ModelConfiguration;

namespace ZalraTix.DataAccessLayer.Models.Mapping
{
    public class DentalInstallationSiteMap : EntityTypeConfiguration<DentalInstallationSite>
    {
        public DentalInstallationSiteMap()
        {
            // Primary Key
            this.HasKey(t => new {t.Installed});

            // Properties
            this.Property(t => t.SiteId);
            // Listing a property without options changes nothing here; the column names are set
            // further down.
            this.Property(t => t.CreationDateTime);

            // Table & Column Mappings
            this.ToTable("InstallationSite");
            // Installed gets no column name, so Entity Framework uses the property name by
            // convention.
            this.Property(t => t.SiteId).HasColumnName("siteid");
			
            this.Property(t => t.CreationDateTime).HasColumnName("creationdatetime");
        }
    }
}
