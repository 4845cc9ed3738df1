/*
 * Top view-model of the designer tabs. It rebuilds its child view-models whenever the file node
 * asks for a refresh, and once at creation. The files tree object is created once and then
 * refreshed in place, while product details and per-build wrappers are replaced on each refresh.
 * Change notifications are raised afterwards so bindings re-read every section. CurrentView maps
 * the view's current tab index to a short key string.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstProjectEditor.Model;
using Selbedex.AdvInstProjectEditor.View.ProjectDesigner;
using Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders;
using Selbedex.AdvInstVSIntegration;

namespace Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner
{
    public class MsiDesignerViewModel : AiViewModel<MsiDesigner>
    {
        /// <summary>
        /// Maps each designer tab to the key that CurrentView returns, for example the Files tab to
        /// "files".
        /// </summary>
        private static readonly Dictionary<int, string> IndexedViews = new Dictionary<int, string>()
        {
            {(int)MsiDesigner.eDesignerView.Product, "product"},
            {(int)MsiDesigner.eDesignerView.InstallPars, "install_pars"},
            {(int)MsiDesigner.eDesignerView.LaunchConds, "launch_conds"},
            {(int)MsiDesigner.eDesignerView.Files, "files"},
            {(int)MsiDesigner.eDesignerView.Dialogs, "dialogs"},
        };


        public string CurrentView
        {
            // An index that is not in the table throws KeyNotFoundException.
            get { return IndexedViews[mView.CurrentViewIndex]; }
        }

        public FilesAndFoldersViewModel FilesAndFolders { get; private set; }

        public AIPProductDetails ProductDetails { get; private set; }

        public ObservableCollection<AIPBuildInstallPars> BuildsInfo { get; private set; }

        public ObservableCollection<DialogsSequence> Dialogs 
        {
            get
            {
                return mFileNode.Data.InstallDialogs;    
            }
        }

        public MsiDesignerViewModel(MsiDesigner aMsiDesigner, AdvInstProjectFileNode aFileNode)
            : base(aMsiDesigner, aFileNode)
        {
            // The file node can ask for a refresh at any time, and the constructor's own call
            // performs the first build.
            mFileNode.RefreshUIRequest += (s, e) => UpdateUI();
            UpdateUI();
        }

        public override void UpdateUI()
        {
            // The files view-model is created once and rebuilt in place afterwards, so its root
            // and view wiring stay the same.
            if (this.FilesAndFolders == null)
            {
                this.FilesAndFolders = new FilesAndFoldersViewModel(mView.FilesViewPanel, mFileNode);
            }
            else 
            {
                this.FilesAndFolders.UpdateUI();
            }

            // A new AIPProductDetails makes itself the grid's SelectedObject again, so the grid
            // shows the fresh data.
            this.ProductDetails = new AIPProductDetails(mView.ProductDetailsGrid, mFileNode);

            // One wrapper per build, in the model's order.
            this.BuildsInfo = new ObservableCollection<AIPBuildInstallPars>(
                (from b in mFileNode.Data.Builds select
                    new AIPBuildInstallPars(b)));

            // Both build viewers get the same collection directly, besides the change notification
            // raised below.
            mView.InstallParsViewer.AipBuilds.ItemsSource = this.BuildsInfo;
            mView.LaunchCondsViewer.AipBuilds.ItemsSource = this.BuildsInfo;

            NotifyPropertyChanged("Dialogs");
            NotifyPropertyChanged("BuildsInfo");
            NotifyPropertyChanged("FilesAndFolders");
            NotifyPropertyChanged("ProductDetails");

        }
    }
}
