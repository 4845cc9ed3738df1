using Selbedex.AdvInstExtUtils;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project.AdvInstProjectEditor;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using Selbedex.AdvInstExtUtils.AICommands;
using System.Threading.Tasks;
namespace Selbedex.AdvInstProjectEditor
{
  /// <summary>
  /// Interaction logic for AdvInstProjectDesigner.xaml
  /// </summary>
  public partial class AdvInstProjectDesigner : EditableUserControl
  {
    private AIPBaseData mData;
    private UIElement mDesigner;
    private IVsDocDataFileChangeControl mFileChangeControl;
    private IContentModified AipContentChangeAnnounce;
    private IVsHierarchy mVsHierarchy;
    private uint mItemId;
    private const string ProductDetailsView = "product";
    private const string FilesView = "files";
    private const string DialogsView = "dialogs";
    private const string InstallParsView = "install_pars";
    private const string LaunchCondsView = "launch_conds";
    private string mCurrentView;


    /// <summary>
    /// The Full Edit button is enabled only while IsEditEnabled is true, through a one-way binding
    /// to this control.
    /// </summary>
    internal AdvInstProjectDesigner(IVsHierarchy pvHier, uint itemid)
    {
      InitializeComponent();

      System.Windows.Data.Binding aBinding = new System.Windows.Data.Binding("IsEditEnabled");
      aBinding.Source = this;
      aBinding.Mode = System.Windows.Data.BindingMode.OneWay;
      FullAiEdit.SetBinding(Button.IsEnabledProperty, aBinding);

      mVsHierarchy = pvHier;
      mItemId = itemid;
    }

    internal IVsDocDataFileChangeControl FileChangeControl
    {
      set { mFileChangeControl = value; }
    }

    internal IContentModified ContentChangeAnnounce
    {
      set { AipContentChangeAnnounce = value; }
    }


    public event EventHandler AdvInstProjectChanged;
    protected virtual void OnAdvInstProjectChanged()
    {
      if (AdvInstProjectChanged != null)
      {
        EventArgs aArgs = new EventArgs();
        AdvInstProjectChanged(this, aArgs);
      }
    }


    internal bool CanPaste()
    {
      return false;
    }

    /// <summary>
    /// Reopening the same file only rereads it; a different file tears down the current designer
    /// and unhooks its view event before building a new one.
    /// </summary>
    internal void SetFileName(string aAipFileName)
    {
      if (mData != null)
      {
        if (mData.FileName == aAipFileName)
        {
          mData.RequestRead();
          return;
        }
        
        DesignerGrid.Children.Remove(mDesigner);
        mData = null;

        if (mDesigner.GetType() == typeof(MsiDesigner))
        {
          ((MsiDesigner)mDesigner).ViewChanged -= AdvInstProjectDesigner_ViewChanged;
        }

        mDesigner = null;
        mCurrentView = null;
      }


      // The content type picks the designer; the MSI case uses the shared AppContext data, while
      // the other case gets a fresh data object.
      AipContentType aType = AiUtils.GetAipContentType(aAipFileName);
      switch(aType)
      {				
        case AipContentType.Msi: // msi designer
          {
            mData = AppContext.Data;
            mData.FileChangeControl = mFileChangeControl;

            {
              object aAdvInstOutputsManager = null;
              // The hierarchy property -999 supplies the project outputs manager; if the call
              // fails the data keeps whatever manager it had.
              if (mVsHierarchy.GetProperty(
                mItemId,
                -999,
                out aAdvInstOutputsManager) == VSConstants.S_OK)
              {
                mData.AdvInstOutputsManager = aAdvInstOutputsManager as AdvInstProjectOutputsManager;
              }
            }
            // A new handler is added each time an MSI file is loaded into the shared data, so
            // earlier handlers stay attached.
            mData.ContentChanged += (System.Object sender, System.EventArgs args) => 
            {
              AipContentChangeAnnounce.Modified = true;
            };


            mData.FileName = aAipFileName;
            mData.RequestRead();

            mDesigner = new MsiDesigner();

            ((MsiDesigner)mDesigner).ViewChanged += AdvInstProjectDesigner_ViewChanged;

            ((MsiDesigner)mDesigner).SetAipData((AIPData)mData);
            break;
          }
        case AipContentType.NonMsi: // msm designer
          {
            mData = new AIPMsmData(this);
            mData.FileName = aAipFileName;

            {
              object aAdvInstOutputsManager = null;
              if (mVsHierarchy.GetProperty(
                mItemId,
                -999,
                out aAdvInstOutputsManager) == VSConstants.S_OK)
              {
                mData.AdvInstOutputsManager = aAdvInstOutputsManager as AdvInstProjectOutputsManager;
              }
            }
            mDesigner = new MsmDesigner();
            break;
          }
      }

      // Row 1 is the star-sized row below the Help and Full Edit bar.
      Grid.SetRow(mDesigner, 1);
      Grid.SetColumn(mDesigner, 0);
      DesignerGrid.Children.Add(mDesigner);

      HelpCtrl.SetAipPath(mData.FileName);
    }

