/*
 * Describes the scheduled launch of an app: whether it still needs scheduling, how to create the
 * default schedule with login credentials, and the task folder, name and path. It also gives the
 * default start and end times and the interval between launches.
 */
using ZalraTix.Scheduler;
using System;

namespace ObbeBex.Medical.LabRetriever.BLL.Scheduler
{
    public interface IAppScheduler
    {
        bool AppNeedsToBeScheduled { get; }
        void CreateDefaultAppSchedule(string appExePath, string appCommandLine, ScheduledTaskLoginCredentials credentials);
        string VELDALIADentSchedulerFolder { get; }
        string ProviderFinancialRuleSchedulerTaskName { get; }
        string ProviderFinancialRuleSchedulerTaskPath { get; }
        DateTime DefaultStartTime { get; }
        DateTime DefaultEndTime { get; }
        TimeSpan DefaultIntervalBetweenLaunches { get; }
    }
}
