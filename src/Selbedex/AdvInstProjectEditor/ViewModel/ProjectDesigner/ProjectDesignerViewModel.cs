/*
 * Outer view-model of the project designer. It exposes the file name and license info from the
 * project file node, and the current tab key from the nested MsiDesignerViewModel. Its command
 * saves the edits and opens the project externally at the tab the user is on.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstProjectEditor.View.ProjectDesigner;
using Selbedex.AdvInstProjectEditor.View.ProjectDesigner.FilesAndFolders;
using Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders;
using Selbedex.AdvInstVSIntegration;

namespace Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner
{
    public class ProjectDesignerViewModel : AiViewModel<AdvInstProjectDesigner>
    {
        public string CurrentView
        {
            get
            {
                // Forwards to the nested designer, so it needs the constructor to have set
                // MsiDesigner.
                return MsiDesigner.CurrentView;
            }
        }

        public string FileName
        {
            get
            {
                return mFileNode.Data.FileName;
            }
        }

        public MsiDesignerViewModel MsiDesigner { get; private set; }

        public LicenseInfo LicenseInfo
        {
            get { return mFileNode.LicenseInfo; }
        }

        public ProjectDesignerViewModel(AdvInstProjectDesigner aAdvInstProjectDesigner, AdvInstProjectFileNode aFileNode)
            : base(aAdvInstProjectDesigner, aFileNode)
        {
            // The nested designer gets the inner view and the same file node, and building it
            // fills every tab.
            this.MsiDesigner = new MsiDesignerViewModel(mView.mDesigner, mFileNode);
        }

        #region Commands

        public ICommand EditInAipCmd
        {
            get
            {
                return new ViewCommand((p) => EditInAip());
            }
        }

        #endregion

        #region Additional feautres

        /// <summary>
        /// Runs in order: write, clear the flag, open. If UpdateAipFile throws, the flag stays set
        /// and EditInAI is not called. The error is shown in a message box but not logged.
        /// CurrentView passes a key such as "files" so the external editor opens at the matching
        /// view.
        /// </summary>
        void EditInAip()
        {
            try
            {
                // The edits are in the aip once written: the document is no longer modified.
                mFileNode.UpdateAipFile();
                mView.ContentChangeAnnounce.Modified = false;
                mFileNode.EditInAI(CurrentView, false);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        #endregion
    }
}
