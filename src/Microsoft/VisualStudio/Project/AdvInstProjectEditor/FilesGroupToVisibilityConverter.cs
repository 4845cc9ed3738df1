/*
 * WPF value converter that hides a group header whose group name is an empty string, while values
 * that are not collection groups, and named groups, stay visible. It converts one way only.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Microsoft.VisualStudio.Project.AdvInstProjectEditor
{
  public class FilesGroupToVisibilityConverter: IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      CollectionViewGroup aGroup = value as CollectionViewGroup;
      return aGroup == null || aGroup.Name.ToString() != string.Empty ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
