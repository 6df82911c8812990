-- Provider billing rule check: one result set for each rule that the monitoring run reports.
-- Each result set has a single column, named for the rule, holding provider ids; the last holds
-- the date and time of the most recent financial transaction.
--
-- Parameter:
--   @LastRunDateTime  datetime  start of this run's window; the "WithBilling" sets keep only
--                               providers with financial transactions since then.
--
-- Tables and columns assumed in the Veldalia database:
--   Provider             (ProviderId, ProviderType)  ProviderType: 'Dentist', 'Hygienist' or 'Associate'
--   ProviderBillingRule  (ProviderId, RuleType, BillingProviderId)
--                        RuleType: 'Practice' (bills to the practice provider), 'Provider' (bills to
--                        BillingProviderId) or 'UsualDentist' (bills to the patient's usual dentist)
--   FinancialTransaction (ProviderId, TransactionDateTime)
--
-- A billing provider rule (BPR) is incorrect when its BillingProviderId names no provider, and
-- incomplete when a 'Provider' rule names no billing provider at all. The temporary tables hold
-- the sets that several results share; they last only as long as the script.

SET NOCOUNT ON;

SELECT DISTINCT t.ProviderId INTO #ProvidersWithBilling
FROM FinancialTransaction t
WHERE t.TransactionDateTime >= @LastRunDateTime;

SELECT p.ProviderId INTO #ProvidersWithNoBPR
FROM Provider p
WHERE NOT EXISTS (SELECT 1 FROM ProviderBillingRule r WHERE r.ProviderId = p.ProviderId);

SELECT r.ProviderId INTO #ProvidersWithIncorrectBPR
FROM ProviderBillingRule r
WHERE r.RuleType = 'Provider'
	AND ISNULL(r.BillingProviderId, '') <> ''
	AND NOT EXISTS (SELECT 1 FROM Provider b WHERE b.ProviderId = r.BillingProviderId);

SELECT p.ProviderId, p.ProviderType INTO #ProvidersWithIncompleteBPR
FROM Provider p
	JOIN ProviderBillingRule r ON r.ProviderId = p.ProviderId
WHERE r.RuleType = 'Provider'
	AND ISNULL(r.BillingProviderId, '') = '';

SELECT ProviderId AS ProviderHavingPracticeProviderRule
FROM ProviderBillingRule
WHERE RuleType = 'Practice'
ORDER BY ProviderId;

SELECT ProviderId AS ProvidersHavingNoBPR
FROM #ProvidersWithNoBPR
ORDER BY ProviderId;

SELECT ProviderId AS ProviderHavingIncorrectBPR
FROM #ProvidersWithIncorrectBPR
ORDER BY ProviderId;

SELECT ProviderId AS HygienistWithIncompleteBPR
FROM #ProvidersWithIncompleteBPR
WHERE ProviderType = 'Hygienist'
ORDER BY ProviderId;

SELECT ProviderId AS HygienistWithIncompleteBPRIncludeProviderWithBilling
FROM #ProvidersWithIncompleteBPR
WHERE ProviderType = 'Hygienist'
	AND ProviderId IN (SELECT ProviderId FROM #ProvidersWithBilling)
ORDER BY ProviderId;

SELECT ProviderId AS AssociateWithIncompleteBPR
FROM #ProvidersWithIncompleteBPR
WHERE ProviderType = 'Associate'
ORDER BY ProviderId;

SELECT ProviderId AS AssociateWithIncompleteBPRIncludeProviderWithBilling
FROM #ProvidersWithIncompleteBPR
WHERE ProviderType = 'Associate'
	AND ProviderId IN (SELECT ProviderId FROM #ProvidersWithBilling)
ORDER BY ProviderId;

SELECT ProviderId AS ProvidersHavingNoBPRWithBilling
FROM #ProvidersWithNoBPR
WHERE ProviderId IN (SELECT ProviderId FROM #ProvidersWithBilling)
ORDER BY ProviderId;

SELECT ProviderId AS ProviderWithUsualDentistRule
FROM ProviderBillingRule
WHERE RuleType = 'UsualDentist'
ORDER BY ProviderId;

SELECT ProviderId AS ProvidersHavingIncorrectBPRWithBilling
FROM #ProvidersWithIncorrectBPR
WHERE ProviderId IN (SELECT ProviderId FROM #ProvidersWithBilling)
ORDER BY ProviderId;

SELECT CONVERT(varchar(19), MAX(t.TransactionDateTime), 120) AS MostRecentFinancialTransaction
FROM FinancialTransaction t;
