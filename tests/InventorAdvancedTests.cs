/*
 * Checks the advanced Inventor import handler at its licence gate, behind it, and in its import
 * settings. The nested subclass overrides ReadLicensed so reads get past the licence check.
 * ReadOnOwnThread runs such a read on a fresh thread and joins it before handing back the result.
 * The busy-lock test holds the named mutex on a helper thread and uses two events to order the
 * steps: the read starts only once the lock is held, and the lock is released only after the read
 * has returned. Each test writes its input into the shared TestFiles folder under a file name no
 * other test here uses.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;
using System.IO;
using System.Threading;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Preferences;
using Xunit;

namespace Selmevex.Core.Tests
{
    public class InventorAdvancedTests : IClassFixture<TestFiles>
    {
        /// <summary>
        /// One folder per test class, shared by every test in it, which is why each test picks its
        /// own file names.
        /// </summary>
        private readonly TestFiles files;

        public InventorAdvancedTests(TestFiles files)
        {
            this.files = files;
        }

        /// <summary>
        /// Reads behind the licence check, as a licensed installation would.
        /// </summary>
        private class LicensedInventorAdvancedFileFormat : InventorAdvancedFileFormat
        {
            public override bool ReadLicensed => true;
        }

        /// <summary>
        /// A licensed read on a thread of its own, not the test's.
        /// </summary>
        private static IOutputArgs ReadOnOwnThread(string fileName, ICadDocument document, int actionId, Dictionary<string, string> options = null)
        {
            IOutputArgs result = null;
            // A named Mutex can be entered again by a thread that already owns it, so a fresh
            // thread sees the lock as any other caller would. Join makes the lambda's write to
            // result visible before it is returned; without it the method could return null.
            var thread = new Thread(() => result = new LicensedInventorAdvancedFileFormat().ReadDocument(fileName, document, actionId, options));
            thread.Start();
            thread.Join();
            return result;
        }

        [Fact]
        public void WithoutInventorTheFactoryTakesTheOtherHandlerAndTheAdvancedOneAsksForItsLicence()
        {
            string part = files.Text("part.ipt", "Inventor part");

            // The test expects a machine without Inventor, so the handler reports itself unusable
            // and the factory picks InventorFileFormat for an .ipt file instead.
            Assert.False(new InventorAdvancedFileFormat().IsReadyForUse());
            Assert.IsType<InventorFileFormat>(CoreToolkitFactory.Instance.GetImportFormat(part));
            // This is the base class with no licence override, so the read fails with the licence
            // message.
            var result = new InventorAdvancedFileFormat().ReadDocument(part, ProductBuilder.NewDocument(), 1);
            Assert.False(result.Success);
            Assert.Equal("Required license to read Inventor files could not be obtained.", result.ErrorMessage);
        }

        [Fact]
        public void BehindTheLicenceAMissingFileFailsAndAnExistingOneFindsNoInventorToStart()
        {
            string missing = files.Path("missing.iam");
            // Read on the test's thread, whose machine-wide lock the read on another thread below
            // must find released.
            var result = new LicensedInventorAdvancedFileFormat().ReadDocument(missing, ProductBuilder.NewDocument(), 1);
            Assert.False(result.Success);
            // The message holds Path.GetFullPath of the given name, so the expected text is built
            // the same way.
            Assert.Equal("File does not exist: " + Path.GetFullPath(missing), result.ErrorMessage);

            string part = files.Text("bracket.ipt", "Inventor part");
            var document = ProductBuilder.NewDocument();
            // Action id 4 ties this read to the import/export report checked below, and ModelState
            // is passed under its full option key.
            result = ReadOnOwnThread(part, document, 4, new Dictionary<string, string> { ["Selmevex.Core.CadAdapter.Import.Inventor.ModelState"] = "Short" });
            Assert.False(result.Success);
            Assert.EndsWith("Unable to get or start Inventor", result.ErrorMessage);
            // The report shows the translation had started before the lookup of Inventor failed,
            // and the failed read leaves the document without a root assembly.
            Assert.Contains(document.GetOrCreateImportExportReport(4).Entries, e => e.Message == "Advanced MBD translation started");
            Assert.Null(document.GetProduct().RootAssembly);
        }

        [Fact]
        public void ASecondImportWhileOneRunsGivesUp()
        {
            string part = files.Text("busy.ipt", "Inventor part");
            using (var held = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var holder = new Thread(() =>
                {
                    // The test expects the importer to lock on this name, so while this thread
                    // holds it, an import sees another instance running.
                    using (var mutex = new Mutex(false, @"Selmevex InventorAdvancedFileFormat Lock"))
                    {
                        try
                        {
                            // If a lock is abandoned by a thread that ended without releasing it,
                            // WaitOne throws AbandonedMutexException but still gives ownership to
                            // this thread, so swallowing the exception leaves the lock held.
                            mutex.WaitOne();
                        }
                        catch (AbandonedMutexException)
                        {
                        }
                        // held tells the test thread the lock is taken, and release keeps the lock
                        // held until the read has finished.
                        held.Set();
                        release.Wait();
                        // ReleaseMutex has to run on the owning thread, so it happens here and not
                        // in the test's finally.
                        mutex.ReleaseMutex();
                    }
                });
                holder.Start();
                held.Wait();
                try
                {
                    var result = ReadOnOwnThread(part, ProductBuilder.NewDocument(), 1);

                    Assert.False(result.Success);
                    Assert.Equal("Advanced Format instance already running. Could not obtain license.", result.ErrorMessage);
                }
                finally
                {
                    // Setting release in finally lets the holder release the mutex and end even
                    // when an assertion fails; without it, Join would wait forever.
                    release.Set();
                    holder.Join();
                }
            }
        }

        [Fact]
        public void ItsSettingsLoadTheirDefaultsAndTakeNamedOptions()
        {
            var preferences = new InventorAdvancedFileFormatImportPreferences();
            Assert.Equal("", preferences.ModelState);
            Assert.Equal(EScope.TopLevel, preferences.SupplementalGeometryImportScope);
            Assert.True(preferences.UseExistingMesh);
            Assert.Equal(0xCCCCCCu, preferences.ImportDefaultPartColor);

            // Options are keyed by full dotted names, and the mapper turns each text value into
            // its property's type: "EntireFile" into the EScope member and "0.5" into a double.
            PreferenceOptionMapper.SetPreferencesFromOptions(new Dictionary<string, string>
            {
                ["Selmevex.Core.CadAdapter.Import.Inventor.ModelState"] = "Short",
                ["Selmevex.Core.CadAdapter.Import.SupplementalGeometryScope"] = "EntireFile",
                ["Selmevex.Core.CadAdapter.Import.Inventor.FacetTolerance"] = "0.5",
            }, preferences);

            Assert.Equal("Short", preferences.ModelState);
            Assert.Equal(EScope.EntireFile, preferences.SupplementalGeometryImportScope);
            Assert.Equal(0.5, preferences.FacetTolerance);
        }
    }
}
