/*
 * Plain data shapes for the dental side: the practice record, providers, billing-rule groupings,
 * an installation site and a four-part version number. None of them has behavior; they only hold
 * values for other code to fill and read.
 */
using System;

namespace ZalraTix.Entity
{
	public class DentalSys
	{
		/// <summary>
		/// The key that UpdateDentalSysCommand matches exactly to find the record to change.
		/// </summary>
		public string Snum { get; set; }
		public string BusinessName { get; set; }
		public string Street { get; set; }
		public string CityProvState { get; set; }
		public string PostalZipCode { get; set; }
		public string Phone { get; set; }
		public string Email { get; set; }
	}

	public class Provider
	{
		public string Id { get; set; }
	}

	public class DentalProviderBillingRuleStatus
	{
		public System.Collections.Generic.List<Provider> ProvidersHavingPracticeProviderRule { get; set; }
		public System.Collections.Generic.List<Provider> ProvidersHavingNoBPR { get; set; }
		public System.Collections.Generic.List<Provider> ProvidersHavingIncorrectBPR { get; set; }
		public System.Collections.Generic.List<Provider> ProvidersWithIncompleteBPR { get; set; }
		public System.Collections.Generic.List<Provider> ProvidersWithBillingForIncompleteBPR { get; set; }
	}

	public class DentalInstallationSite
	{
		public bool Installed { get; set; }
		public Guid SiteId { get; set; }
		public DateTime CreationDateTime { get; set; }
	}

	/// <summary>
	/// Major, minor, service release and build, kept as separate integers rather than one string.
	/// </summary>
	public class DentalVersion

	{
		public int MajorVersion { get; set; }
		public int MinorVersion { get; set; }
		public int ServiceRelease { get; set; }
		public int BuildVersion { get; set; }
	}
}
