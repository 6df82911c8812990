/*
 * Disposable pair of stores, one over the dental context and one over the portal context.
 */
using System;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Interface
{
    public interface IDentalDatabase : IDisposable
    {
        IDataStore<DentalVeldaliaContext> Veldalia { get; }
        IDataStore<PortalContext> Portal { get; }
    }
}
