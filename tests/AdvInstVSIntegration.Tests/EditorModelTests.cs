/*
 * Tests model rules that run without WPF: the size text and category of FileInfo rows, the names
 * and parent links of FolderViewModel, and the change notifications of AIPData. A second class
 * checks which requests EditorFactory refuses and which logical views it maps. Each test builds
 * the objects directly and needs neither the tool fixture nor a host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio;
using Selbedex.AdvInstProjectEditor;
using Selbedex.AdvInstProjectEditor.Model;
using Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders;
using Xunit;
using FileInfo = Selbedex.AdvInstProjectEditor.Model.FileInfo;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// The editor's model rules that run without WPF: the file rows of the Files and Folders view,
    /// the folder names of its tree, and the change events that mark the designer modified.
    /// </summary>
    public class EditorModelTests
    {
        [Fact]
        public void FileRowsShowTheSizeRoundedUpInKilobytesAndTheirCategory()
        {
            // The finally block deletes the temporary file even when an assertion fails.
            string lFile = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(lFile, new byte[1500]);
                FileInfo lRow = new FileInfo(false) { SourcePath = lFile };
                // 1500 bytes is about 1.46 KB, rounded up to 2.
                Assert.Equal("2 KB", lRow.FileSizeFormatKb);
                // A row with no ProjectName falls in the "Files" category.
                Assert.Equal("Files", lRow.Cathegory);

                File.WriteAllBytes(lFile, new byte[0]);
                // The row's SourcePath stays the same, yet the size follows the rewritten file, so
                // the size is read again and not kept from the first read.
                Assert.Equal("0 KB", lRow.FileSizeFormatKb);

                // a missing source shows "???", unless the file is virtual (counted as one byte)
                string lMissing = lFile + ".missing";
                Assert.Equal("???", new FileInfo(false) { SourcePath = lMissing }.FileSizeFormatKb);
                Assert.Equal("1 KB", new FileInfo(true) { SourcePath = lMissing }.FileSizeFormatKb);

                // Setting a ProjectName moves the row into the "Projects Outputs" category.
                Assert.Equal("Projects Outputs", new FileInfo(false) { ProjectName = "App" }.Cathegory);
            }
            finally
            {
                File.Delete(lFile);
            }
        }

        [Fact]
        public void KnownFoldersShowTheirFriendlyNameButKeepTheirKey()
        {
            // The root is built with the parameterless constructor and named directly, so it is
            // given no key.
            FolderViewModel lRoot = new FolderViewModel() { Name = "Target Computer" };
            FolderViewModel lAppDir = new FolderViewModel("APPDIR");
            FolderViewModel lBin = new FolderViewModel("bin");
            // Adding a folder to Folders sets its Parent, as the asserts below show.
            lRoot.Folders.Add(lAppDir);
            lAppDir.Folders.Add(lBin);

            // Name shows the friendly text, while ActualName and ToString keep the key "APPDIR".
            Assert.Equal("Application Folder", lAppDir.Name);
            Assert.Equal("APPDIR", lAppDir.ActualName);
            Assert.Equal("APPDIR", lAppDir.ToString());
            Assert.Equal("bin", lBin.Name);
            Assert.Same(lAppDir, lBin.Parent);
            Assert.Same(lRoot, lAppDir.Parent);

            // keys are case-sensitive
            Assert.Equal("appdir", new FolderViewModel("appdir").Name);
        }

        [Fact]
        public void DataChangesRaiseContentChangedOnlyForRealEdits()
        {
            AIPData lData = new AIPData("a.aip");
            List<string> lChanged = new List<string>();
            int lContentChanges = 0;
            // PropertyChanged records which property changed; ContentChanged only counts edits.
            lData.PropertyChanged += (s, e) => lChanged.Add(e.PropertyName);
            lData.ContentChanged += (s, e) => lContentChanges++;

            lData.ProductName = "Product";
            Assert.Equal(1, lContentChanges);
            Assert.Equal(new[] { "ProductName" }, lChanged);

            // the codes report only a different value
            lData.ProductCode = "{1}";
            // Assigning the same value a second time raises nothing, so the count stays at 2.
            lData.ProductCode = "{1}";
            Assert.Equal(2, lContentChanges);

            // Adding a build counts as an edit, so items added to collections are watched too, not
            // only property setters.
            lData.Builds.Add(new AIPBuildData("a.aip", "DefaultBuild"));
            Assert.Equal(3, lContentChanges);

            // a replaced collection no longer reports its changes
            var lOldFiles = lData.Files;
            lData.Files = new System.Collections.ObjectModel.ObservableCollection<FileInfo>();
            // The count is taken after the replacement, so any event raised by the setter itself
            // does not matter here.
            int lAfterReplace = lContentChanges;
            lOldFiles.Add(new FileInfo(false));
            Assert.Equal(lAfterReplace, lContentChanges);

            // a renamed aip renames it in every build
            lData.FileName = "b.aip";
            // The build was created for "a.aip" and now follows the new name.
            Assert.Equal("b.aip", lData.Builds[0].FileName);
        }
    }

    /// <summary>
    /// The editor factory's refusals; opening a designer itself needs WPF.
    /// </summary>
    public class EditorFactoryTests
    {
        [Fact]
        public void OnlyAnAipOfAnInstallerProjectOpensAndOnlyTheRegisteredViewsMap()
        {
            // The factory is built with a null argument; none of the calls below go on to open a
            // designer.
            EditorFactory lFactory = new EditorFactory(null);
            IntPtr lView, lData;
            string lCaption;
            Guid lCmdUI;
            int lFlags;

            // Flags without CEF_OPENFILE give E_INVALIDARG.
            Assert.Equal(VSConstants.E_INVALIDARG, lFactory.CreateEditorInstance(0, "a.aip", null, null, 1, IntPtr.Zero,
                out lView, out lData, out lCaption, out lCmdUI, out lFlags));
            // A non-zero existing doc data pointer is refused as incompatible, so the factory does
            // not take over data that another editor has already loaded.
            Assert.Equal(VSConstants.VS_E_INCOMPATIBLEDOCDATA, lFactory.CreateEditorInstance(VSConstants.CEF_OPENFILE, "a.aip", null, null, 1,
                new IntPtr(1), out lView, out lData, out lCaption, out lCmdUI, out lFlags));
            // an aip outside an Advanced Installer project is left to the other editors
            Assert.Equal(VSConstants.VS_E_UNSUPPORTEDFORMAT, lFactory.CreateEditorInstance(VSConstants.CEF_OPENFILE, "a.aip", null, null, 1,
                IntPtr.Zero, out lView, out lData, out lCaption, out lCmdUI, out lFlags));
            // On a refusal the out view pointer stays zero.
            Assert.Equal(IntPtr.Zero, lView);

            string lPhysical;
            Guid lDesigner = VSConstants.LOGVIEWID_Designer;
            Guid lDebugging = VSConstants.LOGVIEWID_Debugging;
            // The Designer view maps with a null physical view name, while Debugging returns
            // E_NOTIMPL.
            Assert.Equal(VSConstants.S_OK, lFactory.MapLogicalView(ref lDesigner, out lPhysical));
            Assert.Null(lPhysical);
            Assert.Equal(VSConstants.E_NOTIMPL, lFactory.MapLogicalView(ref lDebugging, out lPhysical));
        }
    }
}
