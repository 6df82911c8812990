using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Interface;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer
{
	/// <summary>
	/// The dental Veldalia and Portal databases; each context connects only when first queried,
	/// using the connection strings that Setup.ConfigureDataAccess set.
	/// </summary>
	public class DentalDatabase : IDentalDatabase
	{
		private readonly DentalVeldaliaContext _veldaliaContext;
		private readonly PortalContext _portalContext;

		public DentalDatabase()
		{
			_veldaliaContext = new DentalVeldaliaContext();
			_portalContext = new PortalContext();
			Veldalia = new DataStore<DentalVeldaliaContext>(_veldaliaContext);
			Portal = new DataStore<PortalContext>(_portalContext);
		}

		public IDataStore<DentalVeldaliaContext> Veldalia { get; }
		public IDataStore<PortalContext> Portal { get; }

		public void Dispose()
		{
			_veldaliaContext.Dispose();
			_portalContext.Dispose();
		}
	}
}
