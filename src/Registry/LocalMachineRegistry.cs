using System;
using Microsoft.Win32;
using ZalraTix.FileAccessLayer.Interface;
using ZalraTix.Registry.Interface;

namespace ZalraTix.Registry
{
    /// <summary>
    /// Reads values under HKEY_LOCAL_MACHINE in the 64-bit view; a failure is logged when there is
    /// a log and gives the default.
    /// </summary>
    public class LocalMachineRegistry : ILocalMachineRegistry
    {
        private readonly IRegistrationLog _log;

        public LocalMachineRegistry(IRegistrationLog log)
        {
            _log = log;
        }

        public string GetValue(string subKeyPath, string valueKeyName, string defaultValue = "")
        {
            try
            {
                using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var subKey = localMachine.OpenSubKey(subKeyPath, false))
                {
                    return subKey?.GetValue(valueKeyName)?.ToString() ?? defaultValue;
                }
            }
            catch (Exception e)
            {
                _log?.Error(e);
                return defaultValue;
            }
        }
    }
}
