using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// One document that the handlers read into and write from.
    /// </summary>
    public interface ICadDocument
    {
        int AllocateNewId();

        void AddFile(ICadDocFile file);

        void AddDocument(ICadDocDocument document);

        IEnumerable<ICadDocFile> Files { get; }

        IEnumerable<ICadDocDocument> DocumentsNotDeleted { get; }

        ICadProduct GetProduct();

        /// <summary>
        /// Whether the product has a structure.
        /// </summary>
        bool Has3DData { get; }

        /// <summary>
        /// Whether there are 2D documents or attached files.
        /// </summary>
        bool HasNon3DData { get; }

        IEnumerable<ICadDocDocumentPage> DocumentPages { get; }

        /// <summary>
        /// The report of the import or export action, made on first use.
        /// </summary>
        ImportExportReport GetOrCreateImportExportReport(int actionId);

        /// <summary>
        /// The product's workspace, which holds the imported tables.
        /// </summary>
        Workspace Workspace { get; }

        /// <summary>
        /// Keeps data that one step of an import hands to the next.
        /// </summary>
        void ShelveTemporaryData(object data);

        /// <summary>
        /// The shelved data, or null; the shelf is empty afterwards.
        /// </summary>
        object UnshelveTemporaryData();
    }
}
