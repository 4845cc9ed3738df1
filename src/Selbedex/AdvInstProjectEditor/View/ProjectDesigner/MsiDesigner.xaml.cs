using System;
using System.Windows;
using System.Windows.Controls;
using Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner;

namespace Selbedex.AdvInstProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Interaction logic for MsiDesigner.xaml
    /// </summary>
    public partial class MsiDesigner : EditableUserControl
    {
        /// <summary>
        /// The tabs in XAML order.
        /// </summary>
        public enum eDesignerView
        {
            Product,
            InstallPars,
            LaunchConds,
            Files,
            Dialogs
        }

        /// <summary>
        /// Index of the selected tab in XAML order: 0 Product Details, 1 Install Parameters, 2
        /// Launch Conditions, 3 Files and Folders, 4 Dialogs.
        /// </summary>
        public int CurrentViewIndex
        {
            get { return ViewSelector.SelectedIndex; }
        }

        /// <summary>
        /// Raised when the selected tab changes.
        /// </summary>
        public event EventHandler ViewChanged;

        public MsiDesigner()
        {
            InitializeComponent();
        }

        private void InstallParsGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            WpfPropertyGrid.PropertyGrid propGrid = sender as WpfPropertyGrid.PropertyGrid;

            if (null == sender)
                return;

            // Any data context that is not a build of the navigator, including null when no build
            // is selected, clears the grid.
            AIPBuildInstallPars currentBuild = e.NewValue as AIPBuildInstallPars;

            if (null != currentBuild)
            {
                propGrid.SelectedObject = currentBuild;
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
        protected override void NotifyPropertyChanged(string aPropertyName)
        {
            base.NotifyPropertyChanged(aPropertyName);
            // Runs after the base notification, so the grid is resynced on every property change
            // and not only on edit-state changes.
            ProductDetailsGrid.IsEditEnabled = IsEditEnabled;
        }
        #endregion
    }
}
