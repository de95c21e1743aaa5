/*
 * Fixed English texts for three cases: an expired trial, a request to send the machine ID and
 * enter a code, and a wrong code.
 */
namespace Belsarel.Licensing
{
    /// <summary>
    /// The messages the activation dialog shows.
    /// </summary>
    internal static class Resources
    {
        internal const string msg_trialPeriodExpired = "The trial period of this copy has expired.";
        internal const string msg_activation = "To activate this copy, send the machine ID below (the Copy button puts the product, version and machine ID on the clipboard) and enter the activation code you receive.";
        internal const string msg_incorrectCode = "The activation code entered is not correct.";
    }
}
