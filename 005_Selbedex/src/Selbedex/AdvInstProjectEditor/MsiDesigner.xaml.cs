using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.CodeDom.Compiler;

namespace Selbedex.AdvInstProjectEditor
{
    /// <summary>
    /// Interaction logic for MsiDesigner.xaml
    /// </summary>
    public partial class MsiDesigner : EditableUserControl
    {
        private AIPData mData;
        private AIPProductDetails mProductDetails;

        /// <summary>
        /// Index of the selected tab in XAML order: 0 Product Details, 1 Install Parameters, 2
        /// Launch Conditions, 3 Files and Folders, 4 Dialogs.
        /// </summary>
        public int CurrentView
        {
            get { return ViewSelector.SelectedIndex; }
        }

        /// <summary>
        /// Raised when the selected tab changes and after new project data is set.
        /// </summary>
        public event EventHandler ViewChanged;

        public MsiDesigner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the data cound be possibly changed
        /// (different project was loaded).
        /// </summary>
        /// <param name="aAipData">The new AIPData.</param>
        public void SetAipData(AIPData aAipData)
        {
            mData = aAipData;

            // A new wrapper is built for each project so the grid never keeps the previous
            // project's details.
            mProductDetails = new AIPProductDetails(mData);
            ProductDetailsGrid.SelectedObject = mProductDetails;

            // Both surfaces share one builds collection, but each navigator keeps its own selected
            // build.
            InstallParsViewer.AipBuilds.ItemsSource = mData.BuildsCollection;
            LaunchCondsViewer.AipBuilds.ItemsSource = mData.BuildsCollection;

            // One-way bindings: the views follow mData and never write back to it.
            Binding filesBind = new Binding("FilesAndFolders");
            filesBind.Source = mData;
            filesBind.Mode = BindingMode.OneWay;
            FilesViewPanel.SetBinding(FilesAndFoldersView.FilesProperty, filesBind);
            FilesViewPanel.AdvinstOutputsManager = mData.AdvInstOutputsManager;

            Binding dialogBind = new Binding("InstallDialogs");
            dialogBind.Source = mData;
            dialogBind.Mode = BindingMode.OneWay;
            DialogsList.SetBinding(DialogsView.DialogItemsProperty, dialogBind);

            // Raised even when the tab did not change, so listeners refresh for the newly loaded
            // project.
            OnViewChanged();
        }

        private void InstallParsGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            WpfPropertyGrid.PropertyGrid propGrid = sender as WpfPropertyGrid.PropertyGrid;

            if (null == sender)
                return;

            // Any data context that is not an AIPBuildData, including null when no build is
            // selected, clears the grid.
            AIPBuildData currentBuild = e.NewValue as AIPBuildData;

            if (null != currentBuild)
            {
                propGrid.SelectedObject = currentBuild.InstallPars;
            }
            else
            {
                propGrid.SelectedObject = null;
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnViewChanged();
        }

        protected virtual void OnViewChanged()
        {
            if (ViewChanged != null)
                ViewChanged(this, EventArgs.Empty);
        }

        #region WPF PropertyGrid workarounds
        /// <summary>
        /// The WPF PropertyGrid does not update its properties state on the
        /// IsEditEnabled property as expected. Therefore an override for this
        /// method was created because we needed access to the 
        /// ProductDetailsGrid property. This might be corrected in the future.
        /// </summary>
        protected override void SignalPropertyChanged(string aPropertyName)
        {
            base.SignalPropertyChanged(aPropertyName);
            // Runs after the base notification, so the grid is resynced on every property change
            // and not only on edit-state changes.
            ProductDetailsGrid.IsEditEnabled = IsEditEnabled;
        }
        #endregion
    }
}
