/*
 * Carries a product name and version set by the caller. It works out the installation type from
 * the product's Status registry value whenever the stored type is Unknown.
 */
using ZalraTix.Customer.Interface;
using ZalraTix.Registry;
using ZalraTix.Registry.Interface;

namespace ZalraTix.Customer
{
    public class VeldaliaProduct : IProductRetriever
    {
        private InstallationType _installationType;

        public string ProductName { get; set; }
        public string ProductVersion { get; set; }

        public InstallationType InstallationType
        {
            get
            {
                // Detection runs on every read while the field equals Unknown. An unmapped Status
                // is therefore looked up again each time, and setting Unknown turns detection back
                // on.
                if (_installationType == InstallationType.Unknown)
                {
                    _installationType = AutoDetectInstallation();
                }

                return _installationType;
            }
            set => _installationType = value;
        }

        private InstallationType AutoDetectInstallation()
        {
            ILocalMachineRegistry localMachineRegistry = new LocalMachineRegistry(null);
            var status = localMachineRegistry.GetValue(@"SOFTWARE\ObbeBex\VELDALIADent", "Status", "");

            var installType = InstallationType.Unknown;
            // Status "A" or "B" means Server and "C" means Client. Any other value, including the
            // empty default for a missing value, stays Unknown.
            switch (status)
            {
                case "A":
                case "B":
                    installType = InstallationType.Server;
                    break;
                case "C":
                    installType = InstallationType.Client;
                    break;
                default:
                    installType = InstallationType.Unknown;
                    break;
            }

            return installType;
        }
    }
}
