namespace ZalraTix.Scheduler
{
    // https://msdn.microsoft.com/en-us/library/windows/desktop/aa383609.aspx
    public enum AccountType { None, LocalSystem, NetworkService, WindowsUser }
}
