/*
 * Entity Framework context over the dental Veldalia database, exposing installation sites, system
 * records, versions and portal settings. The mappings registered in OnModelCreating fix the table
 * and column names these sets use. SaveChanges turns entity validation failures into one readable
 * exception.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Collections.Generic;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Models.Mapping;

namespace ZalraTix.DataAccessLayer.Models
{
	public class DentalVeldaliaContext : DbContext
	{
		/// <summary>
		/// A static constructor runs once per type, before the first instance, so this setting
		/// covers every context of this type.
		/// </summary>
		static DentalVeldaliaContext()
		{
			Database.SetInitializer<DentalVeldaliaContext>(null); // set so we don't try to create or update the database structures
		}

		public DentalVeldaliaContext()
			: base(Config.Setup.VeldaliaEntityFrameworkConnectionString)
		{
		}

		/// <summary>
		/// Each validation error becomes one line, such as 'Property: Email, Error: ...', so two
		/// failing properties give a two-line message; exceptions of other types pass through.
		/// </summary>
		public override int SaveChanges()
		{
			try
			{
				return base.SaveChanges();
			}
			catch (DbEntityValidationException e)
			{
				var errorList = new List<string>();
				foreach (var er in e.EntityValidationErrors)
				{
					foreach (var ve in er.ValidationErrors)
					{
						errorList.Add("Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage);
					}
				}
				throw new Exception(String.Join(Environment.NewLine, errorList));
			}
		}

		public DbSet<DentalInstallationSite> DentalInstallationSites { get; set; }
		public DbSet<DentalSys> DentalSyses { get; set; }
		public DbSet<DentalVersion> DentalVersions { get; set; }
		public DbSet<PortalSetting> PortalSettings { get; set; }

		/// <summary>
		/// Entity Framework calls this when it first builds the model for this context type and
		/// then reuses that model.
		/// </summary>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			modelBuilder.Configurations.Add(new DentalInstallationSiteMap());
			modelBuilder.Configurations.Add(new DentalSysMap());
			modelBuilder.Configurations.Add(new DentalVersionMap());
			modelBuilder.Configurations.Add(new DentalPortalSettingsMap());
		}
	}
}
