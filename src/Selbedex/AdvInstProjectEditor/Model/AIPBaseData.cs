/*
 * Base for the project model objects: it holds the path of the .aip file and gives subclasses two
 * events to raise, PropertyChanged for a named property and ContentChanged for content as a whole.
 * Both events are raised only through the protected On... helpers, so listeners hear of a change
 * only when a subclass calls one of them.
 */
using System;

using System.ComponentModel;
using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstProjectEditor.Model
{
    public abstract class AIPBaseData : INotifyPropertyChanged
    {
        protected string mFileName;
        public virtual string FileName
        {
            get { return mFileName; }
            set { mFileName = value; }
        }

        /// <summary>
        /// The file path is stored as given, without any check.
        /// </summary>
        internal AIPBaseData(string aAipFile)
        {
            mFileName = aAipFile;
        }

        /// <summary>
        /// Chains to the main constructor with an empty path, so FileName starts as "" rather than
        /// null.
        /// </summary>
        internal AIPBaseData()
            : this(string.Empty)
        {
            // nothing to do
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached, so subclasses can call it at any time.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public event EventHandler ContentChanged;
        protected void OnContentChanged()
        {
            if (ContentChanged != null)
            {
                ContentChanged(this, new EventArgs());
            }
        }
    }
}
