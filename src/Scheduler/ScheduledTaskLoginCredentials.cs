using System.Windows.Controls;

namespace ZalraTix.Scheduler
{
    /// <summary>
    /// The account the scheduled task runs under; the domain, user name and password count only
    /// for a Windows user.
    /// </summary>
    public class ScheduledTaskLoginCredentials
    {
        public AccountType AccountType { get; set; }
        public string DomainName { get; set; }
        public string UserName { get; set; }
        public PasswordBox PasswordBox { get; set; }
    }
}
