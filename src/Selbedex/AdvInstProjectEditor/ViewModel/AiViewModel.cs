using Selbedex.AdvInstProjectEditor.Model;
using Selbedex.AdvInstVSIntegration;

namespace Selbedex.AdvInstProjectEditor.ViewModel
{
    /// <summary>
    /// Base of the designer view models: the view it drives and the aip file node whose data it shows.
    /// </summary>
    public abstract class AiViewModel<TView> : BaseViewModel
    {
        protected TView mView;
        protected AdvInstProjectFileNode mFileNode;

        protected AiViewModel(TView aView, AdvInstProjectFileNode aFileNode)
        {
            mView = aView;
            mFileNode = aFileNode;
        }

        /// <summary>
        /// The aip data of the file node, read each time because a reload may replace it.
        /// </summary>
        public AIPData Data
        {
            get { return mFileNode.Data; }
        }

        /// <summary>
        /// Refreshes what the view shows from Data.
        /// </summary>
        public virtual void UpdateUI()
        {
        }
    }
}
