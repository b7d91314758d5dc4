using LicenseServer;

namespace Selmevex.Core.Framework.Licensing
{
    /// <summary>
    /// Asks the licence server which licence bits the handlers may use.
    /// </summary>
    public static class CoreLicenseManager
    {
        /// <summary>
        /// Bit value 0 asks for no licence.
        /// </summary>
        public static bool AreBitsEnabled(int bits)
        {
            return bits == 0 || LicenseServerConnection.RequestBits(bits);
        }

        public static bool IsAuthorizedCaller()
        {
            return LicenseServerConnection.RequestAuthorizedCaller();
        }

        public static bool AreAnyAdvancedFormatsEnabled()
        {
            return LicenseServerConnection.RequestAnyAdvancedFormat();
        }
    }
}
