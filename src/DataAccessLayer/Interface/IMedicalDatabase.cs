/*
 * Disposable pair of stores, one over the medical context and one over the portal context.
 */
using System;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Interface
{
    public interface IMedicalDatabase : IDisposable
    {
        IDataStore<MedicalVeldaliaContext> Veldalia { get; }
        IDataStore<PortalContext> Portal { get; }
    }
}
