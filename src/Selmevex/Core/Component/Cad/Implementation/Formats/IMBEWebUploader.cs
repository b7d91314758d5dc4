namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    using Selmevex.Core.Framework.Documents;
    using Selmevex.Core.Framework.Preferences;
    using Selmevex.Core.Framework.Utility;

    /// <summary>
    /// IMBE web uploader abstraction
    /// </summary>
    public interface IMBEWebUploader
    {
        /// <summary>
        /// Upload given file
        /// </summary>
        /// <param name="preferences">The preferences.</param>
        /// <param name="progressTracker">The progress tracker.</param>
        /// <param name="zipFile">The zip file.</param>
        /// <param name="result">The result.</param>
        /// <param name="documentId">The document id.</param>
        void UploadZipFile(ICoreApplicationSettings preferences, ProgressTracker progressTracker, string zipFile, IOutputArgs result, out string documentId);
    }
}
