/*
 * Empty project data type; its constructor ignores the passed view.
 */
using System.Windows;

namespace Selbedex.AdvInstProjectEditor.Model
{
	public class AIPMsmData : AIPBaseData
	{
		public AIPMsmData(UIElement aView)
		{
		}
	}
}
