using EnvDTE;
using System;
using System.Collections.Generic;

namespace Selbedex.AdvInstProjectEditor.View.Dialogs
{
    /// <summary>
    /// Represents a node in a tree of file groups, defined by a VS project
    /// </summary>
    public class ProjectOutputNode : System.ComponentModel.INotifyPropertyChanged
    {
        EnvDTE.OutputGroup mOutputGrp;
        string mOutputName;
        bool mIsChecked;

        /// <summary>
        /// Static, so one setting is shared by every node.
        /// </summary>
        public static bool DetectReferences { get; set; }

        public List<string> Files { get; private set; }
        public List<ProjectOutputNode> References { get; private set; }

        /// <summary>
        /// Constructor creates empty lists of files and references for this node.
        /// </summary>
        /// <param name="aGrp"></param>
        public ProjectOutputNode(OutputGroup aGrp)
        {
            mOutputGrp = aGrp;
            Files = new List<string>();
            References = new List<ProjectOutputNode>();
        }

        /// <summary>
        /// Wrapper around project's output group object.
        /// </summary>
        public EnvDTE.OutputGroup OutputGrp
        {
            get
            {
                return (mOutputGrp);
            }
            private set { }
        }
        /// <summary>
        /// Whether the node is checked; raises change notifications when set.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return mIsChecked;
            }
            set
            {
                // Both notifications fire on every set, even when the value is unchanged. Bindings
                // are updated before CheckedChanged handlers run.
                mIsChecked = value;
                OnPropertyChanged("IsChecked");
                OnCheckedChanged();
            }
        }

        /// <summary>
        /// Output name as sent by project output group.
        /// </summary>
        public string OutputName
        {
            get
            {
                // When an output group is present, its DisplayName always wins and any value set
                // here is ignored. The stored name is returned only for a node built with a null
                // group.
                if (mOutputGrp != null)
                    return (mOutputGrp.DisplayName);
                else
                    return (mOutputName);
            }
            set
            {
                mOutputName = value;
            }
        }

        public event EventHandler CheckedChanged;

        public void OnCheckedChanged()
        {
            if (CheckedChanged != null)
            {
                // Handlers receive null event args and must not read them.
                CheckedChanged(this, null);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));

            }
        }

    }
}
