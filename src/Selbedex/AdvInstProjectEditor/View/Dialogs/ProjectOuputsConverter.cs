using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EnvDTE;
using VSLangProj;
using Microsoft.VisualStudio.Shell.Interop;

using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstProjectEditor.View.Dialogs
{    
    /// <summary>
    /// Contains a visual representation of a Project node
    /// </summary>
    public class ProjectNode
    {
        #region Public properties

        /// <summary>
        /// Icon displayed in node
        /// </summary>
        public ImageSource ProjectIcon { get; private set; }

        /// <summary>
        /// Child nodes
        /// </summary>
        private List<ProjectOutputNode> mProjectOutputs = new List<ProjectOutputNode>();

        #endregion

        #region Private members

        private EnvDTE.Project mProject;

        #endregion

        #region Public methods

        /// <summary>
        /// Public Constructor
        /// </summary>
        /// <param name="aProject">Project that node represents</param>
        public ProjectNode(EnvDTE.Project aProject)
        {
            mProject = aProject;
        }

        /// <summary>
        /// Set image to bitmap for current project
        /// </summary>
        /// <param name="aBitmap">New icon</param>
        internal void SetIcon(Bitmap aBitmap)
        {
            // A null bitmap leaves ProjectIcon null, so the tree shows no image for the project.
            if (aBitmap == null)
                return;

            IntPtr hBitmap = aBitmap.GetHbitmap();            
            // Converts the GDI bitmap into a WPF ImageSource. An empty rectangle takes the whole
            // bitmap. The GDI handle is deleted once the source is made.
            try
            {
                ProjectIcon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                               hBitmap,
                               IntPtr.Zero,
                               Int32Rect.Empty,
                               BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                Shell32.DeleteObject(hBitmap);
            }
        }

        #endregion

        #region Properties used for binding

        /// <summary>
        /// The child project outputs of the project.
        /// </summary>
        public List<ProjectOutputNode> ProjectOutputs
        {
            get { return mProjectOutputs; }
        }

        /// <summary>
        /// Project references output node from project outputs.
        /// </summary>
        public ProjectOutputNode ProjectReferencesOutput
        {
            get 
            {
                // Found by name, so this is null if no output named kOutputGrpReferences was
                // added. PopulateTree always adds one.
                return mProjectOutputs.Find(po => po.OutputName == AdvInstProjectOutputsManager.kOutputGrpReferences);
            }
        }

        /// <summary>
        /// Project name - used for binding
        /// </summary>
        public string ProjectName
        {
            get
            {
                return mProject.Name;
            }
        }

        /// <summary>
        /// Project full path - used for binding
        /// </summary>
        public string ProjectFullName
        {
            get
            {
                return mProject.FullName;
            }
        }

        #endregion

        #region Public properties

        public EnvDTE.Project Project 
        {
            get { return mProject; }
        }

        #endregion
    }

    /// <summary>
    /// Contains a visual representation of a Output Group node
    /// </summary>
    public class ProjectOutputNode : System.ComponentModel.INotifyPropertyChanged
    {
        #region Public properties

        /// <summary>
        /// Flag that indicates if if should be included files from project references
        /// </summary>
        public static bool DetectReferences { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// aGrp may be null; in that case OutputName comes from the assigned name instead of the
        /// group's display name.
        /// </summary>
        public ProjectOutputNode(EnvDTE.OutputGroup aGrp)
        {
            mOutputGrp = aGrp;
            this.Files = new List<string>();
            this.References = new List<ProjectOutputNode>();
        }
        
        #endregion

        #region  Properties used for binding

        /// <summary>
        /// Name used when no project output group is attached to this node.
        /// </summary>
        private string mOutputName;

        /// <summary>
        /// If this output group is related to a project's output group (aka. its Primary ouput, 
        /// Project References output, etc), save it here.
        /// </summary>
        private OutputGroup mOutputGrp;
        public OutputGroup OutputGrp 
        {
            get { return mOutputGrp; }
            private set {}
        }

        /// <summary>
        /// Output group isChecked status - used for binding
        /// </summary>
        private bool mIsChecked;
        public bool IsChecked
        {
            get { return mIsChecked; }
            // Both events fire on every set, even when the value is unchanged, so setting true
            // again still triggers reference propagation.
            set { 
                mIsChecked = value;
                this.OnPropertyChanged("IsChecked");
                this.OnCheckedChanged(); 
            }
        }

        /// <summary>
        /// Output group name status - used for getting the name from user
        /// </summary>
        public string OutputName
        {
            get
            {
                // While a group is attached, its display name wins and any assigned name is
                // ignored.
                if (null != mOutputGrp)
                    return mOutputGrp.DisplayName;
                return mOutputName;
            }
            set
            {
                mOutputName = value;
            }
        }
        
        public List<string> Files { get; private set; }

        /// <summary>
        /// Output nodes of referenced projects. Only the references group gets entries.
        /// </summary>
        public List<ProjectOutputNode> References { get; private set; }

        public event EventHandler CheckedChanged;

        #endregion

        #region Public methods

        public void OnCheckedChanged()
        {
            // Handlers receive null rather than EventArgs.Empty.
            if (CheckedChanged != null)
                CheckedChanged(this, null);
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
