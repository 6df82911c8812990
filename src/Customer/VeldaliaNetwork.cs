/*
 * Reports machine, user, Windows and network details as strings, each read through SafeGet. The
 * values come from the environment, the registry, the settings object and a web request that
 * returns the public IP address. The static IsVeldaliaDomain decides whether the machine belongs
 * to the vendor network: it checks the DNS domain suffix first, then matches the public IP against
 * a fixed list, and keeps its answer in a static field for the rest of the process. The helpers
 * that parse systeminfo share one per-instance cache, so a command's output is captured once per
 * instance and then reused.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using ZalraTix.Customer.Interface;
using ZalraTix.FileAccessLayer.Interface;
using ZalraTix.Helper;
using ZalraTix.Registry.Interface;

namespace ZalraTix.Customer
{
    public class VeldaliaNetwork : INetworkRetriever
    {
        private static string VeldaliaDomainEnding = "vendor-domain.example";
        private static string[] VeldaliaIpAddresses = new []{ "203.0.113.36" };
        private readonly IEnvironSettings _settings;
        private readonly ILocalMachineRegistry _registry;
        private readonly IRegistrationLog _log;
        private readonly SafeGet _safeGet;
        /// <summary>
        /// Captured standard-output lines, keyed by the application and its arguments joined with
        /// "_". Filled by GetOutputFromDosCommand.
        /// </summary>
        private readonly Dictionary<string, List<string>> _dosCommandOutputMap = new Dictionary<string, List<string>>();
        /// <summary>
        /// Static, so the first answer is shared by every instance and never recomputed. Null means
        /// the question has not been decided yet.
        /// </summary>
        private static bool? _isVeldaliaDomain;

        public VeldaliaNetwork(IEnvironSettings settings, ILocalMachineRegistry registry, IRegistrationLog log)
        {
            _settings = settings;
            _registry = registry;
            _log = log;
            _safeGet = new SafeGet(_log);
        }

        public string MachineName => _safeGet.ReturnValue(() => Environment.MachineName);
        public string DomainName => _safeGet.ReturnValue(() => Environment.UserDomainName);
        public string UserName => _safeGet.ReturnValue(() => Environment.UserName);
        public string WindowsBuild => _safeGet.ReturnValue(GetWindowsBuild);
        public string WindowsReleaseId => _safeGet.ReturnValue(GetWindowsReleaseId);
        public string ServerName => _safeGet.ReturnValue(() => _settings.SqlServerName);
        public string DatabasePrefix => _safeGet.ReturnValue(() => _settings.DatabasePrefix);
        public string InternetProtocolAddress => _safeGet.ReturnValue(GetInternetProtocolAddress);

        /// <summary>
        /// A failure in either check is swallowed and treated as no match. A machine that is
        /// offline at the first call is therefore cached as outside the network for the life of the
        /// process.
        /// </summary>
        public static bool IsVeldaliaDomain()
        {
            if (_isVeldaliaDomain != null)
            {
                return _isVeldaliaDomain.Value;
            }

            try
            {
                // The domain suffix is compared without regard to case. It is tried before the IP
                // lookup, which needs a web request.
                if (IPGlobalProperties.GetIPGlobalProperties().DomainName.EndsWith(VeldaliaDomainEnding, StringComparison.OrdinalIgnoreCase))
                {
                    _isVeldaliaDomain = true;
                    return true;
                }
            }
            catch (Exception)
            {
                // failed to retrieve domain name
            }

            try
            {
                // This makes a web request, so the first call can block on the network.
                var hostAddress = GetInternetProtocolAddress();
                if (VeldaliaIpAddresses.Contains(hostAddress))
                {
                    _isVeldaliaDomain = true;
                    return true;
                }
            }
            catch (Exception)
            {
                // failed to compare with veldalia ip addresses
            }

            _isVeldaliaDomain = false;
            return false;
        }

        /// <summary>
        /// Fetches this machine's public address from an IP-echo web service. The proxy is set to
        /// null so the request goes out directly. Any failure throws to the caller.
        /// </summary>
        private static string GetInternetProtocolAddress()
        {
            var request = WebRequest.Create("http://icanhazip.com");
            request.Proxy = null;
            using (var response = request.GetResponse())
            {
                var responseStream = response.GetResponseStream();
                if (responseStream == null)
                {
                    throw new Exception("Unable to read stream from remote server");
                }

                using (var streamReader = new StreamReader(responseStream))
                {
                    // Surrounding whitespace is trimmed so that it cannot break the list
                    // comparison in IsVeldaliaDomain.
                    return streamReader.ReadToEnd().Trim();
                }
            }
        }

        private string GetWindowsName()
        {
            var systemInfo = GetOutputFromDosCommand("SystemInfo", "");
            var versionString = GetSystemInfoPropertyValue(systemInfo, "OS Name");

            if (!string.IsNullOrWhiteSpace(versionString))
            {
                return versionString;
            }

            // When systeminfo gives no usable OS Name line, falls back to the runtime's OS version
            // string.
            return Environment.OSVersion.VersionString;
        }

        private string GetWindowsVersion()
        {
            var systemInfo = GetOutputFromDosCommand("SystemInfo", "");
            return GetSystemInfoPropertyValue(systemInfo, "OS Version");
        }

        private string GetWindowsBuild()
        {
            var buildNumber = _registry.GetValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild", "");
            return buildNumber;
        }

        private string GetWindowsReleaseId()
        {
            var releaseId = _registry.GetValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "");
            return releaseId;
        }

        private string GetWindowsSystemType()
        {
            var systemInfo = GetOutputFromDosCommand("SystemInfo", "");
            var versionString = GetSystemInfoPropertyValue(systemInfo, "System Type");
            return versionString;
        }

        private string GetWindowsRam()
        {
            var systemInfo = GetOutputFromDosCommand("SystemInfo", "");
            var physicalMemory = GetSystemInfoPropertyValue(systemInfo, "Total Physical Memory");
            return physicalMemory;
        }

        private string GetServerOrClient()
        {
            return "";
        }

        /// <summary>
        /// Takes the first line that starts with the property name in any case, skips the name plus
        /// one more character, and trims. Example: "OS Name:  X" with the 7-character name skips 8
        /// characters and yields "X". A missing line gives an empty string.
        /// </summary>
        private static string GetSystemInfoPropertyValue(List<string> systemInfo, string propertyName)
        {
            var line = systemInfo.FirstOrDefault(s => s.StartsWith(propertyName, StringComparison.OrdinalIgnoreCase));
            if (line != null)
            {
                var prefix = propertyName.Length + 1;
                if (line.Length > prefix)
                {
                    return line.Substring(prefix).Trim();
                }
            }

            return "";
        }

        private List<string> GetOutputFromDosCommand(string application, string arguments)
        {
            // Example: "SystemInfo" with empty arguments is stored under "SystemInfo_".
            var key = application + "_" + arguments;
            if (_dosCommandOutputMap.ContainsKey(key))
            {
                return _dosCommandOutputMap[key];
            }

            var lines = new List<string>();
            using (var p = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = application,
                    Arguments = arguments ?? "",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            })
            {
                p.Start();

                // Standard output is drained before WaitForExit, so the child cannot stall on a
                // full pipe buffer.
                while (!p.StandardOutput.EndOfStream)
                {
                    lines.Add(p.StandardOutput.ReadLine());
                }
                p.WaitForExit();
            }

            // Output is cached even when empty, so a command that printed nothing is not rerun by
            // this instance.
            _dosCommandOutputMap[key] = lines;
            return lines;
        }
    }
}
