/*
 * The kinds of value an option can hold: free text, a whole number or a password.
 */
namespace Ixdalin.MapView.Core.Desktop
{
    public enum OptionType
    {
        String,
        Integer,
        Password
    }
}
