/*
 * Lets the user choose which of the given projects to import. The constructor adds one checked box
 * per project, labelled with the project's unique name in the solution. OK removes the projects
 * whose boxes are unchecked from the caller's list and closes with a true result. The list object
 * itself is edited, so the caller sees the choice through its own reference. Cancel leaves the
 * list unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
  /// <summary>
  /// Interaction logic for AdvInstImportDlg.xaml
  /// </summary>
  public partial class AdvInstImportDlg : System.Windows.Window
  {
    public AdvInstImportDlg(ref List<IVsHierarchy> aProjectsList, IVsSolution aSolution, IVsUIShell aVsUiShell)
    {
      mVsUiShell = aVsUiShell;
      mProjectList = aProjectsList;
      mSolution = aSolution;
      mCkeckboxList = new List<Tuple<CheckBox, IVsHierarchy>>();      

      InitializeComponent();

      foreach (IVsHierarchy aCurrentProject in mProjectList)
      {        
        mCkeckboxList.Add(new Tuple<CheckBox, IVsHierarchy>(new CheckBox(), aCurrentProject));
        var aTuple = mCkeckboxList.Last();
        string aUniqueName;
        // If a name lookup fails, this throws and the window is never built.
        ErrorHandler.ThrowOnFailure(mSolution.GetUniqueNameOfProject(aCurrentProject, out aUniqueName));
        aTuple.Item1.IsChecked = true;
        aTuple.Item1.Content = aUniqueName;
        this.StackPanelProjects.Children.Add(aTuple.Item1);
      }      
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      foreach (Tuple<CheckBox, IVsHierarchy> aTuple in mCkeckboxList)
      {
        if (!aTuple.Item1.IsChecked.Value)
        {
          // Removing here is allowed because the loop walks mCkeckboxList, not mProjectList.
          mProjectList.Remove(aTuple.Item2);
        }       
      }

      DialogResult = true;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

    #region Members

    List<Tuple<CheckBox, IVsHierarchy>> mCkeckboxList;    
    List<IVsHierarchy> mProjectList;
    IVsSolution mSolution;
    IVsUIShell mVsUiShell;
    #endregion
  }
}
