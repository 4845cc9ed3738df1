/*
 * Code-behind for the project designer view: binds the full-edit button's enabled state to
 * IsEditEnabled, forwards edit state to the inner designer, marks the document modified when
 * watched data changes, and opens hyperlinks externally.
 */
using Selbedex.AdvInstProjectEditor.Model;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;

namespace Selbedex.AdvInstProjectEditor.View.ProjectDesigner
{
  /// <summary>
  /// Interaction logic for AdvInstProjectDesigner.xaml
  /// </summary>
  public partial class AdvInstProjectDesigner : EditableUserControl
  {
    private IContentModified AipContentChangeAnnounce;

    internal AdvInstProjectDesigner()
    {
      InitializeComponent();

      // One-way binding to this control, so the button follows IsEditEnabled but never writes it.
      System.Windows.Data.Binding aBinding = new System.Windows.Data.Binding("IsEditEnabled");
      aBinding.Source = this;
      aBinding.Mode = System.Windows.Data.BindingMode.OneWay;
      FullAiEdit.SetBinding(Button.IsEnabledProperty, aBinding);
    }

    internal IContentModified ContentChangeAnnounce
    {
      get { return AipContentChangeAnnounce; }
      set { AipContentChangeAnnounce = value; }
    }

    /// <summary>
    /// Every change of the shown data marks the document modified.
    /// </summary>
    internal void WatchContent(AIPBaseData aData)
    {
      // ContentChangeAnnounce must be set before the data raises ContentChanged, since the handler
      // reads it at that time.
      aData.ContentChanged += (System.Object sender, System.EventArgs args) =>
      {
        AipContentChangeAnnounce.Modified = true;
      };
    }

		private void HyperlinkClick(object sender, RoutedEventArgs e)
		{
			Hyperlink aHyperlink = sender as Hyperlink;
			if(aHyperlink != null)
			{
				// Opens the link's URI through the shell's default handler.
				Process.Start(new ProcessStartInfo(aHyperlink.NavigateUri.ToString()));	
			}
		}

    /// <summary>
    /// Passes edit-enabled state down to the MSI designer.
    /// </summary>
    protected override void NotifyPropertyChanged(string aPropertyName)
    {
      base.NotifyPropertyChanged(aPropertyName);

      if(aPropertyName == "IsEditEnabled")
      {
        mDesigner.IsEditEnabled = IsEditEnabled;
      }
    }
	}
}
