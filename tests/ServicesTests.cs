/*
 * Exercises the configuration, library and workflow services against an example profile. xUnit
 * builds a new instance per test, so each test takes its folder, repository path, profile folder
 * and both services from its own ExampleProfile and releases it in Dispose. A helper builds
 * workflows from the package's single default analysis configuration and single threshold
 * configuration. The workflow tests check what a started batch leaves on disk and that nothing is
 * written when no engine is set; the rest check per-package settings, library lookups, saved
 * configurations and XML filtering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AGATHA_Library;
using Xunit;

namespace AGATHA_Tests
{
    /// <summary>
    /// The configuration, library and workflow services and the analysis result, on a copy of the
    /// example library in stubs/.
    /// </summary>
    public class ServicesTests : IDisposable
    {
        /// <summary>
        /// Taken from ExampleProfile so lookups here use the same package name the profile
        /// installed.
        /// </summary>
        private const string Package = ExampleProfile.Package;

        private readonly ExampleProfile _example = new ExampleProfile();
        private readonly string _folder;
        private readonly string _repo;
        private readonly string _profile;
        private readonly ConfigurationService _config;
        private readonly LibraryService _library;

        public ServicesTests()
        {
            (_folder, _repo, _profile) = (_example.Folder, _example.Repo, _example.ProfileFolder);
            (_config, _library) = (_example.Config, _example.Library);
        }

        public void Dispose() => _example.Dispose();

        /// <summary>
        /// Builds the workflow without starting it; the batch name is the last segment of
        /// batchFolder and the suitcase path adds ".suitcase", so ".../out/B1" gives "B1" and
        /// ".../out/B1.suitcase". Single() makes the helper throw if the package has zero or
        /// several default analysis or threshold configurations.
        /// </summary>
        private IWorkflow CreateWorkflow(string batchFolder, List<string> celFiles, WorkflowMode mode, string attributes)
        {
            var arrayType = _library.GetArrayByPackage(Package);
            return new WorkflowService(_config).CreateWorkflow(Guid.NewGuid(), Path.GetFileName(batchFolder), arrayType, mode,
                batchFolder + ".suitcase", batchFolder, celFiles, _library.GetDefaultAnalysisConfigs(arrayType).Single(),
                _config.GetAllThresholdConfigs(Package).Single(), _library.GetPathByPackage(Package), false, null,
                attributes, null, Guid.NewGuid());
        }

        [Fact]
        public void Workflow_Started_WritesBatchThatResultReadsBackAndNewServiceLists()
        {
            // The stub engine script is picked per OS; the test later waits for it to write
            // engine_run.txt into the batch as proof that it was launched.
            var engine = Path.Combine(_repo, "stubs", "engine", OperatingSystem.IsWindows() ? "analysis_engine.cmd" : "analysis_engine.sh");
            _config.SetCurrentProfileSetting("analysis.engine", engine);
            var cels = new List<string> { Path.Combine(_folder, "s1.CEL"), Path.Combine(_folder, "s2.CEL") };
            // The CEL files only need to exist; their text is never parsed here.
            cels.ForEach(c => File.WriteAllText(c, "cel"));
            var attributes = Path.Combine(_folder, "attrs.tmp");
            // A tab-separated attribute table with a cel_files header; the test only checks that
            // sample_attributes.txt reaches the batch.
            File.WriteAllText(attributes, "cel_files\tgender\ns1.CEL\tmale\n");
            var mode = new WorkflowMode { WorkflowName = "copy_number_discovery", DisplayName = "Copy Number Discovery", HasWorkflowKeys = true };
            var batch = Path.Combine(_folder, "out", "B1");

            new WorkflowService(_config).StartWorkflow(CreateWorkflow(batch, cels, mode, attributes));

            // Opening the result is expected to lock the batch for this process and disposing it
            // to release the lock, as the IsMyLock checks inside and after the block show.
            using (var result = AnalysisResult.Open(batch, null, false))
            {
                Assert.True(GlobalConfiguration.IsMyLock(batch));
                Assert.Equal((batch, batch, Package, "ExampleArray"), (result.FilePath, result.DirectoryPath, result.ArrayTypePackageName, result.ArrayTypeName));
                Assert.Equal(mode, result.WorkflowMode);
                // The part name uses a backslash while the file is opened below through
                // Path.Combine, so PartExists is expected to accept this form on every platform.
                Assert.True(result.PartExists(@"AxiomAnalysisSuiteData\sample_info.txt"));
                Assert.True(result.PartExists("sample_attributes.txt"));
                Assert.False(result.PartExists("sample_arr.zip"));
                using (var stream = File.OpenRead(Path.Combine(batch, "AxiomAnalysisSuiteData", "sample_info.txt")))
                {
                    var samples = SampleInfo.ReadFrom(stream, false);
                    // Samples must come back in the order given, with the file name split from the
                    // full path.
                    Assert.Equal(cels.Select(c => (Path.GetFileName(c), c)), samples.Select(s => (s.FileName, s.FilePath)));
                }

                var analysis = result.GetAnalysisConfiguration();
                // A mode with workflow keys yields these four steps in this order; index 1 is
                // copy_number_discovery, whose cn-arg-file must name the package's CN XML.
                Assert.Equal(new[] { "probeset_genotyping", "copy_number_discovery", "copynumber_ref_file", "snp_summarisation" },
                    analysis.Steps.Select(s => s.Name));
                Assert.Equal("ExampleArray_cn.xml", analysis.Steps[1].AnalysisFiles.Single(f => f.Name == "cn-arg-file").FileName);
                // The copy stored in the batch is not marked default even though it came from the
                // package default.
                Assert.False(analysis.IsDefault);
                var thresholds = result.GetThresholdConfiguration();
                Assert.Equal(("ExampleCN", "sample_qc,id_cn"), (thresholds.AnalysisCategory, string.Join(",", thresholds.Categories.Select(c => c.Name))));
                Assert.Equal("0.35", thresholds.Categories[1].Thresholds.Single().Value);
            }

            Assert.False(GlobalConfiguration.IsMyLock(batch));
            // A ConfigurationService freshly built from the profile folder must still list B1, so
            // workflow info is persisted rather than held only in the first service.
            Assert.Contains(new WorkflowService(new ConfigurationService(_profile)).GetAllWorkflowInfos(), w => w.BatchName == "B1");
            var engineRun = Path.Combine(batch, "engine_run.txt");
            // The engine runs on its own; up to 50 polls of 100 ms give it about five seconds to
            // write its marker.
            for (var i = 0; i < 50 && !File.Exists(engineRun); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(engineRun));
        }

        [Fact]
        public void Workflow_NoEngineSet_ThrowsBeforeWriting()
        {
            var batch = Path.Combine(_folder, "out", "B2");
            var mode = new WorkflowMode { WorkflowName = "probeset_genotyping", DisplayName = "Genotyping" };

            // With no analysis.engine setting the start must throw before any batch folder is
            // created or any workflow info is recorded.
            var ex = Assert.Throws<Exception>(() => new WorkflowService(_config).StartWorkflow(CreateWorkflow(batch, new List<string>(), mode, null)));

            Assert.Contains("engine is not set", ex.Message);
            Assert.False(Directory.Exists(batch));
            Assert.Empty(new WorkflowService(_config).GetAllWorkflowInfos());
        }

        [Fact]
        public void AnalysisResult_FolderWithoutManifest_Throws()
        {
            // The example folder is not a batch, so Open throws with a message saying so.
            var ex = Assert.Throws<Exception>(() => AnalysisResult.Open(_folder, null, true));
            Assert.Contains("no analysis batch", ex.Message);
        }

        [Fact]
        public void Setting_SavedForOnePackage_IsReadBackForItOnly()
        {
            // A setting saved with a package argument is scoped to that package; one saved without
            // is global.
            _config.SetCurrentProfileSetting("last.workflow.mode", "mode A", "PkgA");
            _config.SetCurrentProfileSetting("analysis.probeset_genotyping.expanded", "True");

            // Checking the live service and a reloaded one proves both settings are persisted; the
            // package lookup ignores case, as "PkgA" is saved and "pkga" read.
            foreach (var config in new[] { _config, new ConfigurationService(_profile) })
            {
                Assert.Equal("mode A", config.GetCurrentProfileSetting("last.workflow.mode", "pkga"));
                Assert.Null(config.GetCurrentProfileSetting("last.workflow.mode", "PkgB"));
                Assert.Null(config.GetCurrentProfileSetting("last.workflow.mode"));
                // The package-scoped key is absent from GetConfiguration, which lists only the
                // library folder key and the global key, in this order.
                Assert.Equal(new[] { "folders.library", "analysis.probeset_genotyping.expanded" }, config.GetConfiguration().Select(s => s.Key));
            }
        }

        [Fact]
        public void Library_ListsExamplePackage_AndFindsItByArrayNameAndPackage()
        {
            var changes = 0;
            // Counts LibraryPathChanged events to show that only a real change of folder raises
            // it.
            _config.LibraryPathChanged += () => changes++;
            var libraryFolder = _config.GetCurrentProfileSetting("folders.library");

            var arrayType = _library.GetArrayTypes().Single();

            Assert.Equal((Package, "ExampleArray", "Example Array", "ExampleCN"),
                (arrayType.PackageName, arrayType.ArrayTypeName, arrayType.DisplayName, arrayType.ArrayCategory));
            // Array-name and package lookups ignore case, and unknown names give null rather than
            // throwing.
            Assert.Equal(arrayType, _library.GetArrayByArrayName("examplearray"));
            Assert.Equal(arrayType, _library.GetArrayByPackage("exampleARRAY_r1"));
            Assert.Equal(Path.Combine(libraryFolder, Package), _library.GetPathByName("ExampleArray"));
            Assert.Null(_library.GetArrayByArrayName("Other"));
            Assert.Null(_library.GetPathByPackage("Other"));
            Assert.True(_library.GetDefaultAnalysisConfigs(arrayType).Single().IsDefault);
            Assert.Equal("ExampleArray_cn.xml", Path.GetFileName(_library.GetCnAnalysisXMLs(arrayType).Single().FilePath));

            // Setting the library folder raises LibraryPathChanged when the value changes; an
            // empty folder lists no package.
            _config.SetCurrentProfileSetting("folders.library", libraryFolder);
            _config.SetCurrentProfileSetting("folders.library", _profile);
            Assert.Equal(1, changes);
            // The library service sees the new folder without being recreated.
            Assert.Empty(_library.GetArrayTypes());
        }

        [Fact]
        public void SavedConfigurations_ListedBesideThePackageDefaults()
        {
            var arrayType = _library.GetArrayByPackage(Package);
            var threshold = _config.GetAllThresholdConfigs(Package).Single();
            // Saved into the profile's threshold folder, the copy is listed after the package
            // default under its file name without extension.
            ThresholdConfiguration.Save(threshold, Path.Combine(_config.GetProfileThresholdConfigsDir(), "mine.ax_thresholds"));
            var analysis = (AnalysisConfiguration)_library.GetDefaultAnalysisConfigs(arrayType).Single();
            AnalysisConfiguration.SaveConfiguration(analysis, Path.Combine(_config.GetProfileAnalysisConfigsDir(), "same steps.analysis_settings"), arrayType.Path);
            // Removing one step makes "other steps" differ from the package's own configuration,
            // so it is left out of the listing below.
            analysis.Steps.RemoveAt(3);
            AnalysisConfiguration.SaveConfiguration(analysis, Path.Combine(_config.GetProfileAnalysisConfigsDir(), "other steps.analysis_settings"), arrayType.Path);

            Assert.Equal(new[] { ("ExampleArray_Default", true), ("mine", false) },
                _config.GetAllThresholdConfigs(Package).Select(c => (c.Name, c.IsDefault)));
            // A saved analysis configuration belongs to the package whose own one has its steps.
            Assert.Equal(new[] { ("same steps", false) }, _config.GetProfileAnalysisConfigs(arrayType).Select(c => (c.Name, c.IsDefault)));
        }

        /// <summary>
        /// The extensions argument accepts a file-dialog filter ("label|patterns") or a comma list;
        /// a step type narrows the result to that step's XML, and an extension with no match gives
        /// an empty list.
        /// </summary>
        [Theory]
        [InlineData("Analysis XML (*.xml)|*.xml;*.XML", null, "ExampleArray_cn.xml,ExampleArray_genotyping.xml")]
        [InlineData("*.xml,*.XML", "probeset_genotyping", "ExampleArray_genotyping.xml")]
        [InlineData("*.txt", null, "")]
        public void AnalysisXMLs_FilteredByExtensionsAndStep(string extensions, string stepType, string expected)
        {
            var arrayType = _library.GetArrayByPackage(Package);

            var xmls = _library.GetAnalysisXMLs(arrayType, extensions, stepType);

            Assert.Equal(expected, string.Join(",", xmls.Select(x => Path.GetFileName(x.FilePath))));
        }
    }
}
