/*
 * Read-only view of a customer site, exposed entirely as strings: identity and address, database
 * and product versions, run timestamps, and a set of provider, hygienist and associate checks.
 * Even the dates and the installation type are text here, unlike IProductRetriever, which exposes
 * the installation type as an enum.
 */
using System;

namespace ZalraTix.Customer.Interface
{
    /// <summary>
    /// Extends IDisposable, so whoever creates an implementation is responsible for disposing it.
    /// </summary>
    public interface ICustomerRetriever : IDisposable
    {
        string SiteId { get; }
        string UtilityInstallDateTime { get; }
        string ClientId { get; }
        string InstallEnteredClientId { get; }
        string InstallEnteredBusinessName { get; }
        string BusinessName { get; }
        string Street { get; }
        string CityProvState { get; }
        string PostalZipCode { get; }
        string Email { get; }
        string Phone { get; }
        string NativeTongue { get; }
        string Region { get; }
        string DatabaseVersion { get; }
        string Department { get; }
        string ProductName { get; }
        string ProductVersion { get; }
        string InstallationType { get; }
        string VeldaliaServer { get; }
        string LastRunDateTime { get; }
        string CurrentRunDateTime { get; }
        string ProvidersHavingPracticeProviderRule { get; }
        string ProvidersHavingNoBPR { get; }
        string ProvidersHavingIncorrectBPR { get; }

        string HygienistWithIncompleteBPR { get; }
        string HygienistWithIncompleteBPRIncludeProviderWithBilling { get; }
        string AssociateWithIncompleteBPR { get; }
        string AssociateWithIncompleteBPRIncludeProviderWithBilling { get; }
        string ProvidersHavingNoBPRWithBilling { get; }

        string ProviderWithUsualDentistRule { get; }
        string ProvidersHavingIncorrectBPRWithBilling { get; }
        string MostRecentFinancialTransaction { get; }
        string KeyResultOutcome { get; }
    }
}
