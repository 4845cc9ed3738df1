/*
 * Base view model that raises PropertyChanged with a given property name; nothing happens when no
 * handler is attached.
 */
using System.ComponentModel;

namespace Selbedex.AdvInstProjectEditor.ViewModel
{
  public class BaseViewModel : INotifyPropertyChanged
  {
    #region Property Event Handling
    public void NotifyPropertyChanged(string propertyName)
    {
      if(PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion
  }
}
