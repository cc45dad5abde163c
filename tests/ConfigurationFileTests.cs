/*
 * Round-trips analysis and threshold configurations through their files and checks what comes
 * back. It also builds a blank analysis configuration from a package's template, reads array
 * descriptors and analysis XMLs, and checks the equality, text form and clone rules of workflow
 * modes, thresholds and analysis configurations. Every test works in a fresh temporary folder made
 * by the field initializer and deleted with all its contents by Dispose. Because xUnit builds a
 * new instance for each test, no test sees another's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA_Library;
using Xunit;

namespace AGATHA_Tests
{
    /// <summary>
    /// Analysis and threshold configuration files, analysis XMLs, array descriptors and workflow modes.
    /// </summary>
    public class ConfigurationFileTests : IDisposable
    {
        /// <summary>
        /// Made in the field initializer so the folder exists before any test body runs; the GUID,
        /// formatted without hyphens, keeps separate runs and instances out of each other's
        /// folders.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "agatha_tests_" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Recursive delete, so nested package folders and every written file go with it.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void AnalysisConfiguration_SavedAndReadBack_KeepsStepsAndValues()
        {
            // This is the folder SaveConfiguration is told about, so files inside it can be stored
            // relative to it.
            var arrayFolder = Directory.CreateDirectory(Path.Combine(_folder, "pkg")).FullName;
            var config = new AnalysisConfiguration
            {
                Workflows = new List<WorkflowMode> { new WorkflowMode { WorkflowName = "probeset_genotyping", Visible = true, Algorithms = "a,b" } }
            };
            // Only this step gets workflow keys, so the read-back can show that a step saved
            // without keys comes back with null keys rather than an empty list.
            var step = new Step { Name = "probeset_genotyping", Visible = true, WorkflowKeys = new List<string> { "probeset_genotyping" } };
            // This file lies inside the array folder and the next one outside it, giving both
            // storage cases checked after reading.
            step.AnalysisFiles.Add(new AnalysisFile { Name = "arg-file", FileName = Path.Combine(arrayFolder, "a.xml"), Extensions = "*.xml,*.XML" });
            // IsHint and ParameterValue are set only here, to check that both survive the round
            // trip.
            step.AnalysisFiles.Add(new AnalysisFile { Name = "genotypes", FileName = Path.Combine(_folder, "hints.txt"), IsHint = true, ParameterValue = 0.5 });
            config.Steps.Add(step);
            config.Steps.Add(new Step { Name = "cn_processing" });
            // The file name without its extension becomes the Name of the configuration read back,
            // "mine" below.
            var path = Path.Combine(_folder, "mine.analysis_settings");

            // The array folder is passed with a trailing separator, and the expected stored name
            // "a.xml" shows that whole prefix is removed, separator included.
            AnalysisConfiguration.SaveConfiguration(config, path, arrayFolder + Path.DirectorySeparatorChar);

            // IsDefault is expected to be false for a file saved outside a package folder.
            Assert.True(AnalysisConfiguration.TryRead(path, out var read));
            Assert.Equal(("mine", path, false), (read.Name, read.ConfigPath, read.IsDefault));
            Assert.Equal(new[] { "probeset_genotyping", "cn_processing" }, read.Steps.Select(s => s.Name));
            Assert.Equal(new[] { "probeset_genotyping" }, read.Steps[0].WorkflowKeys);
            // Null keys here, rather than an empty list, are what mark a step as keyed by no
            // workflow.
            Assert.Null(read.Steps[1].WorkflowKeys);
            var files = read.Steps[0].AnalysisFiles;
            // A file in the array folder is stored as a bare name, any other keeps its path.
            Assert.Equal(("a.xml", "*.xml,*.XML"), (files[0].FileName, files[0].Extensions));
            // The hint file outside the array folder keeps its full path, together with its hint
            // flag and parameter value.
            Assert.Equal((Path.Combine(_folder, "hints.txt"), true, 0.5), (files[1].FileName, files[1].IsHint, files[1].ParameterValue));
            Assert.Equal("a,b", read.Workflows.Single().Algorithms);
            // Saving leaves the configuration in memory as it was.
            Assert.Equal(Path.Combine(arrayFolder, "a.xml"), config.Steps[0].AnalysisFiles[0].FileName);
        }

        [Fact]
        public void BlankConfiguration_HasTemplateStepsAndNoFileValues()
        {
            // The second package below is named "PKG_a", which differs from this folder name only
            // in case and lies at another path, yet the two ArrayType values are expected to be
            // equal.
            var package = Directory.CreateDirectory(Path.Combine(_folder, "Pkg_A")).FullName;
            // The same descriptor text is written to both package folders.
            const string descriptor = "<ArrayType ArrayTypeName=\"Chip_A\" DisplayName=\"Chip A\" ArrayCategory=\"cyto\" />";
            File.WriteAllText(Path.Combine(package, "array_type.descriptor"), descriptor);
            // "B" sorts before "a" in ordinal order but after it when case is ignored, so which
            // file becomes the template shows which comparison is used.
            File.WriteAllText(Path.Combine(package, "B.analysis_settings"), "<AnalysisConfiguration />");
            // The template's FileName values are there only so the blank copy can be shown to drop
            // them.
            File.WriteAllText(Path.Combine(package, "a.analysis_settings"), """
                <AnalysisConfiguration>
                  <Steps>
                    <Step Name="probeset_genotyping" Display="Genotyping" Visible="true">
                      <AnalysisFiles>
                        <File Name="arg-file" FileName="a.xml" />
                        <File Name="ps2snp-file" FileName="a.ps2snp_map.ps" />
                      </AnalysisFiles>
                    </Step>
                    <Step Name="copy_number_discovery" />
                  </Steps>
                  <Workflows />
                </AnalysisConfiguration>
                """);
            // PackageName is the folder's own name and Path the full folder, while ArrayTypeName
            // comes from the descriptor attribute.
            Assert.True(ArrayType.TryRead(package, out var arrayType));
            Assert.Equal(("Pkg_A", package, "Chip_A"), (arrayType.PackageName, arrayType.Path, arrayType.ArrayTypeName));
            var samePackage = Directory.CreateDirectory(Path.Combine(_folder, "other", "PKG_a")).FullName;
            File.WriteAllText(Path.Combine(samePackage, "array_type.descriptor"), descriptor);
            Assert.True(ArrayType.TryRead(samePackage, out var other));
            Assert.Equal(arrayType, other);

            // The first argument comes back as ConfigPath, while Name is taken from the template
            // file, as the next assertion expects.
            var blank = AnalysisConfiguration.CreateBlankAnalysisConfiguration("x", arrayType.ArrayTypeName, arrayType.Path);

            // The template is the first .analysis_settings by name, ignoring case.
            Assert.Equal(("a", "x"), (blank.Name, blank.ConfigPath));
            // A configuration read from a package folder is one of its defaults.
            Assert.True(AnalysisConfiguration.TryRead(Path.Combine(package, "B.analysis_settings"), out var packageConfig) && packageConfig.IsDefault);
            // Steps and file entries keep the template's order and names, but every FileName is
            // cleared.
            Assert.Equal(new[] { "probeset_genotyping", "copy_number_discovery" }, blank.Steps.Select(s => s.Name));
            Assert.Equal(new[] { "arg-file", "ps2snp-file" }, blank.Steps[0].AnalysisFiles.Select(f => f.Name));
            Assert.All(blank.Steps.SelectMany(s => s.AnalysisFiles), f => Assert.Null(f.FileName));
            // Workflows comes back null even though the template has an empty Workflows element.
            Assert.Null(blank.Workflows);
            // A folder holding no .analysis_settings file gives null rather than an empty
            // configuration.
            var empty = Directory.CreateDirectory(Path.Combine(_folder, "empty")).FullName;
            Assert.Null(AnalysisConfiguration.CreateBlankAnalysisConfiguration("x", "Chip_B", empty));
        }

        [Fact]
        public void ThresholdConfiguration_SavedAndReadBack_KeepsStepsAndValues()
        {
            // Name is "not stored" because the read-back name is taken from the file name,
            // "saved", instead.
            var config = new ThresholdConfiguration { Name = "not stored", Version = "1.0", AnalysisCategory = "cyto" };
            var step = new ThresholdStep { Name = "id_cn", WorkflowKeys = new List<string> { "copy_number_discovery" } };
            // Min is set to 0 and Max is left unset; after reading, Min is 0 and Max is NaN, so a
            // zero bound and an absent one stay distinct.
            var number = new Threshold { Name = "qc", DataType = "float", Value = "0.9", Min = 0, Operand = ">=", IsVisible = true };
            number.Operands.AddRange(new[] { ">=", "<" });
            // A list-all threshold holds its value as comma-joined text, alongside its separate
            // list of options.
            var list = new Threshold { Name = "order", DataType = "list-all", Value = "a,b" };
            list.ListOptions.AddRange(new[] { "a", "b" });
            step.Thresholds.AddRange(new[] { number, list });
            // The second category has no keys and reads back with null keys.
            config.Categories.AddRange(new[] { step, new ThresholdStep { Name = "id_pt" } });
            var path = Path.Combine(_folder, "saved.ax_thresholds");

            ThresholdConfiguration.Save(config, path);

            Assert.True(ThresholdConfiguration.TryRead(path, out var read));
            Assert.Equal(("saved", path, "1.0", "cyto"), (read.Name, read.ConfigPath, read.Version, read.AnalysisCategory));
            Assert.Equal(new[] { "copy_number_discovery" }, read.Categories[0].WorkflowKeys);
            Assert.Null(read.Categories[1].WorkflowKeys);
            var readNumber = read.Categories[0].Thresholds[0];
            Assert.Equal(("qc", "float", "0.9", ">=", 0f, true), (readNumber.Name, readNumber.DataType, readNumber.Value, readNumber.Operand, readNumber.Min, readNumber.IsVisible));
            Assert.True(float.IsNaN(readNumber.Max));
            Assert.Equal(new[] { ">=", "<" }, readNumber.Operands);
            Assert.Equal(new[] { "a", "b" }, read.Categories[0].Thresholds[1].ListOptions);
        }

        [Fact]
        public void AnalysisXml_GivesItsValues_AndTryReadRefusesOtherFiles()
        {
            var path = Path.Combine(_folder, "a.xml");
            // The root is AnalysisXML; its three attributes and the Parameter children, in
            // document order, are what TryRead returns.
            File.WriteAllText(path, "<AnalysisXML ChipType=\"ChipA\" ArrayType=\"Chip_A\" StepType=\"probeset_genotyping\">" +
                "<Parameter Name=\"snp-priors-input-file\" Value=\"p.txt\" /><Parameter Name=\"probeset-ids\" Value=\"ids.txt\" /></AnalysisXML>");
            var otherXml = Path.Combine(_folder, "b.xml");
            // Well-formed XML with another root element must be refused, leaving the out value
            // null.
            File.WriteAllText(otherXml, "<AnalysisConfiguration />");
            var notXml = Path.Combine(_folder, "c.xml");
            // Tab-separated text that is not XML must also be refused, with TryRead returning
            // false instead of throwing.
            File.WriteAllText(notXml, "chip\tChipA");

            Assert.True(APTAnalysisXML.TryRead(path, out var xml));
            Assert.Equal(("ChipA", "Chip_A", "probeset_genotyping"), (xml.ChipType, xml.ArrayType, xml.StepType));
            // Each parameter is a name and value tuple, kept in file order.
            Assert.Equal(new[] { Tuple.Create("snp-priors-input-file", "p.txt"), Tuple.Create("probeset-ids", "ids.txt") }, xml.Parameters);
            Assert.False(APTAnalysisXML.TryRead(otherXml, out var other));
            Assert.Null(other);
            Assert.False(APTAnalysisXML.TryRead(notXml, out _));
        }

        [Fact]
        public void WorkflowMode_SurvivesToStringAndDeserialize_AndMatchesIgnoringCase()
        {
            // The display name holds angle brackets, an ampersand and quotes, so ToString has to
            // encode them for Deserialize to give the same mode back.
            var mode = new WorkflowMode { WorkflowName = "probeset_genotyping", DisplayName = "Genotyping <1> & \"2\"", HasWorkflowKeys = true, Algorithms = "x" };

            var text = mode.ToString();
            var back = WorkflowMode.Deserialize(text);

            // The text form must stay on a single line.
            Assert.DoesNotContain('\n', text);
            Assert.Equal(mode, back);
            Assert.Equal(("x", true), (back.Algorithms, back.HasWorkflowKeys));
            // This copy is upper-cased and has no Algorithms or HasWorkflowKeys, yet it equals the
            // original with the same hash code, so equality compares only the two names and
            // ignores case.
            var upper = new WorkflowMode { WorkflowName = "PROBESET_genotyping", DisplayName = mode.DisplayName.ToUpperInvariant() };
            Assert.True(upper.Equals(mode));
            Assert.Equal(mode.GetHashCode(), upper.GetHashCode());
            // A different display name alone is enough to break equality.
            Assert.False(new WorkflowMode { WorkflowName = mode.WorkflowName, DisplayName = "Other" }.Equals(mode));
            // The lower-case name "snp_cn" matches the SNP_CN member of WorkflowType.
            Assert.True(new WorkflowMode { WorkflowName = "snp_cn" }.IsLegacyEqual(WorkflowType.SNP_CN));
        }

        /// <summary>
        /// A step name with no legacy counterpart gives StepEnum.None rather than failing.
        /// </summary>
        [Theory]
        [InlineData("SNP_Summarisation", StepEnum.SnpSummarisation)]
        [InlineData("probeset_genotyping", StepEnum.None)]
        public void GetLegacyName_FindsTheStepByItsName(string stepName, StepEnum expected)
        {
            Assert.Equal(expected, Step.GetLegacyName(stepName));
        }

        [Fact]
        public void ThresholdClone_EditsApartFromTheOriginal()
        {
            var original = new Threshold { Value = "1", Operand = ">" };
            original.ListOptions.Add("a");
            original.Operands.Add(">");

            // The clone's scalars and both lists are changed below, so the original can only keep
            // its values if Clone copies the ListOptions and Operands lists instead of sharing
            // them.
            var clone = original.Clone();
            clone.Value = "2";
            clone.Operand = "<";
            clone.ListOptions.Add("b");
            clone.Operands.Clear();

            Assert.Equal(("1", ">"), (original.Value, original.Operand));
            Assert.Equal(new[] { "a" }, original.ListOptions);
            Assert.Equal(new[] { ">" }, original.Operands);
        }

        [Fact]
        public void AnalysisClone_AfterSaveAs_TakesTheEditsAndIsNotADefault()
        {
            // IsDefault is set on the original so the clone can be shown to drop it.
            var original = new AnalysisConfiguration { IsDefault = true };
            original.Steps.Add(new Step { Name = "probeset_genotyping" });

            var clone = original.Clone();
            // The step view models go on editing the steps they were built from, which the copy shares.
            original.Steps[0].AnalysisFiles.Add(new AnalysisFile { Name = "probeset-ids", FileName = "ids2.txt" });

            Assert.False(clone.IsDefault);
            // The file added through the original after cloning shows up in the clone's step.
            Assert.Equal("ids2.txt", clone.Steps[0].AnalysisFiles.Single().FileName);
        }
    }
}
