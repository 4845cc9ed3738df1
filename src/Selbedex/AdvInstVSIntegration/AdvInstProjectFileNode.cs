/*
 * Ties an aip in an installer project to the tool's command core. LoadData sends one batch of
 * GetProperty and List commands, parses the replies into a fresh AIPData and then tracks later
 * edits through its ContentChanged event. UpdateAipFile turns those edits, the outputs manager's
 * current files and the output groups removed since the last write into SetProperty,
 * AddVsOutputGroup and RemVsOutputGroup commands, followed by Save. The project's save and build
 * events trigger that write, while output changes update the references through AddOutputGroup and
 * mRemovedOutputs. UpdateBuildConfigs compares the aip's builds with the ones already raised on
 * the project node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.Project;
using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstExtUtils.Core;
using Selbedex.AdvInstProjectEditor.Model;
using OutputGroup = Selbedex.AdvInstExtUtils.Core.OutputGroup;
using AppContext = Selbedex.AdvInstExtUtils.AppContext;
using ChangeReason = Selbedex.AdvInstExtUtils.AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs.ChangeReason;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// The aip file of an installer project. Its data is read from and written to the aip through
    /// the tool's core, its builds are the project's configurations, and the outputs it imports are
    /// kept in the OutputsToImport metadata of the project's references.
    /// </summary>
    public class AdvInstProjectFileNode : FileNode, IAiReferencedOutputsProvider
    {
        #region Fields

        /// <summary>
        /// Product detail members of AIPData and the aip properties that hold them.
        /// </summary>
        private static readonly string[,] kProductProperties = new string[,]
        {
            { "ProductName", "ProductName" },
            { "ProductVersion", "ProductVersion" },
            { "CompanyName", "Manufacturer" },
            { "ProductUrl", "ARPURLINFOABOUT" },
            { "UpdateUrl", "ARPURLUPDATEINFO" },
            { "SupportUrl", "ARPHELPLINK" },
            { "SupportPhone", "ARPHELPTELEPHONE" },
            { "Contact", "ARPCONTACT" },
            { "Comments", "ARPCOMMENTS" },
            { "IconPath", "ARPPRODUCTICON" },
            { "ProductCode", "ProductCode" },
            { "UpgradeCode", "UpgradeCode" }
        };

        /// <summary>
        /// The command text is also the key of its parsed result, which GetValue and GetRows look
        /// up.
        /// </summary>
        private const string kListBuildsCmd = "ListBuilds";
        private const string kListFilesCmd = "ListFiles";
        private const string kListDialogsCmd = "ListDialogs";

        /// <summary>
        /// Null until Data or LoadData first reads the aip; each LoadData replaces it with a new
        /// object.
        /// </summary>
        private AIPData mData;
        /// <summary>
        /// Set by the ContentChanged handler; UpdateAipFile writes product details only while it is
        /// set.
        /// </summary>
        private bool mDataModified;
        private AdvInstProjectOutputsManager mOutputsManager;

        /// <summary>
        /// Builds this aip has raised as configurations on the project node.
        /// </summary>
        private List<string> mRaisedBuilds = new List<string>();

        /// <summary>
        /// Output groups taken out of the references; their rows are removed from the aip on the
        /// next update.
        /// </summary>
        private HashSet<OutputGroup> mRemovedOutputs = new HashSet<OutputGroup>();

        #endregion

        public AdvInstProjectFileNode(AdvInstProjectNode aRoot, ProjectElement aElement)
            : base(aRoot, aElement)
        {
            // Saving or building the project writes the designer's changes and the current
            // outputs into the aip first.
            aRoot.AdvinstSave += Project_SaveOrBuild;
            // Both handlers are removed again in DisposeBuilds.
            aRoot.AdvinstPrepareBuild += Project_SaveOrBuild;
        }

        #region Properties

        /// <summary>
        /// The first read runs LoadData and so calls the tool; later reads return the same object
        /// until LoadData runs again.
        /// </summary>
        public AIPData Data
        {
            get
            {
                if (mData == null)
                {
                    LoadData();
                }
                return mData;
            }
        }

        public AdvInstProjectOutputsManager OutputsManager
        {
            get
            {
                if (mOutputsManager == null)
                {
                    // Built on first use with the project's DTE; its change events update the
                    // references through OutputsManager_ProjectOutputChanged.
                    mOutputsManager = new AdvInstProjectOutputsManager(Url, ProjectMgr.GetService(typeof(DTE)) as DTE, this);
                    mOutputsManager.ProjectOutputChanged += OutputsManager_ProjectOutputChanged;
                }
                return mOutputsManager;
            }
        }

        public LicenseInfo LicenseInfo
        {
            // Asked of the core on every read; nothing is cached.
            get { return AppContext.AdvInstCore.GetLicenseInfo(Url); }
        }

        public OleServiceProvider.ServiceCreatorCallback ServiceCreator
        {
            // A new callback on each read; CreateServices answers only ProjectItem.
            get { return new OleServiceProvider.ServiceCreatorCallback(CreateServices); }
        }

        #endregion

        #region Events

        public event EventHandler RefreshUIRequest;

        /// <summary>
        /// Raised after a reload or an initial import, so an open pane watches the new Data.
        /// </summary>
        public void OnRefreshUIRequest()
        {
            if (RefreshUIRequest != null)
            {
                RefreshUIRequest(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Aip data

        /// <summary>
        /// Reads product details, builds, files and dialogs from the aip into a new Data object.
        /// </summary>
        public void LoadData()
        {
            // Order matters: the first kProductProperties.GetLength(0) commands are the
            // GetProperty ones, so lCommands[i] below matches row i of the table.
            List<string> lCommands = new List<string>();
            for (int i = 0; i < kProductProperties.GetLength(0); i++)
            {
                lCommands.Add("GetProperty -name " + kProductProperties[i, 1]);
            }
            lCommands.Add(kListBuildsCmd);
            lCommands.Add(kListFilesCmd);
            lCommands.Add(kListDialogsCmd);

            string[] lCommandsArray = lCommands.ToArray();
            // One tool run answers every command; the parsed result maps each command text to its
            // output.
            Dictionary<string, string> lValues = AiUtils.ParseAipData(lCommandsArray,
                AppContext.AdvInstCore.ExecuteBatchCommands(Url, lCommandsArray));

            AIPData lData = new AIPData(Url);
            for (int i = 0; i < kProductProperties.GetLength(0); i++)
            {
                // Sets the AIPData property named in column 0, so each of those names must be a
                // public property of AIPData; a missing result becomes an empty string.
                typeof(AIPData).GetProperty(kProductProperties[i, 0]).SetValue(lData, GetValue(lValues, lCommands[i]));
            }

            // Each build line is name|application folder|shortcut folder; a line with fewer than
            // three fields is skipped.
            foreach (string[] lBuild in GetRows(lValues, kListBuildsCmd, 3))
            {
                lData.Builds.Add(new AIPBuildData(Url, lBuild[0]) { AppDir = lBuild[1], ShortcutDir = lBuild[2] });
            }

            // The launch conditions are listed per build, so they are read once the builds are known.
            if (lData.Builds.Count > 0)
            {
                // One command per build, in Builds order, so command i belongs to build i below.
                string[] lConditionCommands = lData.Builds.Select(b => "ListLaunchConditions -build " + b.BuildName).ToArray();
                Dictionary<string, string> lConditions = AiUtils.ParseAipData(lConditionCommands,
                    AppContext.AdvInstCore.ExecuteBatchCommands(Url, lConditionCommands));
                for (int i = 0; i < lConditionCommands.Length; i++)
                {
                    // Each row is kind|condition; kind OS goes to the OS list and any other kind
                    // to the software list.
                    foreach (string[] lCondition in GetRows(lConditions, lConditionCommands[i], 2))
                    {
                        (lCondition[0] == "OS" ? lData.Builds[i].OSLaunchConditions : lData.Builds[i].SoftLaunchConditions).Add(lCondition[1]);
                    }
                }
            }

            // Six fields: path, name, source path, project id, project name and output group.
            foreach (string[] lFile in GetRows(lValues, kListFilesCmd, 6))
            {
                lData.Files.Add(new FileInfo(false)
                {
                    Path = lFile[0],
                    Name = lFile[1],
                    SourcePath = lFile[2],
                    ProjectId = lFile[3],
                    ProjectName = lFile[4],
                    ProjectOutputGroup = lFile[5]
                });
            }

            // Row is sequence name|dialogs separated by ';'; empty entries are dropped, so "A;;B;"
            // gives A and B.
            foreach (string[] lSequence in GetRows(lValues, kListDialogsCmd, 2))
            {
                lData.InstallDialogs.Add(new DialogsSequence()
                {
                    SequenceName = lSequence[0],
                    DialogsList = new ObservableCollection<string>(lSequence[1].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                });
            }

            // Edits made from now on are the ones written back by UpdateAipFile.
            lData.ContentChanged += (s, e) => mDataModified = true;
            // Cleared because a reload drops any unsaved edits together with the old object.
            mDataModified = false;
            // Assigned only after every tool call has returned; if the tool throws, the previous
            // data stays.
            mData = lData;
        }

        /// <summary>
        /// Writes the changed product details and the referenced project outputs into the aip and
        /// saves it.
        /// </summary>
        public void UpdateAipFile()
        {
            List<string> lCommands = new List<string>();

            // Written only when the designer changed something and data is loaded; then all twelve
            // properties are sent, not only the changed ones.
            if (mDataModified && mData != null)
            {
                for (int i = 0; i < kProductProperties.GetLength(0); i++)
                {
                    string lValue = typeof(AIPData).GetProperty(kProductProperties[i, 0]).GetValue(mData) as string;
                    // A null value goes out as empty text, and Quote doubles quotes: Acme "Pro" is
                    // sent as -value "Acme ""Pro""".
                    lCommands.Add(string.Format("SetProperty -name {0} -value \"{1}\"", kProductProperties[i, 1], Quote(lValue)));
                }
            }

            // Asked on every update, which creates the outputs manager if needed.
            Dictionary<OutputGroup, IEnumerable<string>> lOutputs = OutputsManager.GetOutputsFilesByGroups();
            // The solution path is read only when there is a group to add or remove.
            if (lOutputs.Count > 0 || mRemovedOutputs.Count > 0)
            {
                string lSolution = OutputsManager.AutomationDTE.Solution.FullName;
                foreach (KeyValuePair<OutputGroup, IEnumerable<string>> lGroup in lOutputs)
                {
                    // A group without files keeps the row it has in the aip.
                    if (mRemovedOutputs.Contains(lGroup.Key) || !lGroup.Value.Any())
                        continue;

                    // The group's files are joined with '|' into one argument, and the project
                    // GUID is written in braces ("B" format).
                    lCommands.Add(string.Format("AddVsOutputGroup -solution \"{0}\" -project_id \"{1}\" -project_name \"{2}\" -output_group \"{3}\" -outputs \"{4}\"",
                        Quote(lSolution), lGroup.Key.ProjectGuid.ToString("B"), Quote(lGroup.Key.ProjectName), Quote(lGroup.Key.OutputGroupId),
                        Quote(string.Join("|", lGroup.Value))));
                }
                // Removals follow the additions in the same batch; a removed group was skipped
                // above, so it is never both added and removed.
                foreach (OutputGroup lGroup in mRemovedOutputs)
                {
                    lCommands.Add(string.Format("RemVsOutputGroup -solution \"{0}\" -project_id \"{1}\" -output_group \"{2}\"",
                        Quote(lSolution), lGroup.ProjectGuid.ToString("B"), Quote(lGroup.OutputGroupId)));
                }
            }

            // Nothing to write: the tool is not run and the aip is not saved.
            if (lCommands.Count == 0)
                return;

            // Save comes last, so the aip is saved only after every edit in the batch has run.
            lCommands.Add("Save");
            AppContext.AdvInstCore.ExecuteBatchCommands(Url, lCommands.ToArray());
            // Cleared only after the batch returns; a tool failure throws first and leaves both
            // the flag and the removals for the next attempt.
            mDataModified = false;
            mRemovedOutputs.Clear();
        }

        /// <summary>
        /// Opens the aip in the tool at the given designer view.
        /// </summary>
        public void EditInAI(string aView, bool aSaveFirst)
        {
            // Saving first lets the tool open the aip with the designer's pending edits.
            if (aSaveFirst)
            {
                UpdateAipFile();
            }
            AppContext.AdvInstCore.EditInAI(Url, aView);
        }

        /// <summary>
        /// First open of a new project: the primary output of every solution project is imported.
        /// </summary>
        public void PerformInitialImport()
        {
            // Projects the outputs manager ignores are skipped; every other project gets a
            // reference whose OutputsToImport includes the primary output group.
            foreach (Project lProject in AdvInstAutomationUtil.GetAllProjects(OutputsManager.AutomationDTE))
            {
                if (OutputsManager.ShouldIgnoreProject(lProject))
                    continue;

                AddOutputGroup(AdvInstAutomationUtil.GetProjectGuid(ProjectMgr.Site, lProject).ToString("B"),
                               AdvInstProjectOutputsManager.kOutputGrpPrimary);
            }
            UpdateAipFile();

            // An open designer shows the imported outputs too.
            LoadData();
            OnRefreshUIRequest();
        }

        #endregion

        #region Builds

        /// <summary>
        /// Tells the project node which builds appeared in or left the aip since the last call.
        /// </summary>
        public void UpdateBuildConfigs()
        {
            AdvInstProjectNode lProject = (AdvInstProjectNode)ProjectMgr;
            List<string> lBuilds = Data.Builds.Select(b => b.BuildName).ToList();

            // Set difference both ways: with raised A,B and aip builds B,C, A is removed and C is
            // added. ToList copies each difference first because the loops change mRaisedBuilds.
            foreach (string lBuild in mRaisedBuilds.Except(lBuilds).ToList())
            {
                mRaisedBuilds.Remove(lBuild);
                lProject.RemoveAipBuildEventHandler(this, new AipBuildEventArgs() { BuildName = lBuild });
            }
            foreach (string lBuild in lBuilds.Except(mRaisedBuilds).ToList())
            {
                mRaisedBuilds.Add(lBuild);
                lProject.AddAipBuildEventHandler(this, new AipBuildEventArgs() { BuildName = lBuild });
            }
        }

        /// <summary>
        /// Withdraws every build this aip raised, when it leaves the project; the project's saves
        /// and builds no longer write it.
        /// </summary>
        public void DisposeBuilds()
        {
            AdvInstProjectNode lProject = (AdvInstProjectNode)ProjectMgr;
            lProject.AdvinstSave -= Project_SaveOrBuild;
            lProject.AdvinstPrepareBuild -= Project_SaveOrBuild;
            foreach (string lBuild in mRaisedBuilds)
            {
                lProject.RemoveAipBuildEventHandler(this, new AipBuildEventArgs() { BuildName = lBuild });
            }
            mRaisedBuilds.Clear();
        }

        #endregion

        #region IAiReferencedOutputsProvider

        public List<OutputGroup> GetReferencedOutputs()
        {
            List<OutputGroup> lOutputs = new List<OutputGroup>();
            // Only installer references with OutputsToImport count; each listed output becomes one
            // group carrying the referenced project's current name.
            foreach (AdvinstProjectReferenceNode lReference in GetReferences().OfType<AdvinstProjectReferenceNode>())
            {
                if (!lReference.HasOutputsToImport())
                    continue;

                foreach (string lOutput in lReference.GetOutputs())
                {
                    lOutputs.Add(new OutputGroup(lReference.ReferencedProjectGuid, lReference.ReferencedProjectName, lOutput));
                }
            }
            return lOutputs;
        }

        public void AddOutputGroup(string aProjectGuid, string aOutputGroup)
        {
            // The string must be a valid GUID; new Guid throws on a malformed one.
            Project lProject = AdvInstAutomationUtil.FindProjectByGuid(ProjectMgr.Site, new Guid(aProjectGuid));
            AdvinstReferenceContainerNode lContainer = ProjectMgr.GetReferenceContainer() as AdvinstReferenceContainerNode;
            // Nothing is recorded when the project is not in the solution or there is no installer
            // reference container.
            if (lProject == null || lContainer == null)
                return;

            // An existing reference to the project is reused; otherwise a new one is added.
            AdvinstProjectReferenceNode lReference = lContainer.FindAdvinstReference(lProject) ?? lContainer.AddAdvinstReference(lProject);
            if (lReference != null)
            {
                lReference.AddOutputToImport(aOutputGroup);
                // Adding a group again cancels its pending removal; OutputGroup equality ignores
                // the name, so this matches even after a rename.
                mRemovedOutputs.Remove(new OutputGroup(new Guid(aProjectGuid), lProject.Name, aOutputGroup));
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Answers the outputs manager for AdvInstVshPropsSet.OutputsManager.
        /// </summary>
        public override object GetProperty(int propId)
        {
            if (propId == (int)AdvInstVshPropsSet.OutputsManager)
            {
                return OutputsManager;
            }
            return base.GetProperty(propId);
        }

        #endregion

        #region Private methods

        private void Project_SaveOrBuild(object sender, EventArgs e)
        {
            UpdateAipFile();
        }

        /// <summary>
        /// The outputs window reports each chosen or cleared output group of a project.
        /// </summary>
        private void OutputsManager_ProjectOutputChanged(object sender, AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs e)
        {
            Guid lProjectGuid = AdvInstAutomationUtil.GetProjectGuid(ProjectMgr.Site, e.Project);
            // An added output goes through AddOutputGroup; a removed one is taken from every
            // matching reference and queued for RemVsOutputGroup.
            if (e.Reason == ChangeReason.ProjectOutputAdded)
            {
                AddOutputGroup(lProjectGuid.ToString("B"), e.OutputName);
            }
            else if (e.Reason == ChangeReason.ProjectOutputRemoved)
            {
                foreach (AdvinstProjectReferenceNode lReference in GetReferences().OfType<AdvinstProjectReferenceNode>())
                {
                    if (lReference.ReferencedProjectGuid == lProjectGuid && lReference.HasOutputsToImport() &&
                        lReference.GetOutputs().Contains(e.OutputName))
                    {
                        lReference.RemoveOutputToImport(e.OutputName);
                        // A HashSet, so a group removed twice is queued once.
                        mRemovedOutputs.Add(new OutputGroup(lProjectGuid, e.Project.Name, e.OutputName));
                    }
                }
            }
        }

        private IEnumerable<ReferenceNode> GetReferences()
        {
            ReferenceContainerNode lContainer = ProjectMgr.GetReferenceContainer() as ReferenceContainerNode;
            // Without a container the callers loop over nothing.
            return (lContainer == null) ? Enumerable.Empty<ReferenceNode>() : lContainer.EnumReferences();
        }

        private object CreateServices(Type aServiceType)
        {
            // Only ProjectItem requests get the node's automation object; any other service type
            // gets null.
            return (typeof(ProjectItem) == aServiceType) ? GetAutomationObject() : null;
        }

        private static string GetValue(Dictionary<string, string> aValues, string aCommand)
        {
            string lValue;
            // A missing result reads as empty text, which GetRows turns into no rows.
            return aValues.TryGetValue(aCommand, out lValue) ? lValue : string.Empty;
        }

        /// <summary>
        /// Splits a list result into its lines and each line into aColumns fields separated by '|'.
        /// </summary>
        private static IEnumerable<string[]> GetRows(Dictionary<string, string> aValues, string aCommand, int aColumns)
        {
            foreach (string lLine in GetValue(aValues, aCommand).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // At most aColumns fields, so extra '|' stay in the last one: with 2 columns
                // "OS|a|b" gives OS and "a|b", while "OS" alone is dropped.
                string[] lFields = lLine.Split(new char[] { '|' }, aColumns);
                if (lFields.Length == aColumns)
                {
                    yield return lFields;
                }
            }
        }

        private static string Quote(string aValue)
        {
            // Doubles each quote so the value fits inside a quoted argument; null becomes empty
            // text.
            return (aValue ?? string.Empty).Replace("\"", "\"\"");
        }

        #endregion
    }
}
