/*
 * Drives the installer project system through a VS site: IntegrationHost writes aip files and an
 * .aiproj and loads the project node from them, while DropFiles supplies file lists to drop, paste
 * and clipboard calls. The tests check package registration, build names gathered from aips,
 * refused drops and pastes, output groups recorded on project references, the skipped vdproj
 * import and hidden commands. The test class joins the "AdvinstTool" collection, so it shares one
 * ExtUtilsToolFixture, and each test works in its own folder under the fixture's WorkDir, so aip
 * counts and project files never mix.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstVSIntegration;
using VsServices;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// Opens installer projects with their aips for the project-system tests: a VS site stand-in,
    /// the product's project node loaded from an .aiproj, the aips written as the tool keeps them.
    /// </summary>
    internal static class IntegrationHost
    {
        /// <summary>
        /// Writes a minimal aip: a DOCUMENT whose Type is "Advanced Installer", with one
        /// BuildComponent ROW per build name. The names go into the attribute as given, so they
        /// must be plain XML text.
        /// </summary>
        public static string WriteAip(string aPath, params string[] aBuilds)
        {
            File.WriteAllText(aPath, "<DOCUMENT Type=\"Advanced Installer\" CreateVersion=\"11.2\" version=\"11.2\" Modules=\"simple\" RootPath=\".\" Language=\"en\">" +
                "<COMPONENT cid=\"selbedex.advinst.msicomp.BuildComponent\">" +
                string.Concat(aBuilds.Select(b => "<ROW BuildName=\"" + b + "\" AppDir=\"[ProgramFilesFolder]\" ShortcutDir=\"\"/>")) +
                "</COMPONENT></DOCUMENT>");
            // Returning the path lets a caller write the aip and keep its path in one expression,
            // as the drop test does.
            return aPath;
        }

        /// <summary>
        /// Loads aFolder/Setup.aiproj holding aItems (Content items, aips among them) and aMore (raw item XML).
        /// </summary>
        public static AdvInstProjectNode Open(VsSite aSite, string aFolder, string[] aItems, string aMore = "")
        {
            string lFile = Path.Combine(aFolder, "Setup.aiproj");
            // The Configuration defaults to "All" when none is set, each aItems entry becomes a
            // Content include, and aMore lands in the same ItemGroup.
            File.WriteAllText(lFile, "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">" +
                "<PropertyGroup><Configuration Condition=\" '$(Configuration)' == '' \">All</Configuration></PropertyGroup><ItemGroup>" +
                string.Concat(aItems.Select(i => "<Content Include=\"" + i + "\" />")) + aMore + "</ItemGroup></Project>");
            return Load(aSite, lFile);
        }

        public static AdvInstProjectNode Load(VsSite aSite, string aFile)
        {
            // The node is sited before Load, so whatever Load asks of the site is answered by
            // aSite.
            AdvInstProjectNode lProject = new AdvInstProjectNode(null);
            lProject.SetSite(aSite);
            Guid lIid = Guid.Empty;
            int lCanceled;
            // CPF_OPENFILE opens the existing file; the location is its folder and the name is the
            // file name without ".aiproj". The interface id and the cancel flag are not checked.
            lProject.Load(aFile, Path.GetDirectoryName(aFile), Path.GetFileNameWithoutExtension(aFile), (uint)__VSCREATEPROJFLAGS.CPF_OPENFILE, ref lIid, out lCanceled);
            return lProject;
        }

        public static string NewFolder(ExtUtilsToolFixture aTool)
        {
            // A GUID-named folder under WorkDir, returned as a full path.
            return Directory.CreateDirectory(aTool.PathOf(Guid.NewGuid().ToString("N"))).FullName;
        }
    }

    /// <summary>
    /// Shell files on the clipboard or in a drag: an OLE data object with a DROPFILES block.
    /// </summary>
    public class DropFiles
    {
        /// <summary>
        /// The paths served as one file list; an empty list is used where only Paste or
        /// IsInAutomationFunction matter, since the same class is handed to StandIn.Of for the
        /// clipboard helper and extensibility interfaces too.
        /// </summary>
        private readonly string[] mFiles;

        public DropFiles(params string[] aFiles)
        {
            mFiles = aFiles;
        }

        public IDataObject AsDataObject()
        {
            return StandIn.Of<IDataObject>(this);
        }

        public int QueryGetData(FORMATETC[] aFormat)
        {
            // Only format 15 is reported as available; any other format gets S_FALSE.
            return aFormat[0].cfFormat == 15 ? VSConstants.S_OK : VSConstants.S_FALSE;
        }

        public void GetData(FORMATETC[] aFormat, STGMEDIUM[] aMedium)
        {
            // Each path ends with a NUL and one more NUL closes the list, in UTF-16 because fWide
            // is 1: for "a" and "b" this is "a\0b\0\0", 12 bytes.
            byte[] lNames = System.Text.Encoding.Unicode.GetBytes(string.Concat(mFiles.Select(f => f + "\0")) + "\0");
            // The 20 bytes are the five 4-byte header ints; the names start right after them,
            // which is why pFiles is 20.
            IntPtr lBlock = Marshal.AllocHGlobal(20 + lNames.Length);
            int[] lHeader = { 20, 0, 0, 0, 1 };   // pFiles, pt, fNC, fWide
            Marshal.Copy(lHeader, 0, lBlock, lHeader.Length);
            Marshal.Copy(lNames, 0, new IntPtr(lBlock.ToInt64() + 20), lNames.Length);
            // The block is not freed here; it leaves with the medium as its HGLOBAL.
            aMedium[0].tymed = (uint)TYMED.TYMED_HGLOBAL;
            aMedium[0].unionmember = lBlock;
        }

        public int Paste(IDataObject aData, uint aEffects)
        {
            // Paste accepts any data, does nothing and reports success.
            return VSConstants.S_OK;
        }

        public int IsInAutomationFunction(out int aInAutomation)
        {
            // Reporting 1 makes every drop and paste in the test run as called from automation.
            aInAutomation = 1;
            return VSConstants.S_OK;
        }
    }

    [Collection("AdvinstTool")]
    public class IntegrationProjectTests
    {
        /// <summary>
        /// Shared by every class in the collection; its WorkDir holds the per-test folders.
        /// </summary>
        private readonly ExtUtilsToolFixture mTool;

        public IntegrationProjectTests(ExtUtilsToolFixture aTool)
        {
            mTool = aTool;
        }

        [Fact]
        public void PackageLoadRegistersFactoryConvertCommandAndImporter()
        {
            VsSite lSite = new VsSite(Path.Combine(IntegrationHost.NewFolder(mTool), "Sample.sln"));
            AdvInstVSIntegrationPackage lPackage = new AdvInstVSIntegrationPackage();
            ((IVsPackage)lPackage).SetSite(lSite);

            IVsProjectFactory lFactory;
            ((IVsSolution)lSite.GetService(typeof(SVsSolution))).GetProjectFactory(0, new Guid[] { GuidList.guidAdvInstProjectFactory }, "x.aiproj", out lFactory);
            Assert.IsType<AdvInstProjectFactory>(lFactory);

            IMenuCommandService lCommands = (IMenuCommandService)lPackage.GetService(typeof(IMenuCommandService));
            Assert.NotNull(lCommands.FindCommand(new CommandID(GuidList.guidAdvancedInstallerImportCmdSet, 515)));
            Assert.IsType<AdvInstImporter>(lPackage.GetService(typeof(SAdvInstImporter)));
        }

        [Fact]
        public void AipsRaiseTheirBuildsCountedPerAip()
        {
            string lFolder = IntegrationHost.NewFolder(mTool);
            // a.aip holds DefaultBuild and Release, while b.aip holds only DefaultBuild.
            IntegrationHost.WriteAip(Path.Combine(lFolder, "a.aip"), "DefaultBuild", "Release");
            IntegrationHost.WriteAip(Path.Combine(lFolder, "b.aip"), "DefaultBuild");
            AdvInstProjectNode lProject = IntegrationHost.Open(new VsSite(Path.Combine(lFolder, "S.sln")), lFolder, new[] { "a.aip", "b.aip" });

            // FirstChild is a node other than the aips (with one aip, FirstChild.NextSibling is
            // the aip), so two NextSibling steps reach b.aip.
            AdvInstProjectFileNode lSecond = (AdvInstProjectFileNode)lProject.FirstChild.NextSibling.NextSibling;
            // Each aip's Data carries only the builds written into that aip.
            Assert.Equal(new[] { "DefaultBuild" }, lSecond.Data.Builds.Select(b => b.BuildName));
            // A name is a build if any aip holds it, and "All" also counts through the
            // Configuration that Open writes.
            Assert.True(lProject.IsBuild("DefaultBuild") && lProject.IsBuild("Release") && lProject.IsBuild("All"));
            Assert.False(lProject.IsBuild("Debug"));

            // the build both aips hold stays while one of them does
            lSecond.Remove(false);
            // DefaultBuild goes from two holding aips to one, not to none.
            Assert.True(lProject.IsBuild("DefaultBuild"));
        }

        [Fact]
        public void DropAndPasteRefuseNonAipSeveralFilesAndASecondAip()
        {
            string lFolder = IntegrationHost.NewFolder(mTool);
            VsSite lSite = new VsSite(Path.Combine(lFolder, "S.sln"));
            lSite.Add(typeof(SVsUIHierWinClipboardHelper), StandIn.Of<IVsUIHierWinClipboardHelper>(new DropFiles()));
            // called from automation: the refusals are returned, not shown (a message box needs the Shell's UI thread)
            lSite.Add(typeof(EnvDTE.IVsExtensibility), StandIn.Of<IVsExtensibility3>(new DropFiles()));
            string lOther = Path.Combine(mTool.WorkDir, "notes.aip");
            // The file has the aip extension but not an aip document inside, so its drop is
            // refused.
            File.WriteAllText(lOther, "not an aip");
            // Both aips sit in WorkDir, outside the project folder; an accepted drop puts a copy
            // into lFolder, which is what lAips counts.
            string lFirst = IntegrationHost.WriteAip(Path.Combine(mTool.WorkDir, "first.aip"), "DefaultBuild");
            string lSecond = IntegrationHost.WriteAip(Path.Combine(mTool.WorkDir, "second.aip"), "DefaultBuild");
            AdvInstProjectNode lProject = IntegrationHost.Open(lSite, lFolder, new string[0]);
            Func<int> lAips = () => Directory.GetFiles(lFolder, "*.aip").Length;
            // Passed by reference on every drop; its value is never checked.
            uint lEffect = 0;

            Assert.Equal(VSConstants.E_FAIL, lProject.Drop(new DropFiles(lOther).AsDataObject(), 0, lProject.ID, ref lEffect));
            // Two files in one drop are refused even though both are valid aips.
            Assert.Equal(VSConstants.E_FAIL, lProject.Drop(new DropFiles(lFirst, lSecond).AsDataObject(), 0, lProject.ID, ref lEffect));
            // Neither refusal leaves a file behind.
            Assert.Equal(0, lAips());

            Assert.Equal(VSConstants.S_OK, lProject.Drop(new DropFiles(lFirst).AsDataObject(), 0, lProject.ID, ref lEffect));
            Assert.Equal(1, lAips());

            // A valid aip is refused once the project already holds one.
            Assert.Equal(VSConstants.E_FAIL, lProject.Drop(new DropFiles(lSecond).AsDataObject(), 0, lProject.ID, ref lEffect));
            UnsafeNativeMethods.OleSetClipboard(new DropFiles(lSecond).AsDataObject());
            // The clipboard gets the same refusal; the paste's result is not checked, only that
            // the folder still holds one aip.
            lProject.PasteFromClipboard(lProject);
            Assert.Equal(1, lAips());
        }

        [Fact]
        public void OutputGroupsChosenForAProjectBecomeItsReferencesOutputsToImport()
        {
            string lFolder = IntegrationHost.NewFolder(mTool);
            IntegrationHost.WriteAip(Path.Combine(lFolder, "a.aip"), "DefaultBuild");
            VsSite lSite = new VsSite(Path.Combine(lFolder, "S.sln"));
            // App.csproj is in the solution so that its output groups can be chosen for the aip.
            VsProject lApp = new VsProject(lSite.Solution, Path.Combine(lFolder, "App", "App.csproj"), new Guid("fae04ec0-301f-11d3-bf4b-00c04f79efbc"));
            lSite.Solution.AddProject(lApp.Hierarchy);
            AdvInstProjectNode lProject = IntegrationHost.Open(lSite, lFolder, new[] { "a.aip" });
            AdvInstProjectFileNode lAip = (AdvInstProjectFileNode)lProject.FirstChild.NextSibling;
            // Raises a change on the aip's outputs manager for App, naming the output group g and
            // the reason r.
            Action<string, AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs.ChangeReason> lChoose = (g, r) =>
                lAip.OutputsManager.NotifyProjectChanged(this, new AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs { Project = lApp.Project, Reason = r, OutputName = g });

            Assert.Empty(lAip.GetReferencedOutputs());
            lChoose("PrimaryOutput", AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputAdded);
            lChoose("References", AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputAdded);
            // Adding PrimaryOutput again does not record it a second time.
            lChoose("PrimaryOutput", AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputAdded);
            // All the choices for one project make a single reference node.
            AdvinstProjectReferenceNode lReference = (AdvinstProjectReferenceNode)lProject.GetReferenceContainer().EnumReferences().Single();
            // The groups are kept in the order they were added, separated by semicolons.
            Assert.Equal("PrimaryOutput;References", lReference.ItemNode.GetMetadata("OutputsToImport"));
            lChoose("PrimaryOutput", AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputRemoved);

            var lOutput = lAip.GetReferencedOutputs().Single();
            // After PrimaryOutput is removed, only References is left, together with App's GUID
            // and the name taken from its file.
            Assert.Equal(new object[] { lApp.Id, "App", "References" }, new object[] { lOutput.ProjectGuid, lOutput.ProjectName, lOutput.OutputGroupId });
            // a group whose name is part of one already chosen is recorded too
            lChoose("Reference", AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputAdded);
            // "Reference" is matched as a whole name, not as a part of "References", and is
            // appended after it.
            Assert.Equal("References;Reference", lReference.ItemNode.GetMetadata("OutputsToImport"));
            // The OutputsManager property returns the same instance that the node exposes.
            Assert.Same(lAip.OutputsManager, lAip.GetProperty((int)AdvInstVshPropsSet.OutputsManager));
        }

        [Fact]
        public void ImportOnSolutionOpenSkipsAVdprojImportedAndSaved()
        {
            string lFolder = IntegrationHost.NewFolder(mTool);
            VsSite lSite = new VsSite(Path.Combine(lFolder, "S.sln"));
            VsProject lVdproj = new VsProject(lSite.Solution, Path.Combine(lFolder, "Old.vdproj"), AdvInstProjectOutputsManager.kVdprojProjectType);
            // The vdproj stays unloaded, as a project waiting to be imported.
            lSite.Solution.Unloaded.Add(lVdproj.Hierarchy);
            AdvInstProjectNode lProject = IntegrationHost.Open(lSite, lFolder, new string[0]);
            // The vdproj's braced GUID is recorded with no configuration name and kept in the
            // project file.
            lProject.SetPropertyValue(AdvInstImporter.kImportedProjectPropertyName, null, (uint)_PersistStorageType.PST_PROJECT_FILE, lVdproj.Id.ToString("B"));
            int lCanceled;
            ((IVsPersistHierarchyItem)lProject).SaveItem(VSSAVEFLAGS.VSSAVE_Save, null, VSConstants.VSITEMID_ROOT, IntPtr.Zero, out lCanceled);
            // A fresh load of the saved file is what the solution lists, so only what SaveItem
            // wrote to disk reaches the importer.
            lSite.Solution.Loaded.Add(IntegrationHost.Load(lSite, lProject.FileName));

            // the solution opened again: nothing left to offer, no import dialog
            Assert.Equal(VSConstants.S_OK, new AdvInstVdprojImporter(lSite).Import());
        }

        [Fact]
        public void RunAndReferenceCommandsAreHidden()
        {
            string lFolder = IntegrationHost.NewFolder(mTool);
            IntegrationHost.WriteAip(Path.Combine(lFolder, "a.aip"), "DefaultBuild");
            AdvInstProjectNode lProject = IntegrationHost.Open(new VsSite(Path.Combine(lFolder, "S.sln")), lFolder, new[] { "a.aip" });

            Guid lStd97 = VSConstants.GUID_VSStandardCommandSet97;
            Guid lStd2K = VSConstants.VSStd2K;
            // NewFolder is queried with the two run commands.
            OLECMD[] lCommands = new[] { VSConstants.VSStd97CmdID.Start, VSConstants.VSStd97CmdID.StartNoDebug, VSConstants.VSStd97CmdID.NewFolder }
                .Select(c => new OLECMD { cmdID = (uint)c }).ToArray();
            lProject.QueryStatusCommand(lProject.ID, ref lStd97, (uint)lCommands.Length, lCommands, IntPtr.Zero);
            // The mask checks only the INVISIBLE bit, so other flags may be set too.
            Assert.All(lCommands, c => Assert.Equal((uint)QueryStatusResult.INVISIBLE, c.cmdf & (uint)QueryStatusResult.INVISIBLE));
            OLECMD[] lReference = { new OLECMD { cmdID = (uint)VSConstants.VSStd2KCmdID.ADDREFERENCE } };
            lProject.QueryStatus(ref lStd2K, 1, lReference, IntPtr.Zero);
            // ADDREFERENCE, asked through QueryStatus, must be exactly INVISIBLE, with no other
            // flag set.
            Assert.Equal((uint)QueryStatusResult.INVISIBLE, lReference[0].cmdf);
        }
    }
}
