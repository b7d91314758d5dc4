// Stand-in for the licence server: it grants nothing. Every request is refused, so every
// licensed read and write of the program stays closed.
namespace LicenseServer
{
    public static class LicenseServerConnection
    {
        /// <summary>
        /// Asks for the licence bits; always refused.
        /// </summary>
        public static bool RequestBits(int bits) => false;

        /// <summary>
        /// Asks whether any advanced format is licensed; always refused.
        /// </summary>
        public static bool RequestAnyAdvancedFormat() => false;

        /// <summary>
        /// Asks whether the calling program is an authorized internal caller; always refused.
        /// </summary>
        public static bool RequestAuthorizedCaller() => false;
    }
}
