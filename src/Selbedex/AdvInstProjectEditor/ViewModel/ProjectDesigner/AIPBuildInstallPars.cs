/*
 * Adapts one AIPBuildData for a property grid. Its attributes pick which build values are shown,
 * under what category and label, and that they are read-only. It listens to the build's
 * PropertyChanged and raises its own PropertyChanged under the same name, but only for AppDir and
 * ShortcutDir, so a grid bound to this wrapper sees those changes. Every value is read straight
 * from the wrapped build on each get and none is cached.
 */
using System.ComponentModel;

using Selbedex.AdvInstProjectEditor.Model;
using Selbedex.AdvInstVSIntegration;

namespace Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner
{
    public class AIPBuildInstallPars : INotifyPropertyChanged
    {
        private AIPBuildData mBuild;

        /// <summary>
        /// Subscribes at once, so every later AppDir or ShortcutDir change on the build reaches
        /// this wrapper's listeners.
        /// </summary>
        internal AIPBuildInstallPars(AIPBuildData aBuild)
        {
            mBuild = aBuild;
            mBuild.PropertyChanged += Build_PropertyChanged;
        }

        /// <summary>
        /// Detaches the handler that the constructor attached to the build.
        /// </summary>
        ~AIPBuildInstallPars()
        {
            mBuild.PropertyChanged -= Build_PropertyChanged;
        }

        /// <summary>
        /// Only the two folder properties shown in the grid are forwarded. Any other name falls to
        /// default and is dropped.
        /// </summary>
        void Build_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "AppDir":
                case "ShortcutDir":
                    {
                        OnPropertyChanged(e.PropertyName);
                        break;
                    }
                default :
                    break;
            }
        }

        /// <summary>
        /// Hidden from the property grid, though it can still be read in code.
        /// </summary>
        [Browsable(false)]
        public string BuildName
        {
            get
            {
                return mBuild.BuildName;
            }
        }

        /// <summary>
        /// Shown read-only in the grid, and the property has no setter either, so the folder cannot
        /// be changed through this wrapper.
        /// </summary>
        [Browsable(true)]
        [Category("Installation Folders")]
        [DisplayName("Application Folder")]
        [ReadOnly(true)]
        [Description("The default path for the installation folder.")]
        public string AppDir
        {
            get
            {
                return mBuild.AppDir;
            }
        }

        [Browsable(true)]
        [Category("Installation Folders")]
        [DisplayName("Application Shortcut Folder")]
        [ReadOnly(true)]
        [Description("The default path of the folder which will contain the application's shortcuts.")]
        public string ShortcutDir
        {
            get
            {
                return mBuild.ShortcutDir;
            }
        }

        /// <summary>
        /// Returns the build's own list instance, so items added or removed through it change the
        /// build's data.
        /// </summary>
        [Browsable(false)]
        public System.Collections.Generic.List<string> OSLaunchConditions
        {
            get
            {
                return mBuild.OSLaunchConditions;
            }
        }

        [Browsable(false)]
        public System.Collections.Generic.List<string> SoftLaunchConditions
        {
            get
            {
                return mBuild.SoftLaunchConditions;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
