/*
 * Carries an operation's outcome as a success flag and an error message.
 */
namespace Selmevex.Core.Framework.Utility
{
    public class CoreOutputArgs : IOutputArgs
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }
    }
}
