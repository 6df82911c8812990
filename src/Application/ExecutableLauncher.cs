/*
 * Starts an executable from its own folder with the given arguments, optionally under another
 * Windows account, and returns without waiting for it to finish.
 */
using System.Diagnostics;
using System.IO;
using ZalraTix.Scheduler;

namespace ZalraTix.Application
{
    public class ExecutableLauncher
    {
        /// <summary>
        /// With credentials, the domain, user and secure password come from the credentials object;
        /// ProcessStartInfo accepts a user name only when UseShellExecute is false. Disposing the
        /// Process object releases only the handle, and the started program keeps running.
        /// </summary>
        public static void Start(string path, string arguments, ScheduledTaskLoginCredentials credentials = null)
        {
            var workingDirectory = Path.GetDirectoryName(path);

            var startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.FileName = path;
            startInfo.WorkingDirectory = workingDirectory;
            startInfo.Arguments = arguments;

            if (credentials != null)
            {
                startInfo.Domain = credentials.DomainName;
                startInfo.UserName = credentials.UserName;
                startInfo.Password = credentials.PasswordBox.SecurePassword;
            }

            using (var process = new Process())
            {
                process.StartInfo = startInfo;
                process.Start();
            }
        }
    }
}
