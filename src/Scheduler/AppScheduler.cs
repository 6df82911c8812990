/*
 * Registers and checks one Windows Task Scheduler task that runs this program hourly through the
 * day. AppNeedsToBeScheduled and CreateDefaultAppSchedule both build the task's path from the same
 * folder and name properties, so a task registered by one is found by the other. The start, end
 * and interval are computed on each read from today's date, so they always refer to the day of the
 * call.
 */
using System;
using System.IO;
using Microsoft.Win32.TaskScheduler;
using ObbeBex.Medical.LabRetriever.BLL.Scheduler;

namespace ZalraTix.Scheduler
{
    /// <summary>
    /// Schedules the monitoring run in Windows Task Scheduler: every day from DefaultStartTime it
    /// repeats every DefaultIntervalBetweenLaunches until DefaultEndTime.
    /// </summary>
    public class AppScheduler : IAppScheduler
    {
        public bool AppNeedsToBeScheduled
        {
            get
            {
                using (var taskService = new TaskService())
                {
                    // True only when the lookup at the combined path returns null, that is, when
                    // no task is registered there yet.
                    return taskService.GetTask(ProviderFinancialRuleSchedulerTaskPath) == null;
                }
            }
        }

        public string VELDALIADentSchedulerFolder => "VELDALIADent";
        public string ProviderFinancialRuleSchedulerTaskName => "ProviderFinancialRuleCheck";
        public string ProviderFinancialRuleSchedulerTaskPath => VELDALIADentSchedulerFolder + @"\" + ProviderFinancialRuleSchedulerTaskName;
        /// <summary>
        /// Today at 07:00; DefaultEndTime is 19:00 and the interval one hour, so the repetition
        /// below spans 12 hours of hourly launches.
        /// </summary>
        public DateTime DefaultStartTime => DateTime.Today.AddHours(7);
        public DateTime DefaultEndTime => DateTime.Today.AddHours(19);
        public TimeSpan DefaultIntervalBetweenLaunches => TimeSpan.FromHours(1);

        /// <summary>
        /// Creates the task, or replaces one of the same name, running the executable with the
        /// command line in the executable's folder under the account that the credentials name.
        /// </summary>
        public void CreateDefaultAppSchedule(string appExePath, string appCommandLine, ScheduledTaskLoginCredentials credentials)
        {
            using (var taskService = new TaskService())
            {
                var definition = taskService.NewTask();
                definition.RegistrationInfo.Description = "TalleLor Configuration Monitoring";

                var trigger = new DailyTrigger {StartBoundary = DefaultStartTime};
                trigger.Repetition = new RepetitionPattern(DefaultIntervalBetweenLaunches, DefaultEndTime - DefaultStartTime);
                definition.Triggers.Add(trigger);
                // The third argument sets the task's working directory to the executable's folder.
                definition.Actions.Add(new ExecAction(appExePath, appCommandLine, Path.GetDirectoryName(appExePath)));

                // Passing false for the last argument lets a folder that already exists be reused
                // instead of raising.
                var folder = taskService.RootFolder.CreateFolder(VELDALIADentSchedulerFolder, null, false);
                switch (credentials.AccountType)
                {
                    case AccountType.LocalSystem:
                        // The two service accounts register with no password under the
                        // ServiceAccount logon type.
                        folder.RegisterTaskDefinition(ProviderFinancialRuleSchedulerTaskName, definition, TaskCreation.CreateOrUpdate,
                            "SYSTEM", null, TaskLogonType.ServiceAccount);
                        break;
                    case AccountType.NetworkService:
                        folder.RegisterTaskDefinition(ProviderFinancialRuleSchedulerTaskName, definition, TaskCreation.CreateOrUpdate,
                            "NETWORK SERVICE", null, TaskLogonType.ServiceAccount);
                        break;
                    // Any other account type, WindowsUser included, uses password logon.
                    default:
                        var userId = string.IsNullOrWhiteSpace(credentials.DomainName)
                            ? credentials.UserName
                            : credentials.DomainName + @"\" + credentials.UserName;
                        // The password is read from the PasswordBox at this moment, so the box
                        // must still hold it when the schedule is created.
                        folder.RegisterTaskDefinition(ProviderFinancialRuleSchedulerTaskName, definition, TaskCreation.CreateOrUpdate,
                            userId, credentials.PasswordBox.Password, TaskLogonType.Password);
                        break;
                }
            }
        }
    }
}