    /// <summary>
    /// Maps the designer view to the name passed as "-view" when the full editor opens; an unmapped
    /// view keeps the previous value.
    /// </summary>
    void AdvInstProjectDesigner_ViewChanged(object sender, System.EventArgs e)
    {
      switch(((MsiDesigner)mDesigner).CurrentView)
      {
        case MsiDesigner.View.ProductDetails:
          {
            mCurrentView = ProductDetailsView;
            break;
          }
        case MsiDesigner.View.InstallPars:
          {
            mCurrentView = InstallParsView;
            break;
          }
        case MsiDesigner.View.LaunchConds:
          {
            mCurrentView = LaunchCondsView;
            break;
          }
        case MsiDesigner.View.Files:
          {
            mCurrentView = FilesView;
            break;
          }
        case MsiDesigner.View.Dialogs:
          {
            mCurrentView = DialogsView;
            break;
          }
      }
    }

		internal void RenameFile(string aipNewFileName)
		{
			mData.FileName = aipNewFileName;
      HelpCtrl.SetAipPath(aipNewFileName);
    }

		/// <summary>
		/// Runs the update-outputs commands and the data writes on a background task, then clears
		/// the modified flag, then runs the optional follow-up task.
		/// </summary>
		internal void Save(Task aContinueWith = null)
    {
      List<string> anUpdateOutputsCmds =
          mData.AdvInstOutputsManager.GetUpdateOutputsInAipCommands();

      //save to disk
      if (!mData.HasSaveWriteCommand())
        anUpdateOutputsCmds.Add("Save -onlyModified");

      Task aWriteTask = new Task(() =>
          {
            if (mData != null)
              mData.Write(false, anUpdateOutputsCmds);
          });

      aWriteTask.
        ContinueWith(task =>
            {
              AipContentChangeAnnounce.Modified = false;
            }).
        ContinueWith(task =>
            {
              if (aContinueWith != null)
              {
                // Runs on the continuation's thread, not the UI thread.
                aContinueWith.RunSynchronously();
              }
            });

      aWriteTask.Start();

		}

		/// <summary>
		/// File.Copy throws if the target already exists; the copy happens before the name switch
		/// so later writes go to the new file.
		/// </summary>
		internal void SaveAs(string newFilePath, bool saveChanges)
		{
			File.Copy(mData.FileName, newFilePath);
			mData.FileName = newFilePath;
      HelpCtrl.SetAipPath(newFilePath);

      if (saveChanges)
			  Save();
		}

    private void FullAiEdit_Click(object sender, RoutedEventArgs e)
    {
      string aAipExePath = AIPathFromRegistry.GetExePathBasedOnAip(mData.FileName);
      if (aAipExePath != null)
      {
        try
        {
          // The full editor is started only after the save finishes, so it opens the saved file;
          // exceptions thrown inside the task are not caught here.
          Save(new Task(() =>
          {
            string aArgs;
            if (mCurrentView != null)
            {
              aArgs = string.Format("\"{0}\" -view {1}", mData.FileName, mCurrentView);
            }
            else
            {
              aArgs = string.Format("\"{0}\"", mData.FileName);
            }
            Process aProcess = new Process();
            aProcess.StartInfo = new ProcessStartInfo(aAipExePath, aArgs);
            aProcess.Start();
          }));
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }

		private void HyperlinkClick(object sender, RoutedEventArgs e)
		{
			Hyperlink aHyperlink = sender as Hyperlink;
			if(aHyperlink != null)
			{
				Process.Start(new ProcessStartInfo(aHyperlink.NavigateUri.ToString()));	
			}
		}

    /// <summary>
    /// Passes edit-enabled state down to the MSI designer; the other designer is not told.
    /// </summary>
    protected override void SignalPropertyChanged(string aPropertyName)
    {
      base.SignalPropertyChanged(aPropertyName);

      if(aPropertyName == "IsEditEnabled")
      {
        MsiDesigner aMsiDesigner = mDesigner as MsiDesigner;
        if(aMsiDesigner != null)
        {
          aMsiDesigner.IsEditEnabled = IsEditEnabled;
        }
      }
    }
	}
}
