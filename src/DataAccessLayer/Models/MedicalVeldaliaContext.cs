/*
 * Entity Framework context over the medical Veldalia database, exposing installation sites, system
 * records and versions. It reads the same connection string setting as the dental context, so both
 * open whatever database that setting names. The medical queries read its sets through the
 * mappings registered in OnModelCreating.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Collections.Generic;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Models.Mapping;

namespace ZalraTix.DataAccessLayer.Models
{
	public class MedicalVeldaliaContext : DbContext
	{
		static MedicalVeldaliaContext()
		{
			Database.SetInitializer<MedicalVeldaliaContext>(null); // set so we don't try to create or update the database structures
		}
		
		public MedicalVeldaliaContext()
			: base(Config.Setup.VeldaliaEntityFrameworkConnectionString)
		{
		}

		/// <summary>
		/// Flattens errors as the dental context does, with one 'Property: X, Error: Y' line per
		/// validation error, and rethrows them as a plain Exception.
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

		public DbSet<MedicalInstallationSite> MedicalInstallationSites { get; set; }
		public DbSet<MedicalSys> MedicalSyses { get; set; }
		public DbSet<MedicalVersion> MedicalVersions { get; set; }

		/// <summary>
		/// Unlike the dental context, this registers no portal settings mapping, and the context
		/// has no PortalSettings set.
		/// </summary>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			modelBuilder.Configurations.Add(new InstallationSiteMap());
			modelBuilder.Configurations.Add(new MedicalSysMap());
			modelBuilder.Configurations.Add(new MedicalVersionMap());
		}
	}
}
