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
-- incomplete when a 'Provider' rule names no billing provider at all.

SET NOCOUNT ON;

SELECT r.ProviderId AS ProviderHavingPracticeProviderRule
FROM ProviderBillingRule r
WHERE r.RuleType = 'Practice'
ORDER BY r.ProviderId;

SELECT p.ProviderId AS ProvidersHavingNoBPR
FROM Provider p
WHERE NOT EXISTS (SELECT 1 FROM ProviderBillingRule r WHERE r.ProviderId = p.ProviderId)
ORDER BY p.ProviderId;

SELECT r.ProviderId AS ProviderHavingIncorrectBPR
FROM ProviderBillingRule r
WHERE r.RuleType = 'Provider'
	AND ISNULL(r.BillingProviderId, '') <> ''
	AND NOT EXISTS (SELECT 1 FROM Provider b WHERE b.ProviderId = r.BillingProviderId)
ORDER BY r.ProviderId;

SELECT p.ProviderId AS HygienistWithIncompleteBPR
FROM Provider p
	JOIN ProviderBillingRule r ON r.ProviderId = p.ProviderId
WHERE p.ProviderType = 'Hygienist'
	AND r.RuleType = 'Provider'
	AND ISNULL(r.BillingProviderId, '') = ''
ORDER BY p.ProviderId;

SELECT p.ProviderId AS HygienistWithIncompleteBPRIncludeProviderWithBilling
FROM Provider p
	JOIN ProviderBillingRule r ON r.ProviderId = p.ProviderId
WHERE p.ProviderType = 'Hygienist'
	AND r.RuleType = 'Provider'
	AND ISNULL(r.BillingProviderId, '') = ''
	AND EXISTS (SELECT 1 FROM FinancialTransaction t
		WHERE t.ProviderId = p.ProviderId AND t.TransactionDateTime >= @LastRunDateTime)
ORDER BY p.ProviderId;

SELECT p.ProviderId AS AssociateWithIncompleteBPR
FROM Provider p
	JOIN ProviderBillingRule r ON r.ProviderId = p.ProviderId
WHERE p.ProviderType = 'Associate'
	AND r.RuleType = 'Provider'
	AND ISNULL(r.BillingProviderId, '') = ''
ORDER BY p.ProviderId;

SELECT p.ProviderId AS AssociateWithIncompleteBPRIncludeProviderWithBilling
FROM Provider p
	JOIN ProviderBillingRule r ON r.ProviderId = p.ProviderId
WHERE p.ProviderType = 'Associate'
	AND r.RuleType = 'Provider'
	AND ISNULL(r.BillingProviderId, '') = ''
	AND EXISTS (SELECT 1 FROM FinancialTransaction t
		WHERE t.ProviderId = p.ProviderId AND t.TransactionDateTime >= @LastRunDateTime)
ORDER BY p.ProviderId;

SELECT p.ProviderId AS ProvidersHavingNoBPRWithBilling
FROM Provider p
WHERE NOT EXISTS (SELECT 1 FROM ProviderBillingRule r WHERE r.ProviderId = p.ProviderId)
	AND EXISTS (SELECT 1 FROM FinancialTransaction t
		WHERE t.ProviderId = p.ProviderId AND t.TransactionDateTime >= @LastRunDateTime)
ORDER BY p.ProviderId;

SELECT r.ProviderId AS ProviderWithUsualDentistRule
FROM ProviderBillingRule r
WHERE r.RuleType = 'UsualDentist'
ORDER BY r.ProviderId;

SELECT r.ProviderId AS ProvidersHavingIncorrectBPRWithBilling
FROM ProviderBillingRule r
WHERE r.RuleType = 'Provider'
	AND ISNULL(r.BillingProviderId, '') <> ''
	AND NOT EXISTS (SELECT 1 FROM Provider b WHERE b.ProviderId = r.BillingProviderId)
	AND EXISTS (SELECT 1 FROM FinancialTransaction t
		WHERE t.ProviderId = r.ProviderId AND t.TransactionDateTime >= @LastRunDateTime)
ORDER BY r.ProviderId;

SELECT CONVERT(varchar(19), MAX(t.TransactionDateTime), 120) AS MostRecentFinancialTransaction
FROM FinancialTransaction t;
