/*
 * Reads a string value from a subkey of the local machine registry; the default argument is empty
 * unless one is given.
 */
namespace ZalraTix.Registry.Interface
{
    public interface ILocalMachineRegistry
    {
        string GetValue(string subKeyPath, string valueKeyName, string defaultValue = "");
    }
}
