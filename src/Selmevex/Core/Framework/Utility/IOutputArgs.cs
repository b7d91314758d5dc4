namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// The outcome of a read, write or command.
    /// </summary>
    public interface IOutputArgs
    {
        bool Success { get; set; }

        string ErrorMessage { get; set; }
    }
}
