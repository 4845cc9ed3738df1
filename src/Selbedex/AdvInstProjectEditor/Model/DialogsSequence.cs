/*
 * A named sequence of dialog names whose list starts empty, so callers can add items right away.
 */
using System.Collections.ObjectModel;

namespace Selbedex.AdvInstProjectEditor.Model
{
	public class DialogsSequence
	{
		public DialogsSequence()
		{
			DialogsList = new ObservableCollection<string>();
		}

		public string SequenceName { get; set; }

		public ObservableCollection<string> DialogsList { get; set; }
	}
}
