/*
 * Maps DentalSys onto the Sys table, keyed on Snum, and gives each contact field a maximum length
 * and a column name. Entity Framework checks these lengths before saving, so an oversized value
 * surfaces through the dental context's SaveChanges as a validation message.
 */
using ZalraTix.Entity;
using System.Data.Entity.ModelConfiguration;

namespace ZalraTix.DataAccessLayer.Models.Mapping
{
    public class DentalSysMap : EntityTypeConfiguration<DentalSys>
    {
        public DentalSysMap()
        {
            // Primary Key
            this.HasKey(t => new {t.Snum});

            // Properties
            this.Property(t => t.BusinessName).HasMaxLength(30);

            this.Property(t => t.Street).HasMaxLength(30);

            this.Property(t => t.CityProvState).HasMaxLength(30);

            // For example, a ten-character postal code exceeds the limit of 9 and is rejected on
            // save.
            this.Property(t => t.PostalZipCode).HasMaxLength(9);

            this.Property(t => t.Phone).HasMaxLength(10);

            this.Property(t => t.Email).HasMaxLength(50);

            // Table & Column Mappings
            this.ToTable("Sys");
            this.Property(t => t.Snum).HasColumnName("snum");
            // Property names differ from column names, so BusinessName reads slocname; renaming a
            // column means changing only its line here.
            this.Property(t => t.BusinessName).HasColumnName("slocname");
            this.Property(t => t.Street).HasColumnName("sstreetadr");
            this.Property(t => t.CityProvState).HasColumnName("scityprov");
            this.Property(t => t.PostalZipCode).HasColumnName("spostal");
            this.Property(t => t.Phone).HasColumnName("sphone");
            this.Property(t => t.Email).HasColumnName("srcpmess");
        }
    }
}
