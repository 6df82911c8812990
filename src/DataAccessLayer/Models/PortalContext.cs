/*
 * Entity Framework context over the portal database, holding only portal settings.
 * UpdatePortalSettingsCommand and GetPortalSettingsQuery work through it, and its SaveChanges
 * reports validation failures as one combined message.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Collections.Generic;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Models.Mapping;

namespace ZalraTix.DataAccessLayer.Models
{
	public class PortalContext : DbContext
	{
		static PortalContext()
		{
			Database.SetInitializer<PortalContext>(null); // set so we don't try to create or update the database structures
		}
		
		/// <summary>
		/// Uses a different connection string setting from the two Veldalia contexts.
		/// </summary>
		public PortalContext()
			: base(Config.Setup.PortalEntityFrameworkConnectionString)
		{
		}

		/// <summary>
		/// Catches only validation failures; each error becomes a 'Property: X, Error: Y' line, and
		/// the joined lines are rethrown.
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

		public DbSet<PortalSetting> PortalSettings { get; set; }

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			modelBuilder.Configurations.Add(new PortalSettingsMap());
		}
	}
}
