/*
 * Unknown comes first, so it is the default value and the fallback GetTask uses for input it
 * cannot parse.
 */
namespace ZalraTix.Customer.Interface
{
    public enum InstallationType { Unknown, Client, Server }
}
