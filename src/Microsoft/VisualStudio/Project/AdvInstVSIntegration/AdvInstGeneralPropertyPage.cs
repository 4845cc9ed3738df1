/*
 * A property page holding one text box bound to the OutputPath configuration property.
 * BindProperties loads the property's value into the box and clears the dirty flag, typing in the
 * box sets the flag, and ApplyChanges writes the text back through the base class and clears the
 * flag again.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
  /// <summary>
  /// The configuration page of an installer project: the output folder of the selected
  /// configurations.
  /// </summary>
  [ComVisible(true)]
  [Guid(Selbedex.AdvInstExtUtils.GuidList.guidAdvInstGeneralPropertyPage)]
  public class AdvInstGeneralPropertyPage : AdvInstCommonPropertyPage
  {
    #region fields
    private const string kOutputPathProperty = "OutputPath";

    private TableLayoutPanel mPanel;
    private TextBox mOutputPath;
    #endregion

    public AdvInstGeneralPropertyPage()
    {
      Name = "General";

      mOutputPath = new TextBox() { Dock = DockStyle.Fill };
      // Every text change sets the flag, including the change BindProperties makes when it loads
      // the value, which is why BindProperties resets the flag right afterwards.
      mOutputPath.TextChanged += (s, e) => IsDirty = true;

      // Two columns: the label goes in column 0 and the text box, which fills its cell, goes in
      // column 1.
      mPanel = new TableLayoutPanel() { ColumnCount = 2, RowCount = 1, Size = new System.Drawing.Size(400, 60) };
      mPanel.Controls.Add(new Label() { Text = "Output path:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
      mPanel.Controls.Add(mOutputPath, 1, 0);
    }

    public override Control Control
    {
      get { return mPanel; }
    }

    protected override void BindProperties()
    {
      mOutputPath.Text = GetConfigProperty(kOutputPathProperty);
      IsDirty = false;
    }

    protected override int ApplyChanges()
    {
      SetConfigProperty(kOutputPathProperty, mOutputPath.Text);
      IsDirty = false;
      return VSConstants.S_OK;
    }
  }
}
