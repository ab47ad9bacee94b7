/*
 * Holds a shared display-format constant, SignificantDigits, set to three.
 */
namespace Pelravel.Web.Morema.Client.Consts
{
    public static class DisplayFormats
    {
        public const int SignificantDigits = 3;
    }
}
