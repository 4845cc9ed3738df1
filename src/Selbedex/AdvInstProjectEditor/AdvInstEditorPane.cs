using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstExtUtils.AICommands;
using Selbedex.AdvInstProjectEditor.View.ProjectDesigner;
using Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner;
using Selbedex.AdvInstVSIntegration;

namespace Selbedex.AdvInstProjectEditor
{
    /// <summary>
    /// Document window and document data of an open aip: shows its designer and saves the
    /// designer's edits into the aip through the file node.
    /// </summary>
    public sealed class AdvInstEditorPane : WindowPane, IVsPersistDocData, IContentModified
    {
        private AdvInstProjectFileNode mFileNode;

        /// <summary>
        /// An MSI aip gets the project designer bound to the node's data; any other aip the Msm
        /// designer.
        /// </summary>
        internal AdvInstEditorPane(AdvInstProjectFileNode aFileNode, bool aIsMsi)
        {
            mFileNode = aFileNode;

            if (aIsMsi)
            {
                AdvInstProjectDesigner lDesigner = new AdvInstProjectDesigner();
                lDesigner.DataContext = new ProjectDesignerViewModel(lDesigner, aFileNode);
                lDesigner.ContentChangeAnnounce = this;
                lDesigner.WatchContent(aFileNode.Data);
                // Edits and Full Edit go through the tool that matches the aip.
                lDesigner.IsEditEnabled = AIPathFromRegistry.GetExePathBasedOnAip(aFileNode.Url) != null;
                Content = lDesigner;

                // A reload replaces the node's data with the file's: watch the new data.
                mFileNode.RefreshUIRequest += (s, e) =>
                {
                    lDesigner.WatchContent(mFileNode.Data);
                    Modified = false;
                };
            }
            else
            {
                Content = new MsmDesigner(aFileNode);
            }
        }

        public bool Modified { get; set; }

        #region IVsPersistDocData

        int IVsPersistDocData.GetGuidEditorType(out Guid pClassID)
        {
            pClassID = GuidList.guidAdvInstProjectEditorEditorFactory;
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.IsDocDataDirty(out int pfDirty)
        {
            pfDirty = Modified ? 1 : 0;
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.SetUntitledDocPath(string pszDocDataPath)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The file node reads the aip; there is nothing to load here.
        /// </summary>
        int IVsPersistDocData.LoadDocData(string pszMkDocument)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Save writes the edits into the aip in place; Save As and Save Copy As are not offered.
        /// </summary>
        int IVsPersistDocData.SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
        {
            pbstrMkDocumentNew = mFileNode.Url;
            pfSaveCanceled = 0;

            if (dwSave == VSSAVEFLAGS.VSSAVE_SaveAs || dwSave == VSSAVEFLAGS.VSSAVE_SaveCopyAs)
            {
                return VSConstants.E_NOTIMPL;
            }

            mFileNode.UpdateAipFile();
            Modified = false;
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.Close()
        {
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew)
        {
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.RenameDocData(uint grfAttribs, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.IsDocDataReloadable(out int pfReloadable)
        {
            pfReloadable = 1;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The aip changed on disk: read it again and refresh the designer.
        /// </summary>
        int IVsPersistDocData.ReloadDocData(uint grfFlags)
        {
            mFileNode.LoadData();
            mFileNode.OnRefreshUIRequest();
            return VSConstants.S_OK;
        }

        #endregion
    }
}
