/*
 * Opens project files through the open dialog, the command line and the recent documents list. The
 * tests check the loaded objects, layers and calculation results. They also cover refusing files
 * of another type or a newer version, updating older files, tracking changes and undo, and
 * refusing every save under the evaluation licence. Each test starts with no project open and
 * types its dialog answers ahead through Answer.
 */
using System.IO;
using System.Linq;
using AlveFen.Common.App;
using AlveFen.Product.Zonemeter.Controller;
using AlveFen.Product.Zonemeter.Model;
using Xunit;

namespace AlveFen.Product.Zonemeter.Tests
{
    /// <summary>Opening files, the command line, recent documents, file updates and saving under the licence.</summary>
    public class FileTests : ZmtTestBase
    {
        /// <summary>
        /// The paths are made absolute from the working directory so they match the entries in
        /// recent documents.
        /// </summary>
        static readonly string Sample = Path.GetFullPath("Data/sample.zmp");
        static readonly string Old = Path.GetFullPath("Data/sample-1.1.zmp");

        /// <summary>
        /// The path is queued as the answer to the open dialog before the command runs, and the
        /// window output is returned.
        /// </summary>
        string Open(string path)
        {
            Answer(path + "\n");
            return Do("CmdDocumentOpen");
        }

        [Fact]
        public void OpenShowsTheProjectAsInTheFileWithComputedValues()
        {
            string window = Open(Sample);
            Assert.Contains("(current): sample.zmp", window);
            var objects = Plot.Objects.ToList();
            Assert.Equal(new[] { "Room", "Column" }, objects.Select(o => o.Name));
            Assert.Equal("0;0 40;0 40;30 0;30", string.Join(" ", objects[0].Points));
            Assert.Equal(3, objects[0].Depth);
            var layers = Plot.Layers.ToList();
            Assert.Equal(2, layers.Count);
            var room = layers[0].Calculations.First();
            Assert.Same(objects[1], room.Steps.Single().Object);
            Assert.Equal(ZmtCalculationOperator.Minus, room.Steps.Single().Operator);
            // The 40×30 room is 1200, and subtracting the column gives 1100.
            Assert.Equal(1100, room.Result);
            var perimeter = layers[1].Calculations.Last();
            Assert.Equal((ZmtCalculationType.Perimeter, AlveFen.Common.Geometry.SizeUnitId.Centimeter, 0), (perimeter.CalculationType, perimeter.SizeUnitId, perimeter.Decimals));
            Assert.Contains("Value=1200.00, Result=1100.00", window);
            Assert.Equal(Sample, RecentDocuments.GetInstance().Items.First());
        }

        [Fact]
        public void AnEmptyPathCancelsOpening()
        {
            // An empty answer to the dialog opens nothing.
            Open("");
            Assert.Empty(ZmtProjectContext.ProjectContexts);
        }

        [Fact]
        public void TheCommandLineOpensEachFile()
        {
            Answer("");
            // Only the two .zmp files become projects; the text file is skipped.
            App.ExecuteCommandLineArgs(new[] { Sample, Old, "notes.txt" });
            Assert.Equal(new[] { "sample.zmp", "sample-1.1.zmp" }, ZmtProjectContext.ProjectContexts.Select(c => c.FileName));
        }

        [Fact]
        public void RecentDocumentsKeepTenNewestFirstBetweenRunsAndOpenThroughTheProduct()
        {
            var recent = RecentDocuments.GetInstance();
            // Thirteen entries are added; Finish stores them and Startup loads them again, capped
            // at the ten newest.
            for (int i = 0; i < 12; i++) recent.Add("file" + i + ".zmp");
            recent.Add(Sample);
            recent.Finish();
            App.Startup();
            Assert.Equal(10, recent.Items.Count);
            Assert.Equal(new[] { Sample, "file11.zmp" }, recent.Items.Take(2));
            Assert.Contains("recent 1: " + Sample, Do("recent"));
            // Choosing recent entry 1 opens that file.
            Assert.Contains("(current): sample.zmp", Do("recent 1"));
        }

        [Fact]
        public void OpeningAnOpenFileBringsItsPageToTheFront()
        {
            Open(Sample);
            Open(Old);
            string window = Open(Sample);
            // Opening an already open file adds no second project and moves its page to the front
            // instead.
            Assert.Equal(2, ZmtProjectContext.ProjectContexts.Count());
            Assert.Contains("page 1 (current): sample.zmp", window);
        }

        [Fact]
        public void AnOlderFileIsUpdatedAndCountsAsChanged()
        {
            // An older file is updated as it opens and is marked as changed, yet the licence
            // notice is printed and its results are still computed.
            Assert.Contains("! This feature is not available in the evaluation version.", Open(Old));
            Assert.True(Current.HaveChanges);
            Assert.Equal(1100, Plot.Layers.First().Calculations.First().Result);
            Assert.True(Main.Commands["Project"]["CmdDocumentSave"].CanExecute());
        }

        [Fact]
        public void AForeignOrNewerFileIsRefused()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string newer = Path.Combine(dir, "newer.zmp"), foreign = Path.Combine(dir, "foreign.zmp");
            // Raising the file's version above 1.5 and changing its extension attribute each make
            // the file unreadable, so neither opens.
            File.WriteAllText(newer, File.ReadAllText(Sample).Replace("version=\"1.5\"", "version=\"2.0\""));
            File.WriteAllText(foreign, File.ReadAllText(Sample).Replace("extension=\"zmp\"", "extension=\"zfp\""));
            Assert.Contains("cannot be opened: its version 2.0 is newer than 1.5.", Open(newer));
            Assert.Contains("cannot be opened: it is a .zfp file, not .zmp.", Open(foreign));
            Assert.Empty(ZmtProjectContext.ProjectContexts);
        }

        [Fact]
        public void AFreshFileHasNoChangesUntilAnEdit()
        {
            Open(Sample);
            Assert.False(Current.HaveChanges);
            // Save is only offered after an edit, and undoing that edit clears the changed state
            // again.
            Assert.Contains("CmdDocumentSave is not available now.", Do("CmdDocumentSave"));
            Do("set Objects/1 Depth 4");
            Assert.True(Current.HaveChanges);
            Do("CmdUndo");
            Assert.False(Current.HaveChanges);
        }

        [Fact]
        public void SavingIsRefusedByTheEvaluationLicence()
        {
            Open(Sample);
            Do("set Objects/1 Depth 4");
            foreach (var command in new[] { "CmdDocumentSave", "CmdDocumentSaveAs", "CmdDocumentSaveAll" })
                Assert.Contains("! This feature is not available in the evaluation version.", Do(command));
            // Answering yes when closing leads to a save that the licence refuses, so the project
            // stays open and the file on disk keeps Depth 3.
            Answer("yes\n");
            Assert.Contains("! This feature is not available in the evaluation version.", Do("CmdDocumentClose"));
            Assert.Single(ZmtProjectContext.ProjectContexts);
            Assert.Equal(1100, Plot.Layers.First().Calculations.First().Result);
            Assert.Contains("Depth=\"3\"", File.ReadAllText(Sample));
        }
    }
}
