/*
 * Maps the medical installation-site entity to the InstallationSite table.
 */
using System.Data.Entity.ModelConfiguration;
using ZalraTix.Entity;

namespace ZalraTix.DataAccessLayer.Models.Mapping
{
    public class InstallationSiteMap : EntityTypeConfiguration<MedicalInstallationSite>
    {
        /// <summary>
        /// The key is the Installed property. It has no column-name mapping here, so by convention
        /// it binds to a column of the same name.
        /// </summary>
        public InstallationSiteMap()
        {
            // Primary Key
            HasKey(t => t.Installed);

            // Properties
            Property(t => t.SiteId);
            Property(t => t.CreationDateTime);

            // Table & Column Mappings
            ToTable("InstallationSite");
            Property(t => t.SiteId).HasColumnName("siteid");
            Property(t => t.CreationDateTime).HasColumnName("creationdatetime");
        }
    }
}
