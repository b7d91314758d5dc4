using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// The outcome of a command.
    /// </summary>
    public class CoreCommandOutputArgs : IOutputArgs
    {
        /// <summary>
        /// A new successful outcome, for a command to fill in.
        /// </summary>
        public static CoreCommandOutputArgs SucceededArgs => new CoreCommandOutputArgs { Success = true };

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }
    }
}
