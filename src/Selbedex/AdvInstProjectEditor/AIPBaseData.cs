/*
 * Base for editor data that reads and writes an installer project file by running batch command
 * files through an external command-line tool. Reads are throttled to one per second on the UI
 * dispatcher, run asynchronously, and the output is parsed back into indexed members through
 * SetMember. Writes format each write command template with GetMember at the same index,
 * optionally prefix extra commands, and run them synchronously or asynchronously while file-change
 * notifications are suppressed. Derived classes supply the command arrays and the member
 * accessors.
 */
using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstExtUtils.AICommands;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Selbedex.AdvInstProjectEditor
{
  public abstract class AIPBaseData : INotifyPropertyChanged
  {
    protected string[] mReadCommands = null;
    /// <summary>
    /// Write command templates are formatted with GetMember at the same index.
    /// </summary>
    protected string[] mWriteCommands = null;
    protected string mFileName;
    protected AdvInstProjectOutputsManager mAdvInstOutputManager = null;
    private DispatcherTimer mReadTimer;
    protected IVsDocDataFileChangeControl mFileChangeControl;

    public AdvInstProjectOutputsManager AdvInstOutputsManager
    {
      get
      {
        return mAdvInstOutputManager;
      }
      set
      {
        // Detaches from the previous manager so its events stop reaching this object before the
        // new one is attached.
        if (mAdvInstOutputManager != null)
        {
          mAdvInstOutputManager.ProjectOutputChanged -= ProjectChangeEventHandler;
        }
        mAdvInstOutputManager = value;
        mAdvInstOutputManager.ProjectOutputChanged += ProjectChangeEventHandler;
      }
    }

    /// <summary>
    /// Unless overridden, a ProjectOutputChanged event from an attached manager throws.
    /// </summary>
    protected virtual void ProjectChangeEventHandler(object sender, AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs e)
    {
      throw new NotSupportedException();
    }

    public virtual string FileName
    {
      get { return mFileName; }
      set { mFileName = value; }
    }

    public void RequestRead()
    {
      // Runs a read at once if no timer is pending, then starts a one-second timer; requests
      // arriving before its tick are dropped, so a burst of requests causes one read.
      Application.Current.Dispatcher.BeginInvoke(new DispatchWaitAndRead(() => 
      {
        if (mReadTimer == null)
        {
          Read();
          mReadTimer = new DispatcherTimer();
          mReadTimer.Tick += (s, e) =>
          {
            if (mReadTimer != null)
            {
              mReadTimer.Stop();
              mReadTimer = null;
            }
          };
          mReadTimer.Interval = new TimeSpan(0, 0, 1);
          mReadTimer.Start();
        }
      }));
    }

    protected void Read()
    {
      if (string.IsNullOrWhiteSpace(mFileName) || mReadCommands == null)
        return;

      // Output arrives on a completion callback and is parsed later on the UI thread.
      ExecuteBatchCommandsAsync(mReadCommands, ParseAicOutput);
    }

    private delegate void DispatchWaitAndRead();

    private void ParseAicOutput(string output)
    {
      // Parsing and SetMember run on the UI dispatcher at background priority, not on the thread
      // that delivered the output.
      Application.Current.Dispatcher.BeginInvoke(
        DispatcherPriority.Background,
        new ProcessBatchCommandsOutput(ParseAipData),
        output);
    }

    private void ParseAipData(string aOutput)
    {
      Dictionary<int, string> aParsedValues = AiUtils.ParseAipData(
        mReadCommands,
        aOutput);

      foreach (int memberIndex in aParsedValues.Keys)
      {
        SetMember(memberIndex, aParsedValues[memberIndex]);
      }
    }

    private delegate void ProcessBatchCommandsOutput(string output);

    private void ExecuteBatchCommandsAsync(
      string[] aCommands, ProcessBatchCommandsOutput aOutputProcessor)
    {
      // The commands go to a temporary command file, passed with the project file to the tool's
      // /execute switch; the file is deleted once execution completes.
      string aCommandFile = AiUtils.CreateAicFile(aCommands);
      string aArgs = string.Format(
        "/execute \"{0}\" \"{1}\"",
        mFileName,
        aCommandFile);

      Execute aExecuteCmds = new Execute(
        aArgs,
        AIPathFromRegistry.GetRootPathBasedOnAip(mFileName),
        AICmndBase.ApplicationType.Com,
        false);

      aExecuteCmds.ExecuteCompleted +=
          (source, args) =>
          {
            if (aOutputProcessor != null)
              aOutputProcessor(aExecuteCmds.Output);

            File.Delete(aCommandFile);
          };

      aExecuteCmds.Start();

    }

    protected abstract void SetMember(int position, string value);

    protected abstract string GetMember(int position);

    private string[] FillWriteCommands()
    {
      if (mWriteCommands == null)
        return null;
      
      string[] aWriteCommands = new string[mWriteCommands.Length];
      for (int i = 0; i < mWriteCommands.Length; ++i)
      {
        // Each template's {0} takes the member at the same index, e.g. template i is formatted
        // with GetMember(i).
        aWriteCommands[i] = string.Format(mWriteCommands[i], GetMember(i));
      }
      return aWriteCommands;
    }

    public bool HasSaveWriteCommand()
    {
      string[] aWriteCommands;
      if ((aWriteCommands = FillWriteCommands()) == null)
        return false;

      // Only the last formatted command is checked against the two save forms.
      if (aWriteCommands.Last() == "Save" ||
          aWriteCommands.Last() == "Save -onlyModified")
        return true;

      return false;
    }

    public void Write(bool aWriteAsync, IEnumerable<string> aAdditionalCommands = null)
    {
      if (string.IsNullOrEmpty(mFileName))
        return;

      string[] aWriteCommands = FillWriteCommands();

      List<string> aCommandsList = new List<string>();

      if (aWriteCommands != null)
      {
        aCommandsList.InsertRange(0, aWriteCommands);
      }
      if (aAdditionalCommands != null)
      {
        // Inserted at index 0 after the write commands, so additional commands run before them.
        aCommandsList.InsertRange(0, aAdditionalCommands);
      }

      if (aCommandsList.Count > 0)
      {        
        // File-change notifications are suppressed while the tool rewrites the project file; the
        // synchronous path restores them after pumping pending events, the asynchronous path in
        // ProcessWriteCommandsOutput. FileChangeControl must be set first.
        mFileChangeControl.IgnoreFileChanges(1);
        if (aWriteAsync == false)
        {
          string aAicOutput;
          AiUtils.ExecuteBatchCommands(mFileName, aCommandsList.ToArray(), out aAicOutput);
          AdvInstProjectEditorExtensions.DoEvents(Application.Current);
          mFileChangeControl.IgnoreFileChanges(0);
        }
        else
        {
          ExecuteBatchCommandsAsync(aCommandsList.ToArray(), ProcessWriteCommandsOutput);
        }
      }
    }

    private void ProcessWriteCommandsOutput(string output)
    {
      mFileChangeControl.IgnoreFileChanges(0);
    }

    internal AIPBaseData(string aAipFile)
    {
      mFileName = aAipFile;
    }

    internal AIPBaseData()
      : this(string.Empty)
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
      }
    }

    public event EventHandler ContentChanged;
    protected virtual void OnContentChanged()
    {
      if (ContentChanged != null)
      {
        ContentChanged(this, new EventArgs());
      }
    }

    internal IVsDocDataFileChangeControl FileChangeControl
    {
      set { this.mFileChangeControl = value; }
    }
  }
}
