/*
 * User control with an IsEditEnabled flag that raises PropertyChanged only when the value really
 * changes, so bindings can follow it.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Selbedex.AdvInstProjectEditor.View
{
	public class EditableUserControl : UserControl, INotifyPropertyChanged
	{

		private bool mIsEditEnabled;
		public bool IsEditEnabled
		{
			get { return mIsEditEnabled; }
			set
			{
				if (value != mIsEditEnabled)
				{
					mIsEditEnabled = value;
					NotifyPropertyChanged("IsEditEnabled");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void NotifyPropertyChanged(String aPropertyName)
		{
			// The event is null while there are no subscribers, so the check avoids a
			// NullReferenceException.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(aPropertyName));
			}
		}

	}
}
