/*
 * Tests that an Advanced Installer project file node reads the designer's data from an aip on disk
 * and writes edits back into it. Each test writes a small aip through OpenAip, opens it in an
 * IntegrationHost project and works on the node that follows the project's first child. The
 * assertions either read the saved XML straight back or reload the node's Data, so both the saving
 * side (UpdateAipFile, EditInAI) and the loading side (LoadData) are checked. The tool fixture is
 * shared through the "AdvinstTool" collection, so xUnit does not run these tests in parallel with
 * others in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstProjectEditor.Model;
using Selbedex.AdvInstVSIntegration;
using VsServices;
using Xunit;
using FileInfo = Selbedex.AdvInstProjectEditor.Model.FileInfo;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// What the designer shows and saves, through the aip's file node and the tool stand-in (the
    /// designer's views and view models need WPF and do not run here).
    /// </summary>
    [Collection("AdvinstTool")]
    public class EditorDataTests
    {
        private readonly ExtUtilsToolFixture mTool;

        public EditorDataTests(ExtUtilsToolFixture aTool)
        {
            mTool = aTool;
        }

        /// <summary>
        /// Writes an aip with the product name, build, file and dialog components, then opens it.
        /// aMoreAip is inserted ahead of those components inside the DOCUMENT root, and aMoreItems
        /// goes to the project file. When a site is given, the aip is placed beside its solution so
        /// that the same site hosts the project; otherwise a fresh folder gets a new site with
        /// S.sln.
        /// </summary>
        private AdvInstProjectFileNode OpenAip(out string aAip, VsSite aSite = null, string aMoreAip = "", string aMoreItems = "")
        {
            string lFolder = aSite == null ? IntegrationHost.NewFolder(mTool) : Path.GetDirectoryName(aSite.Solution.FileName);
            aAip = Path.Combine(lFolder, "a.aip");
            File.WriteAllText(aAip, "<DOCUMENT Type=\"Advanced Installer\" CreateVersion=\"11.2\" version=\"11.2\" Modules=\"simple\" RootPath=\".\" Language=\"en\">" + aMoreAip +
                "<COMPONENT cid=\"selbedex.advinst.msicomp.MsiPropsComponent\"><ROW Property=\"ProductName\" Value=\"Setup1\"/></COMPONENT>" +
                "<COMPONENT cid=\"selbedex.advinst.msicomp.BuildComponent\"><ROW BuildName=\"DefaultBuild\" AppDir=\"[ProgramFilesFolder]\" ShortcutDir=\"\"/></COMPONENT>" +
                "<COMPONENT cid=\"selbedex.advinst.msicomp.MsiFilesComponent\"><ROW Folder=\"APPDIR\\bin\" Name=\"app.exe\" SourcePath=\"app.exe\"/></COMPONENT>" +
                "<COMPONENT cid=\"selbedex.advinst.msicomp.DialogsComponent\"><ROW Sequence=\"FirstInstall\" Dialogs=\"WelcomeDlg;ExitDialog\"/></COMPONENT>" +
                "</DOCUMENT>");
            AdvInstProjectNode lProject = IntegrationHost.Open(aSite ?? new VsSite(Path.Combine(lFolder, "S.sln")), lFolder, new[] { "a.aip" }, aMoreItems);
            // The aip's node is expected to be the second child; the cast throws if another node
            // type sits there.
            return (AdvInstProjectFileNode)lProject.FirstChild.NextSibling;
        }

        /// <summary>
        /// Single fails the test both when no ROW carries the property and when a save has written
        /// it twice.
        /// </summary>
        private static string Property(string aAip, string aName)
        {
            return XDocument.Load(aAip).Descendants("ROW").Where(r => (string)r.Attribute("Property") == aName)
                .Select(r => (string)r.Attribute("Value")).Single();
        }

        [Fact]
        public void TheDesignerDataIsReadFromTheAipAndItsEditsAreSavedIntoIt()
        {
            string lAip;
            AdvInstProjectFileNode lNode = OpenAip(out lAip);

            Assert.Equal("Setup1", lNode.Data.ProductName);
            FileInfo lFile = lNode.Data.Files.Single();
            Assert.Equal("app.exe", lFile.Name);
            // The aip stores the folder as APPDIR\bin, and the row reports it with the platform
            // separator.
            Assert.Equal("APPDIR" + Path.DirectorySeparatorChar + "bin", lFile.Path);
            // The Dialogs attribute "WelcomeDlg;ExitDialog" comes back split at the semicolon.
            Assert.Equal(new[] { "WelcomeDlg", "ExitDialog" }, lNode.Data.InstallDialogs.Single().DialogsList);

            // the product details grid writes into Data; saving writes Data into the aip
            lNode.Data.ProductName = "My \"Product\"";
            lNode.Data.CompanyName = "Acme";
            lNode.UpdateAipFile();
            Assert.Equal("My \"Product\"", Property(lAip, "ProductName"));
            // CompanyName is saved under the Manufacturer property.
            Assert.Equal("Acme", Property(lAip, "Manufacturer"));

            // LoadData re-reads the aip into Data, so these asserts show that the saved values
            // load back.
            lNode.LoadData();
            Assert.Equal("My \"Product\"", lNode.Data.ProductName);
            Assert.Equal("Acme", lNode.Data.CompanyName);
        }

        [Fact]
        public void FullEditSavesTheEditsThenOpensTheAipInTheToolAtTheView()
        {
            string lAip;
            AdvInstProjectFileNode lNode = OpenAip(out lAip);
            string lLog = Path.Combine(mTool.Root, "bin", "x86", "gui-opened.log");

            lNode.Data.ProductVersion = "2.0.0";
            // Only the saving of the edit is checked right away; the GUI launch is checked by
            // polling below.
            lNode.EditInAI("files", true);
            Assert.Equal("2.0.0", Property(lAip, "ProductVersion"));

            // the tool's GUI is started without waiting for it
            string lExpected = Path.GetFullPath(lAip) + "|files";
            // Polls at most 100 times, 100 ms apart (about 10 s), and stops as soon as the line
            // appears; the assert after the loop reports a timeout.
            for (int i = 0; i < 100 && !(File.Exists(lLog) && File.ReadAllLines(lLog).Contains(lExpected)); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(lExpected, File.ReadAllLines(lLog));
        }
    
        [Fact]
        public void AnOutputClearedInTheOutputsWindowLeavesTheAipOnTheNextUpdate()
        {
            // The site is built first so that the App project can be added to its solution before
            // the aip project opens.
            VsSite lSite = new VsSite(Path.Combine(IntegrationHost.NewFolder(mTool), "S.sln"));
            VsProject lApp = new VsProject(lSite.Solution, Path.Combine(Path.GetDirectoryName(lSite.Solution.FileName), "App", "App.csproj"),
                new Guid("FAE04EC0-301F-11D3-BF4B-00C04F79EFBC"));
            lSite.Solution.AddProject(lApp.Hierarchy);
            string lAip;
            // The aip row and the ProjectReference carry the same id in "B" (braced) format and
            // both name PrimaryOutput, which is what ties the output to lApp.
            AdvInstProjectFileNode lNode = OpenAip(out lAip, lSite,
                "<COMPONENT cid=\"selbedex.advinst.msicomp.VsProjectComponent\"><ROW ProjectId=\"" + lApp.Id.ToString("B") +
                "\" ProjectName=\"App\" OutputGroup=\"PrimaryOutput\" Outputs=\"app.dll\"/></COMPONENT>",
                "<ProjectReference Include=\"App\\App.csproj\"><Project>" + lApp.Id.ToString("B") +
                "</Project><Name>App</Name><OutputsToImport>PrimaryOutput</OutputsToImport></ProjectReference>");
            // A project output is listed among the files with its project name and the "Projects
            // Outputs" category.
            Assert.Contains(lNode.Data.Files, f => f.ProjectName == "App" && f.Cathegory == "Projects Outputs");

            // what OK in the outputs window reports for an output left unchecked
            lNode.OutputsManager.NotifyProjectChanged(this, new AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs
            {
                Project = lApp.Project,
                Reason = AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputRemoved,
                OutputName = AdvInstProjectOutputsManager.kOutputGrpPrimary
            });
            // The removal takes effect on the node at once, while the aip keeps the row until the
            // next update.
            Assert.Empty(lNode.GetReferencedOutputs());

            lNode.UpdateAipFile();
            lNode.LoadData();
            Assert.Equal("app.exe", lNode.Data.Files.Single().Name);
            // After the update and the reload, only the plain file remains, and no ROW references
            // a project any longer.
            Assert.DoesNotContain(XDocument.Load(lAip).Descendants("ROW"), r => r.Attribute("ProjectId") != null);
        }
    }
}
