/*
 * Turns command-line switches into a RegistrationTask saying what the program should do. As an
 * instance, it sends a registration telemetry event and then updates the customer's client info in
 * the database. GetTask is static and needs none of the telemetry objects, while the instance
 * keeps the sender, event and settings passed to its constructor. The '?' and W switches return
 * early, before the values for a Run task are built.
 */
using ZalraTix.CommandLine.Interface;
using ZalraTix.Customer.Interface;
using ZalraTix.FileAccessLayer;
using ZalraTix.FileAccessLayer.Interface;
using ZalraTix.Telemetry;
using ZalraTix.Telemetry.Interface;
using System;
using System.Linq;

namespace ZalraTix.Application
{
    public class ApplicationMgr
    {
        /// <summary>
        /// Holds the parsed command line. Which properties are filled depends on TaskToDo: GetTask
        /// fills none beyond it for ShowHelp, only SqlServerName for ScheduleWindowsTask, and every
        /// one except the install-folder property for Run.
        /// </summary>
        public class RegistrationTask
        {
            public enum Task
            {
                ShowHelp,
                GetLogin,
                ScheduleWindowsTask,
                Run,
                TestMode
            }

            public Task TaskToDo { get; set; }
            public ProductDepartment Department { get; set; }
            public InstallationType InstallationType { get; set; }
            public string Application { get; set; }
            public string Version { get; set; }
            public string SqlServerName { get; set; }
            public string DatabasePrefix { get; set; }
            public string PleaseWaitTitle { get; set; }
            /// <summary>
            /// GetTask sets this to true exactly when the S switch gave a server name that is not
            /// blank.
            /// </summary>
            public bool RunSilently { get; set; }
            public string VELDALIAInstallFolder { get; set; }
        }

        public enum TaskToDo
        {
            IsShowHelp,
            IsRetrieveClientInfo,
            IsRegisterProduct
        }

        private readonly ITelemetry _telemetry;
        private readonly ITelemetryEvent _telemetryEvent;
        private readonly IEnvironSettings _settings;

        /// <summary>
        /// All three dependencies are stored as given. GetTelemetryJson tolerates a null event;
        /// RegisterProduct calls both the sender and the customer directly.
        /// </summary>
        public ApplicationMgr(ITelemetry telemetry, ITelemetryEvent telemetryEvent, IEnvironSettings settings)
        {
            _telemetry = telemetry;
            _telemetryEvent = telemetryEvent;
            _settings = settings;
        }

        /// <summary>
        /// Returns the first matching task: '?' wins over everything, then W, and otherwise Run.
        /// The I, A, V, S, P and M values are all read before the W check, but a W result keeps
        /// only the S value. Only the '?' and W calls use IsOption's return value. For the other
        /// switches, an absent one leaves whatever value the parser puts in the out argument.
        /// </summary>
        public static RegistrationTask GetTask(ICommandLineParser commandLineParser)
        {
            string value;

            if (commandLineParser.IsOption('?', out value))
            {
                return new RegistrationTask { TaskToDo = RegistrationTask.Task.ShowHelp};
            }

            string installationType;
            commandLineParser.IsOption('I', out installationType);

            string application;
            commandLineParser.IsOption('A', out application);

            string version;
            commandLineParser.IsOption('V', out version);

            string sqlServerName;
            commandLineParser.IsOption('S', out sqlServerName);

            string dbNamePrefix;
            commandLineParser.IsOption('P', out dbNamePrefix);

            string pleaseWaitTitle;
            commandLineParser.IsOption('M', out pleaseWaitTitle);

            string ablInstallFolder = "";
            // Any W switch short-circuits to ScheduleWindowsTask, so the department, installation
            // type and other Run values are never built.
            if (commandLineParser.IsOption('W', out ablInstallFolder))
            {
                return new RegistrationTask
                {
                    TaskToDo = RegistrationTask.Task.ScheduleWindowsTask,
                    SqlServerName = sqlServerName
                };
            }

            // On this path the department is set to Dental whatever switches were given.
            var department = ProductDepartment.Dental;
            InstallationType installType;
            if (!Enum.TryParse(installationType, out installType))
            {
                installType = InstallationType.Unknown;
            }

            // Application and Version fall back to empty strings, but SqlServerName,
            // DatabasePrefix and PleaseWaitTitle can stay null. A server name made only of spaces
            // makes RunSilently false.
            return new RegistrationTask
            {
                TaskToDo = RegistrationTask.Task.Run,
                Department = department,
                InstallationType = installType,
                Application = application ?? "",
                Version = version ?? "",
                SqlServerName = sqlServerName,
                DatabasePrefix = dbNamePrefix,
                PleaseWaitTitle = pleaseWaitTitle,
                RunSilently = !string.IsNullOrWhiteSpace(sqlServerName)
            };
        }

        /// <summary>
        /// The stored event is sent before the customer's client info is updated, so if the send
        /// throws, the update is never reached.
        /// </summary>
        public void RegisterProduct(ICustomerUpdater customer)
        {
            _telemetry.SendRegistration(_telemetryEvent);
            customer.UpdateDatabaseClientInfo();
        }

        public string GetTelemetryJson()
        {
            // Gives an empty string when the event is null or when its ToJson returns null.
            return _telemetryEvent?.ToJson() ?? "";
        }

        public static string GetClientInfoOption
        {
            get
            {
                return "GetClientInfo";
            }
        }

        /// <summary>
        /// Removes every character that char.IsWhiteSpace accepts, anywhere in the string,
        /// including tabs and newlines: ' a b\t' becomes 'ab'. Null input throws.
        /// </summary>
        private static string RemoveWhitespace(string input)
        {
            return new string(input.ToCharArray()
                .Where(c => !char.IsWhiteSpace(c))
                .ToArray());
        }

        /// <summary>
        /// Matches only the exact names, ignoring case with ordinal comparison. 'dental' gives
        /// Dental, but 'Dental ' with a trailing space gives Unknown. A null name throws.
        /// </summary>
        private static ProductDepartment GetDepartment(string departmentName)
        {
            if (departmentName.Equals("Dental", StringComparison.OrdinalIgnoreCase))
            {
                return ProductDepartment.Dental;
            }

            if (departmentName.Equals("Medical", StringComparison.OrdinalIgnoreCase))
            {
                return ProductDepartment.Medical;
            }

            return ProductDepartment.Unknown;
        }
    }
}
