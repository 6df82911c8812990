/*
 * Maps the medical system entity to the Sys table, giving column names and length limits for the
 * business and contact fields.
 */
using System.Data.Entity.ModelConfiguration;

namespace ZalraTix.DataAccessLayer.Models.Mapping
{
    public class MedicalSysMap : EntityTypeConfiguration<Entity.MedicalSys>
    {
        /// <summary>
        /// The key column snum is named explicitly. The maximum lengths apply to validation and
        /// schema generation: with Phone capped at 10, an 11-digit number fails validation on save.
        /// </summary>
        public MedicalSysMap()
        {
            // Primary Key
            HasKey(t => t.Snum);

            // Properties
            Property(t => t.BusinessName)
                .HasMaxLength(30);

            Property(t => t.Street)
                .HasMaxLength(30);

            Property(t => t.ClientId)
                .HasMaxLength(10);

            Property(t => t.CityProvState)
                .HasMaxLength(30);

            Property(t => t.PostalZipCode)
                .HasMaxLength(9);

            Property(t => t.Phone)
                .HasMaxLength(10);

            Property(t => t.Email)
                .HasMaxLength(50);

            // Table & Column Mappings
            ToTable("Sys");
            Property(t => t.Snum).HasColumnName("snum");
            Property(t => t.BusinessName).HasColumnName("slocname");
            Property(t => t.Street).HasColumnName("sstreetadr");
            // ClientId is stored in the sysspecialties column, so the property name and the column
            // name differ.
            Property(t => t.ClientId).HasColumnName("sysspecialties");
            Property(t => t.CityProvState).HasColumnName("scityprov");
            Property(t => t.PostalZipCode).HasColumnName("spostal");
            Property(t => t.Phone).HasColumnName("sphone");
            Property(t => t.Email).HasColumnName("sysemail");
        }
    }
}
