/*
 * Holds the imported files, 2D documents and a product created on first use. Ids come from one
 * counter that starts at 1, and the product is handed AllocateNewId so its entities draw from the
 * same sequence. Import and export reports are kept per action id and created on first request. A
 * single slot holds temporary data, and taking it out empties the slot.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    /// <summary>
    /// The document that the factory creates: files, 2D documents and the product, each entity with an id of
    /// its own.
    /// </summary>
    public class CadDocument : ICadDocument
    {
        private readonly List<ICadDocFile> files = new List<ICadDocFile>();
        private readonly List<ICadDocDocument> documents = new List<ICadDocDocument>();
        private int lastId;
        private CadProduct product;
        private object temporaryData;

        public int AllocateNewId() => ++lastId;

        public void AddFile(ICadDocFile file) => files.Add(file);

        public void AddDocument(ICadDocDocument document) => documents.Add(document);

        public IEnumerable<ICadDocFile> Files => files;

        public IEnumerable<ICadDocDocument> DocumentsNotDeleted => documents;

        /// <summary>
        /// Created on the first call and then reused. Passing AllocateNewId keeps entity ids unique
        /// across the whole document.
        /// </summary>
        public ICadProduct GetProduct() => product ?? (product = new CadProduct(this, AllocateNewId));

        public Workspace Workspace => GetProduct().Workspace;

        /// <summary>
        /// Does not create the product. It stays false until a product exists with a root assembly.
        /// </summary>
        public bool Has3DData => product?.RootAssembly != null;

        public bool HasNon3DData => documents.Count > 0 || files.Count > 0;

        public IEnumerable<ICadDocDocumentPage> DocumentPages => documents.Where(d => !d.IsDeleted).SelectMany(d => d.Pages);

        private readonly Dictionary<int, ImportExportReport> reports = new Dictionary<int, ImportExportReport>();

        public ImportExportReport GetOrCreateImportExportReport(int actionId)
        {
            if (!reports.TryGetValue(actionId, out ImportExportReport report))
            {
                // A second request for the same action id returns the same report object.
                reports[actionId] = report = new ImportExportReport(actionId);
            }
            return report;
        }

        public void ShelveTemporaryData(object data) => temporaryData = data;

        /// <summary>
        /// Clearing the slot on read means a second call returns null until new data is shelved.
        /// </summary>
        public object UnshelveTemporaryData()
        {
            var data = temporaryData;
            temporaryData = null;
            return data;
        }
    }
}
