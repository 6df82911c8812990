/*
 * Maps the dental version entity to the USysDbStamp table using Entity Framework's fluent
 * configuration.
 */
using System.Data.Entity.ModelConfiguration;

namespace ZalraTix.DataAccessLayer.Models.Mapping
{
    public class DentalVersionMap : EntityTypeConfiguration<Entity.DentalVersion>
    {
        /// <summary>
        /// The key combines all four version parts, so each distinct version forms its own entity.
        /// Two rows with identical parts would be treated as a single entity. Only these four
        /// columns are mapped.
        /// </summary>
        public DentalVersionMap()
        {
            // Primary Key
            HasKey(t => new { t.MajorVersion, t.MinorVersion, t.ServiceRelease, t.BuildVersion });

            // Properties
            Property(t => t.MajorVersion);
            Property(t => t.MinorVersion);
            Property(t => t.ServiceRelease);
            Property(t => t.BuildVersion);

            // Table & Column Mappings
            ToTable("USysDbStamp");
            Property(t => t.MajorVersion).HasColumnName("major_version");
            Property(t => t.MinorVersion).HasColumnName("minor_version");
            Property(t => t.ServiceRelease).HasColumnName("service_release");
            Property(t => t.BuildVersion).HasColumnName("build_version");
        }
    }
}
