/*
 * Runs one configuration-verification pass. It points data access at the task's server and prefix,
 * then builds customer, network and telemetry objects around a shared log and settings. It then
 * sends the registration event, logs it and records the run time. The stored last-run time is
 * passed to the script class and advances only after a successful send, so a failed run leaves it
 * for the next attempt. Any failure is logged, and a reduced event built from the log alone is
 * sent instead.
 */
using ZalraTix.Application;
using ZalraTix.Customer;
using ZalraTix.DataAccessLayer;
using ZalraTix.DataAccessLayer.Config;
using ZalraTix.FileAccessLayer;
using ZalraTix.Registry;
using ZalraTix.Scripts;
using ZalraTix.Telemetry;
using ZalraTix.Telemetry.Interface;
using System;
using System.Globalization;
using System.Threading;

namespace ZalraTix.Application
{
    public class Program
    {
        /// <summary>
        /// Evaluated once, when the class is first initialized. It decides whether the full JSON
        /// and script files go into the log or only the site id.
        /// </summary>
        public static bool ShouldLogTelemetryLocally = VeldaliaNetwork.IsVeldaliaDomain();
        private static string BeginConfigurationVerification = "Begin configuration verification ...";
        private static string ConfigurationVerificationComplete = "Configuration verification complete.";
        private static string ConfigurationVerificationCompletedWithErrors = "Configuration verification completed with errors.";

        /// <summary>
        /// The log and the event sender are created outside the try so that the catch block can
        /// still use them. The database object is disposed before the completion message is logged.
        /// </summary>
        public static void Run(ApplicationMgr.RegistrationTask task)
        {
            var log = new RegistrationLog(new VeldaliaFileSystem(null), true);
            var azureCloud = new AzureEventHub(log);

            try
            {
                log.Info(Environment.CommandLine);

                var sqlServer = new SqlServerProduct(task.SqlServerName, task.DatabasePrefix, log);
                Setup.ConfigureDataAccess(sqlServer.SqlServerName, sqlServer.DatabasePrefix);

                using (var dentalDb = new DentalDatabase())
                {
                    var pcRegistry = new LocalMachineRegistry(log);
                    var settings = new EnvironSettings(log.FileSystem, null);

                    var lastRunDateTime = settings.LastRunDateTime;
                    // With no stored value, the start point is midnight seven days back: a run at
                    // 14:30 on day N stores day N-7 at 00:00:00. The value is saved at once, so it
                    // stays even if a later step in this run fails.
                    if (string.IsNullOrWhiteSpace(lastRunDateTime))
                    {
                        var sevenDaysBack = DateTime.Now.AddDays(-7);
                        // InvariantCulture keeps '/' and ':' as written; under another culture
                        // these format characters would become that culture's separators.
                        lastRunDateTime = sevenDaysBack.ToString("yyyy/MM/dd 00:00:00", CultureInfo.InvariantCulture);
                        settings.LastRunDateTime = lastRunDateTime;
                    }

                    VELDALIAScript.LastRunDateTime = lastRunDateTime;

                    var currentDateTime = DateTime.Now;
                    var currentRunDateTime = currentDateTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);

                    var productInstall = new VeldaliaProduct
                    {
                        ProductName = task.Application,
                        ProductVersion = task.Version,
                        InstallationType = task.InstallationType
                    };

                    // The customer gets the database only when the server reports that it exists;
                    // otherwise it gets null.
                    var customer = new DentalCustomer(currentRunDateTime, sqlServer.Exists ? dentalDb : null,
                        settings, log, productInstall, pcRegistry);

                    var network = new VeldaliaNetwork(settings, pcRegistry, log);

                    var telemetry = new TelemetrySite(customer, sqlServer, network, log);

                    log.Info(BeginConfigurationVerification);

                    azureCloud.SendRegistration(telemetry);
                    LogTelemetryLocally(telemetry, log);

                    // Reached only when sending and local logging both succeed. The current run
                    // time becomes the next run's starting point.
                    settings.LastRunDateTime = currentRunDateTime;
                }

                log.Info(ConfigurationVerificationComplete);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Info(ConfigurationVerificationCompletedWithErrors);

                // Send telemetry (minimum info availability) for post-mortem analysis
                azureCloud.SendRegistration(new TelemetrySite(log));
            }

            // Give it a chance to upload over slow connections
            Thread.Sleep(3000);
        }

        /// <summary>
        /// With local logging on, writes the pretty JSON and every script file to the log;
        /// otherwise it writes only the site id. In both cases it logs the key outcome and prints
        /// the JSON to the console. The JSON comes from the static PrettyJson property, not from
        /// the event passed in.
        /// </summary>
        private static void LogTelemetryLocally(ITelemetryEvent telemetryEvent, RegistrationLog log)
        {
            var json = AzureEventHub.PrettyJson;

            if (ShouldLogTelemetryLocally)
            {
                log.Info("Telemetry Data:" + Environment.NewLine + json);

                foreach (var scriptFile in VELDALIAScript.GetAllScriptFiles())
                {
                    log.File(scriptFile.FileName, scriptFile.Contents);
                }
            }
            else
            {
                log.Info("Monitoring for site id: '" + telemetryEvent.SiteId + "'");
            }

            log.KeyValuePair("KeyResultOutcome", telemetryEvent.KeyResultOutcome);
            Console.WriteLine(json);
        }
    }
}
