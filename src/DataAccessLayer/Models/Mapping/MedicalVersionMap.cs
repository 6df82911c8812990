/*
 * Maps the medical version entity to the Version table.
 */
using System.Data.Entity.ModelConfiguration;

namespace ZalraTix.DataAccessLayer.Models.Mapping
{
    public class MedicalVersionMap : EntityTypeConfiguration<Entity.MedicalVersion>
    {
        /// <summary>
        /// The key spans update date, version and build, so the same version text on two dates
        /// forms two entities. Both text parts are capped at 30 characters.
        /// </summary>
        public MedicalVersionMap()
        {
            // Primary Key
            HasKey(t => new { t.UpdateDate, t.DatabaseVersion, t.DatabaseBuild });

            // Properties
            Property(t => t.UpdateDate);

            Property(t => t.DatabaseVersion)
                .HasMaxLength(30);

            Property(t => t.DatabaseBuild)
                .HasMaxLength(30);

            // Table & Column Mappings
            ToTable("Version");
            Property(t => t.UpdateDate).HasColumnName("updatedate");
            Property(t => t.DatabaseVersion).HasColumnName("databaseversion");
            Property(t => t.DatabaseBuild).HasColumnName("databasebuild");
        }
    }
}
