//----------------------------------------------------------------------------
// Interface to Outputs Management
//----------------------------------------------------------------------------
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstExtUtils.AICommands;
using VCProjectEngine = Microsoft.VisualStudio.VCProjectEngine;

using VSLangProj;

using EnvDTE;

namespace Selbedex.AdvInstExtUtils
{
    #region AdvInstProjectOutputsManager
    /// <summary>
    /// Keeps two sets of (project GUID, output group) entries: outputs queued for addition to the
    /// .aip file in mFileName and outputs queued for removal. Solution change events and the
    /// external tool's project list update these sets. GetUpdateOutputsInAipCommands and
    /// UpdateOutputsInAip turn them into command lines. Projects are matched to GUIDs through the
    /// DTE object and the IVsSolution service.
    /// </summary>
    public class AdvInstProjectOutputsManager
    {
        /// <summary>
        /// GUIDs for project type
        /// </summary>
        public static readonly Guid kVdprojProjectType = new Guid("54435603-DBB4-11D2-8724-00A0C9A8B90C");
        public static readonly Guid kIsprojProjectType = new Guid("FBB4BD86-BF63-432A-A6FB-6CF3A1288F83");
        public static readonly Guid kWixprojProjectType = new Guid("930C7802-8A8C-48F9-8165-68863BccD9DD");

        /// <summary>
        /// These output group names are handled by GetOutputFiles itself: references and the
        /// primary output path are computed directly, and any other name is looked up as a DTE
        /// output group.
        /// </summary>
        public static string kOutputGrpReferences = "References";
        public static string kOutputGrpPrimary = "PrimaryOutput";

        /// <summary>
        /// Compared by plain, case-sensitive string equality against Project.Kind in
        /// GetProjectReferences and GetPrimaryOutput to pick the VCProject branch, so the value
        /// must keep its braces and letter case.
        /// </summary>
        public static string kVCProjKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";

        /// <summary>
        /// Static, so it is shared by every instance: rebuilds started from different managers'
        /// completion callbacks are serialized with each other too.
        /// </summary>
        private static object kInitOutputsLock = new Object();

        /// <summary>
        /// Path passed to the external tool as the target of both /edit and /execute.
        /// </summary>
        private string mFileName;
        /// <summary>
        /// May be null; then changes to the sets are still recorded, but nothing is marked dirty.
        /// </summary>
        private IAiProjectManager mProjectManager;

        #region CanImportProject
        /// <summary>
        /// Resolves the hierarchy's project kind GUID and defers to the Guid overload.
        /// </summary>
        public static bool CanImportProject(IVsHierarchy aProjHierachy)
        {
            return CanImportProject(AdvInstAutomationUtil.GetProjectKind(aProjHierachy));
        }
        #endregion


        #region CanImportProject
        /// <summary>
        /// True only for the three setup project kinds above; ShouldIgnoreProject uses it, so true
        /// here means the project is excluded from tracking. Example: kWixprojProjectType gives
        /// true, Guid.Empty gives false.
        /// </summary>
        public static bool CanImportProject(Guid aProjectType)
        {
            List<Guid> lProjectTypes = new List<Guid>() { kVdprojProjectType, kIsprojProjectType, kWixprojProjectType };
            return lProjectTypes.Contains(aProjectType);
        }
        #endregion

        #region ProjectOutputChanged
        /// <summary>
        /// The constructor subscribes ProjectOutputChangedDefaultHandler first, so the default
        /// bookkeeping runs before any handler added later.
        /// </summary>
        public event ProjectOutputChangedDelegate ProjectOutputChanged;
        #endregion


        #region NotifyProjectChanged
        /// <summary>
        /// Entry point for change notifications. Events for projects that ShouldIgnoreProject
        /// rejects are dropped before any handler sees them, including the default one.
        /// </summary>
        public void NotifyProjectChanged(object sender, ProjectOutputChangeEventArgs e)
        {
            if (ProjectOutputChanged != null && !ShouldIgnoreProject(e.Project))
                ProjectOutputChanged(sender, e);
        }
        #endregion


        #region ProjectOutputChangedDefaultHandler
        /// <summary>
        /// Moves (project, group) entries between the two sets for each reason and marks the
        /// project dirty when any Add, Remove or RenameProject call reports at least one changed
        /// entry. ProjectsBuild has no case and leaves everything unchanged.
        /// </summary>
        private void ProjectOutputChangedDefaultHandler(object sender, ProjectOutputChangeEventArgs e)
        {
            bool lDirty = false;

            switch (e.Reason)
            {
                case ProjectOutputChangeEventArgs.ChangeReason.ProjectRemoved:
                    //mark all outputs that need removing as to be added/removed
                    Guid lProjGuid = GetProjectGuid(e.Project);
                    // Every entry for the project is dropped from both sets, then a single removal
                    // with group "*" is queued, so a removed project later yields one
                    // RemVsOutputGroup command with "*" as its output group.
                    lDirty |= OutputsToAdd.Remove(lProjGuid) > 0;
                    lDirty |= OutputsToRemove.Remove(lProjGuid) > 0;
                    lDirty |= OutputsToRemove.Add(lProjGuid, e.Project.UniqueName, e.Project.Name, "*") > 0;
                break;

                case ProjectOutputChangeEventArgs.ChangeReason.ProjectAdded:
                    // Only the primary output is queued for a newly added project; other groups
                    // need a ProjectOutputAdded event or AddOutputGroupToAip.
                    lDirty |= OutputsToAdd.Add(GetProjectGuid(e.Project), e.Project.UniqueName, e.Project.Name, kOutputGrpPrimary) > 0;
                break;


                case ProjectOutputChangeEventArgs.ChangeReason.ProjectRenamed:
                    // Only OutputsToAdd is renamed. Removal commands are built from the GUID and
                    // group alone, so old names left in OutputsToRemove never reach a command.
                    lDirty |= OutputsToAdd.RenameProject(GetProjectGuid(e.Project), e.Project.UniqueName, e.Project.Name) > 0;
                break;


                case ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputAdded:
                    // Adding cancels a pending removal of the same group, so the pair ends up only
                    // in OutputsToAdd.
                    lDirty |= OutputsToAdd.Add(GetProjectGuid(e.Project), e.Project.UniqueName, e.Project.Name, e.OutputName) > 0;
                    lDirty |= OutputsToRemove.Remove(GetProjectGuid(e.Project), e.OutputName) > 0;
                break;


                case ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputRemoved:
                    // Mirror of the added case: the pair ends up only in OutputsToRemove.
                    lDirty |= OutputsToRemove.Add(GetProjectGuid(e.Project), e.Project.UniqueName, e.Project.Name, e.OutputName) > 0;
                    lDirty |= OutputsToAdd.Remove(GetProjectGuid(e.Project), e.OutputName) > 0;
                break;
            }

            // The |= steps keep lDirty true once any step changed something, even if a later step
            // returned 0.
            if (lDirty && mProjectManager != null)
                mProjectManager.SetProjectDirty(true);
        }
        #endregion


        #region AdvInstProjectOutputsManager
        /// <summary>
        /// Both sets start empty; fill them with InitializeOutputsToAdd or
        /// InitializeOutputsToAddFromAip before building commands.
        /// </summary>
        public AdvInstProjectOutputsManager(string aAipFile, DTE aAutomationObj, IAiProjectManager aProjectManager)
        {
            mFileName = aAipFile;
            mProjectManager = aProjectManager;

            AutomationDTE = aAutomationObj;    
            OutputsToRemove = new OutputTuples();
            OutputsToAdd = new OutputTuples();

            ProjectOutputChanged += new ProjectOutputChangedDelegate(ProjectOutputChangedDefaultHandler);
        }
        #endregion
        
        #region AutomationDTE
        /// <summary>
        /// GetProjectGuid and GetProjectWithGuid also cast this object to the OLE service provider
        /// to reach IVsSolution.
        /// </summary>
        public EnvDTE.DTE AutomationDTE { get; private set; }
        #endregion

        #region OutputsToAdd
        /// <summary>
        /// Callers can replace the sets through the public setters; the handler and the command
        /// builders always read the current property value.
        /// </summary>
        public OutputTuples OutputsToAdd { get; set; }
        #endregion

        #region OutputsToRemove
        public OutputTuples OutputsToRemove { get; set; }
        #endregion

        #region InitializeOutputsToAdd
        /// <summary>
        /// Queues the primary output of every project that is not ignored, keeping existing
        /// entries. Add skips duplicates, so a second call adds nothing new. Returns the same
        /// OutputsToAdd instance.
        /// </summary>
        public OutputTuples InitializeOutputsToAdd()
        {
            foreach (Project vsProject in AdvInstAutomationUtil.GetAllProjects(AutomationDTE))
            {
                if (ShouldIgnoreProject(vsProject))
                    continue;

                OutputsToAdd.Add(GetProjectGuid(vsProject), vsProject.UniqueName, vsProject.Name, kOutputGrpPrimary);
            }
            return OutputsToAdd;
        }
        #endregion
        
        #region InitializeOutputsToAddFromAip
        /// <summary>
        /// Asks the external tool for the projects and output groups already recorded in the .aip
        /// file. Both sets are replaced with that list in the ExecuteCompleted handler, not in this
        /// method. Only building and starting the command sit inside this try.
        /// </summary>
        public void InitializeOutputsToAddFromAip()
        {
            try
            {

                // Runs /edit on the project file with ListVsProjects and the open solution's full
                // path; the handler reads the reply from listCommand.Output.
                string lAicSrc = String.Format("/edit \"{0}\" /ListVsProjects -solution \"{1}\"", mFileName, AutomationDTE.Solution.FullName);
                Execute listCommand = new Execute(lAicSrc, AICmndBase.ApplicationType.Com, false);
                listCommand.ExecuteCompleted += (source, args) =>
                {
                    // The completion callback can run while other code uses the sets. The lock
                    // serializes this rebuild, which clears both sets and refills them from the
                    // tool's list, and is released even when the output or a project lookup throws.
                    lock (kInitOutputsLock)
                    {
                        // Clear also empties the rename history kept inside each set, so
                        // GetPreviousProjectInfo returns null afterwards.
                        OutputsToAdd.Clear();
                        OutputsToRemove.Clear();
                        // The reply must be XML with a VsProjects root and Project children; the
                        // ProjectGuid and OutputGroup attributes of each child are optional.
                        XDocument lXmlDoc = XDocument.Parse(listCommand.Output);

                        foreach (XElement lProj in lXmlDoc.Element("VsProjects").Elements("Project"))
                        {
                            XAttribute lAttrGuid = lProj.Attribute("ProjectGuid");
                            XAttribute lAttrOutput = lProj.Attribute("OutputGroup");

                            // A missing ProjectGuid becomes Guid.Empty and a missing OutputGroup
                            // becomes the empty string. AddOutputGroupToAip then resolves the GUID
                            // in the solution and skips it if no project comes back.
                            AddOutputGroupToAip((lAttrGuid != null) ? (new Guid(lAttrGuid.Value)) : (Guid.Empty),
                                                (lAttrOutput != null) ? lAttrOutput.Value : string.Empty
                                                );
                        }
                    }
                };
                listCommand.Start();
                
            }
            catch (Exception ex)
            {
            }

        }
        #endregion

        #region ShouldIgnoreProject
        /// <summary>
        /// Returns true for projects that are not tracked: null, the package's own project kind,
        /// importable setup kinds, or projects without a configuration manager. Any exception while
        /// reading the project also counts as ignored, so this method does not throw.
        /// </summary>
        public bool ShouldIgnoreProject(Project aProject)
        {
            try
            {
                if (aProject == null)
                    return true;

                // Kind is compared case-insensitively against the braced "B" form of the factory
                // GUID.
                if (String.Compare(aProject.Kind, GuidList.guidAdvInstProjectFactory.ToString("B"),true) == 0)
                    return true;

                // new Guid throws FormatException when Kind is not a GUID string; the catch below
                // turns that into an ignored project.
                if (CanImportProject(new Guid(aProject.Kind)))
                    return true;

                //projects without configuration manager (ex: SetupProjects) must be ignored
                if (aProject.ConfigurationManager == null)
                    return true;
            }
            catch (Exception ex)
            {
                //if it's not a known project type, that means that one or more calls on "aProject" threw the exception
                // we will ignore this project further
                return true;
            }
            return false;
        }
        #endregion
        
	    #region GetUpdateOutputsInAip
        /// <summary>
        /// Produces the commands in order: one AddVsOutputGroup for each queued addition that
        /// resolves to files, then one RemVsOutputGroup for each queued removal. Throws
        /// ApplicationException when the sets share an entry.
        /// </summary>
        public List<string> GetUpdateOutputsInAipCommands()
        {            
            try
            {
                // OutputTuple defines no equality of its own, so Intersect compares instances by
                // reference and finds the same object held in both sets.
                if (OutputsToAdd.Intersect(OutputsToRemove).Count() != 0)
                    throw new ApplicationException("Output group found in both \"ToAdd\" and \"ToRemove\" groups.");

                List<string> lAicOutputCmds = new List<string>();
                List<Project> lProjects = AdvInstAutomationUtil.GetAllProjects(AutomationDTE);
                foreach (OutputTuple lTplProject in OutputsToAdd)
                {
                    // Matched by unique name; entries whose project has left the solution, or is
                    // ignored, produce no command.
                    Project lProject = lProjects.Find(x => x.UniqueName == lTplProject.ProjectUniqueName);
                    if (lProject == null || ShouldIgnoreProject(lProject))
                        continue;

                    string lOutputGroup = lTplProject.OutputGroup;
                    try
                    {
                        // Files are resolved for the active configuration and platform at the time
                        // the commands are built.
                        Configuration lConfig = lProject.ConfigurationManager.ActiveConfiguration;
                        string lOutputs = SerializeOutputs(
                                                    GetOutputFiles(lProject, lConfig.ConfigurationName, lConfig.PlatformName, lOutputGroup));
                        // A group that yields no files produces no command. Example: "a.exe" plus
                        // an app.config serializes to "a.exe|a.exe.config" in -outputs.
                        if (!string.IsNullOrEmpty(lOutputs))
                            lAicOutputCmds.Add(String.Format("AddVsOutputGroup -solution \"{0}\" -project_id \"{1}\" -project_name \"{2}\" -output_group \"{3}\" -outputs \"{4}\"",
                                AutomationDTE.Solution.FullName, lTplProject.ProjectGuid.ToString("B"), lTplProject.ProjectFriendlyName, lTplProject.OutputGroup,lOutputs));
                    }
                    //possible trown during properties access
                    catch (ArgumentException)
                    {}
                }

                // Removals need no project lookup: the braced GUID and the group are enough,
                // including "*" for a removed project.
                foreach (OutputTuple lTplProject in OutputsToRemove)
                    lAicOutputCmds.Add(String.Format("RemVsOutputGroup -solution \"{0}\" -project_id \"{1}\" -output_group \"{2}\"",
                        AutomationDTE.Solution.FullName, lTplProject.ProjectGuid.ToString("B"), lTplProject.OutputGroup));

                return lAicOutputCmds;
            }
            catch (Exception)
            {
                // Rethrows unchanged, so the ApplicationException above reaches the caller with
                // its stack.
                throw;
            }
        }
        #endregion


        #region UpdateOutputsInAip
        /// <summary>
        /// Writes the commands plus a Save step to a temporary command file and returns an
        /// unstarted Execute for the caller to run. Returns null when there are no commands or when
        /// building them throws, including the shared-entry conflict.
        /// </summary>
        public Execute UpdateOutputsInAip()
        {
            try
            {
                List<string> lAicOutputCmds = GetUpdateOutputsInAipCommands();
                        
                if (lAicOutputCmds.Count > 0)
                {
                    //require IsDirty == true for the AIP to register as modified, even if only outputs changed
                    lAicOutputCmds.Add("Save -onlyModified");

                    string lAicFilePath = AiUtils.CreateAicFile(lAicOutputCmds.ToArray());

                    //create execute command
                    string lAicSrc = String.Format("/execute \"{0}\" \"{1}\"", mFileName, lAicFilePath);
                    Execute lAicCmd = new Execute(lAicSrc, AICmndBase.ApplicationType.Com, false);
                    lAicCmd.Tag = lAicFilePath;     //caller is responsible for deleting these temp files

                    return lAicCmd;
                }
            }
            catch (Exception)
            {}

            return null;        //nothing to execute             
        }
        #endregion
	    

        #region GetProjectGuid
        /// <summary>
        /// Looks up the project's hierarchy by unique name through IVsSolution and reads its
        /// project ID GUID from the root item. Returns Guid.Empty when no hierarchy is found; a
        /// failing property read throws through ThrowOnFailure.
        /// </summary>
        public Guid GetProjectGuid(Project aProject)
        {
            IServiceProvider lServiceProvider = new ServiceProvider(AutomationDTE as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);
            IVsSolution lSlnServices = lServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            IVsHierarchy lHierarchy;
            lSlnServices.GetProjectOfUniqueName(aProject.UniqueName, out lHierarchy);
            Guid lGuid;
            if (lHierarchy != null)
            {
                ErrorHandler.ThrowOnFailure(lHierarchy.GetGuidProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out lGuid));
                return lGuid;
            }
            else
            {
                return System.Guid.Empty;
            } 
        }
        #endregion
        

        #region GetProjectWithGuid
        /// <summary>
        /// Reverse of GetProjectGuid: goes from a GUID to the hierarchy and on to the DTE project.
        /// A failing result from the conversion is thrown as an exception by ThrowOnFailure.
        /// </summary>
        private Project GetProjectWithGuid(Guid aGuid)
        {
            IServiceProvider lServiceProvider = new ServiceProvider(AutomationDTE as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);
            IVsSolution lSlnServices = lServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;

            IVsHierarchy lHierarchy;
            Project lProject;
            lSlnServices.GetProjectOfGuid(ref aGuid, out lHierarchy);
            ErrorHandler.ThrowOnFailure(AdvInstAutomationUtil.GetProjectFromIVsHierarchy(lHierarchy, out lProject));
            return lProject;
        }
        #endregion
        

        #region GetProjectReferences
        /// <summary>
        /// Returns the paths of the project's references: VC references when Kind equals
        /// kVCProjKind, otherwise VSLangProj references. A project whose Object is neither type
        /// gives an empty list, and references with empty paths are skipped.
        /// </summary>
        public List<string> GetProjectReferences(EnvDTE.Project aProject)
        {
            if (aProject == null)
                return Enumerable.Empty<string>().ToList();

            #region C/C++-project

            if (aProject.Kind == kVCProjKind)                            // c++ project
            {
                VCProjectEngine.VCProject lVcProject = aProject.Object as VCProjectEngine.VCProject;
                if (lVcProject == null)
                    return Enumerable.Empty<string>().ToList();
                else
                {
                    var lResult = new List<string>();
                    foreach (VCProjectEngine.VCReference lVcProjRef in lVcProject.VCReferences)
                    {
                        if (!String.IsNullOrEmpty(lVcProjRef.FullPath))
                            lResult.Add(lVcProjRef.FullPath);
                    }                    
                    return lResult;
                }
            }
            #endregion

            #region C#/VBNET

            //C# projs implement an Object that comforms to VSProject interface
            //($\C# 2010$\Microsoft.VisualStudio.VCSharpProject.targets)
            var lCsProject = aProject.Object as VSLangProj.VSProject;
            if (lCsProject == null)
                return Enumerable.Empty<string>().ToList();
            else
            {
                var lResult = new List<string>();
                foreach (VSLangProj.Reference lProjectRef in lCsProject.References)
                {
                    if (!string.IsNullOrEmpty(lProjectRef.Path))
                        lResult.Add(lProjectRef.Path);
                }            
                return lResult;
            }
            #endregion
        }
        #endregion


        #region GetOutputFiles
        /// <summary>
        /// Returns a list with the output files in the specified output group
        /// </summary>
        /// <exception cref="System.ArgumentException">When project is missing outputs</exception>
        public List<string> GetOutputFiles(Project aProject, string aConfiguration, string aPlatform, string aOutputGroup)
        {            
            if (aProject == null)
                return Enumerable.Empty<string>().ToList();

            // Group names are matched with case-sensitive Equals, so "primaryoutput" falls through
            // to the DTE output group lookup below.
            if (aOutputGroup.Equals(kOutputGrpReferences))
                return GetProjectReferences(aProject);

            else if (aOutputGroup.Equals(kOutputGrpPrimary))
                return GetPrimaryOutput(aProject, aConfiguration, aPlatform);

            else
            {
                // Name lookups here and on the output groups can throw ArgumentException;
                // GetUpdateOutputsInAipCommands catches it per project and skips that entry.
                Configuration lProjectConfig = aProject.ConfigurationManager.Item(aConfiguration, aPlatform);  // dispid=10003
                if (lProjectConfig == null)
                    return Enumerable.Empty<string>().ToList();
                else
                {                    
                    OutputGroup lOutputGroup =  lProjectConfig.OutputGroups.Item(aOutputGroup);                    
                    var lResult = new List<string>();
                    foreach (string lOutputUri in (Array)lOutputGroup.FileURLs)
                    {
                        Uri lUriFile = new Uri(lOutputUri);
                        if (!string.IsNullOrEmpty(lUriFile.LocalPath))
                        {
                            lResult.Add(lUriFile.LocalPath);
                        }
                    }
                    return lResult;
                }
            }
        }
        #endregion
        
        #region GetPrimaryOutput
        /// <exception cref="System.ArgumentException">When project is missing outputs</exception>
        public List<string> GetPrimaryOutput(Project aProject, string aConfiguration, string aPlatform)
        {            
            if (aProject == null)
                return Enumerable.Empty<string>().ToList();

            else if (aProject.Kind == kVCProjKind)     // c++ project            
            {                           
                // For VC projects, the configuration is chosen by aConfiguration alone, and
                // aPlatform is not passed in this branch.
                VCProjectEngine.VCProject lVCProject = aProject.Object as VCProjectEngine.VCProject;
                if (lVCProject == null)
                    return Enumerable.Empty<string>().ToList();

                //property Configurations implements IVCCollection member; defined by interface Item, Count, GetEnumerator
                VCProjectEngine.IVCCollection lVCProjConfigs = lVCProject.Configurations;                
                if (lVCProjConfigs == null)
                    return Enumerable.Empty<string>().ToList();
                VCProjectEngine.VCConfiguration lVCProjConfiguration = lVCProjConfigs.Item(aConfiguration);            
                if (lVCProjConfiguration == null)
                    return Enumerable.Empty<string>().ToList();
                
                // The configuration's PrimaryOutput is returned as the single element.
                return new List<string>() { lVCProjConfiguration.PrimaryOutput};
                
            } 
            //proc is _CommonProject generic and outside solutions folder
            else                                                                    
            {                
                // For other projects, the path is built from three properties, and an
                // ArgumentException from a missing property yields an empty list.
                Configuration lConfig = aProject.ConfigurationManager.Item(aConfiguration, aPlatform);
                if (lConfig == null)
                    return Enumerable.Empty<string>().ToList();
                
                string lOutPrimary = string.Empty;
                try
                {
                    //get paths to nodes
                    string lProjPath = aProject.Properties.Item("FullPath").Value as string;
                    string lOutputPath = lConfig.Properties.Item("OutputPath").Value as string;

                    //this proj property represents the output file name configured in Project Properties
                    string lOutputFileName = aProject.Properties.Item("OutputFileName").Value as string;

                    // Example: project path "C:\p\", OutputPath "bin\Debug\" and name "a.dll" give
                    // "C:\p\bin\Debug\a.dll". A null property value makes Path.Combine throw
                    // ArgumentNullException, which is an ArgumentException, so it also lands in
                    // the catch.
                    lOutPrimary = System.IO.Path.Combine(lProjPath, lOutputPath, lOutputFileName);
                }
                catch (ArgumentException)
                {
                    return Enumerable.Empty<string>().ToList();
                }                
                var lResult = new List<string>();
                lResult.Add(lOutPrimary);

                //if a .net proj has an app.config, we need additional processing
                try
                {
                    // The result is discarded, so the lookup serves only as an existence test. Its
                    // ArgumentException skips the config path; when the item exists, "a.exe" adds
                    // "a.exe.config".
                    aProject.ProjectItems.Item("app.config");
                    lResult.Add(lOutPrimary + ".config");
                }
                catch (ArgumentException)
                { }

                return lResult;
            }            
            
        }
        #endregion        

        #region SerializeOutputs
        // output paths are delimited using the following: | (1 ch)
        string SerializeOutputs(List<string> aOutputs)
        {
            // Joins the paths with "|" and no trailing delimiter: ["a.dll","b.dll"] gives
            // "a.dll|b.dll", and an empty list gives "", which the caller treats as no command.
            StringBuilder lOutputsList = new StringBuilder();
            foreach (string lFile in aOutputs)
            {
                if (lOutputsList.Length > 0)
                    lOutputsList.Append("|");

                lOutputsList.Append(lFile);
            }
            return lOutputsList.ToString();
        }
        #endregion

        #region ListProjectsOutputGroups
        /// <summary>
        /// Builds a tab-indented text listing for every project with a configuration manager: the
        /// primary output for the active configuration, then each output group with its raw file
        /// URLs. Unlike the command builder, it does not filter with ShouldIgnoreProject.
        /// </summary>
        public string ListProjectsOutputGroups()
        {            
            string lProjectsInfo = string.Empty;
            foreach (Project lProject in AdvInstAutomationUtil.GetAllProjects(AutomationDTE))
            {
                //projects without configuration manager (ex: SetupProjects) have no outputs to list
                if (lProject.ConfigurationManager == null)
                    continue;

                lProjectsInfo += "Project: " + lProject.Name + "\n";
                Configuration lConfig = lProject.ConfigurationManager.ActiveConfiguration;
                
                // FirstOrDefault gives null for an empty list, and the concatenation turns that
                // into an empty string.
                lProjectsInfo += "\tPrimary Output: " + GetPrimaryOutput(lProject, lConfig.ConfigurationName, lConfig.PlatformName).FirstOrDefault() + "\n";

                foreach (OutputGroup lOutput in lConfig.OutputGroups)
                {                    
                    lProjectsInfo += "\t\tOutput Group: " + lOutput.CanonicalName + "\n";
                    foreach (string lFile in (Array)lOutput.FileURLs)
                    {
                        lProjectsInfo += "\t\t\tFile: " + lFile + "\n";
                    }
                }                                
            }
            return (lProjectsInfo);
        }
        #endregion
        
        #region AddOutputGroupToAip
        /// <summary>
        /// Queues a group for addition and cancels any pending removal of it. Does nothing when the
        /// GUID resolves to no project; a pair that is already queued is not duplicated.
        /// </summary>
        public void AddOutputGroupToAip(Guid aProjectGuid, string aOutputGroup)
        {
            Project lProject = GetProjectWithGuid(aProjectGuid);
            if (lProject == null)
                return;     //should not happen
            OutputsToAdd.Add(aProjectGuid, lProject.UniqueName, lProject.Name, aOutputGroup);
            OutputsToRemove.Remove(aProjectGuid, aOutputGroup);
        }
        #endregion
        

        #region RemvoveOutputGroupFromAip
        /// <summary>
        /// Mirror of AddOutputGroupToAip: queues the removal and cancels any pending addition.
        /// </summary>
        public void RemvoveOutputGroupFromAip(Guid aProjectGuid, string aOutputGroup)
        {
            Project lProject = GetProjectWithGuid(aProjectGuid);
            if (lProject == null)
                return;     //should not happen
            OutputsToRemove.Add(aProjectGuid, lProject.UniqueName, lProject.Name, aOutputGroup);
            OutputsToAdd.Remove(aProjectGuid, aOutputGroup);
        }
        #endregion

        #region OutputTuples
        /// <summary>
        /// Ordered list of entries kept unique per (project GUID, output group) by Add. Add, Remove
        /// and RenameProject return counts that the default handler uses to decide whether the
        /// project is dirty. Also keeps a per-project snapshot taken before a rename.
        /// </summary>
        public sealed class OutputTuples : IEnumerable<OutputTuple>
        {
            List<OutputTuple> Tuples;


            /// <summary>
            /// One copy per project GUID, taken just before the latest rename. When a project has
            /// several entries, the last one renamed overwrites the others; Clear empties it.
            /// </summary>
            System.Collections.Generic.Dictionary<Guid, OutputTuple> mTupleHistory = new System.Collections.Generic.Dictionary<Guid, OutputTuple>();


            #region OutputTuples
            public OutputTuples()
            {
                Tuples = new List<OutputTuple>();
            }        
            #endregion
            

            #region IEnumerable<OutputTuple> Members
            public IEnumerator<OutputTuple> GetEnumerator()
            {
                return Tuples.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion


            #region Add
            /// <summary>
            /// Returns 1 when the entry is added and 0 when the pair already exists. Names are
            /// stored only on the first add, so a duplicate call with new names leaves the old
            /// ones.
            /// </summary>
            public int Add(Guid aProjectGuid, string aProjUniqueName, string aProjFriendlyName, string aProjectOutputGroup)
            {
                OutputTuple lExistingTuple = Tuples.Find(x => x.ProjectGuid == aProjectGuid && x.OutputGroup == aProjectOutputGroup);
                if (lExistingTuple == null)
                {
                    Tuples.Add(new OutputTuple(aProjectGuid, aProjUniqueName, aProjFriendlyName, aProjectOutputGroup));
                    return 1;
                }
                return 0;
            }
            #endregion

            #region RenameProject
            /// <summary>
            /// Renames every entry of the project in place, recording a pre-rename copy first.
            /// Returns how many entries changed, and 0 when none belong to that GUID.
            /// </summary>
            public int RenameProject(Guid aProjGuid, string aNewProjUniqueName, string aNewProjFriendlyName)
            {
                List<OutputTuple> lTplsToRename = Tuples.Where(t => t.ProjectGuid == aProjGuid).ToList();
                foreach (var lTpl in lTplsToRename)
                {
                    //record history for renaming project
                    mTupleHistory[lTpl.ProjectGuid] = lTpl.Clone();

                    lTpl.ProjectFriendlyName = aNewProjFriendlyName;
                    lTpl.ProjectUniqueName = aNewProjUniqueName;
                }

                return lTplsToRename.Count;
            }
            #endregion

            #region GetPreviousProjectInfo
            /// <summary>
            /// Returns the stored snapshot with OutputGroup set to empty, or null when no rename is
            /// recorded since the last Clear. The blanking changes the stored copy itself.
            /// </summary>
            public OutputTuple GetPreviousProjectInfo(Guid aProjGuid)
            {
                var lTuples = mTupleHistory.Where(de => de.Key == aProjGuid).Select(de => de.Value);
                if (lTuples.Count() == 0)
                    return null; //project NOT renamed
                else
                {
                    lTuples.First().OutputGroup = string.Empty; //does not matter
                    return lTuples.First();
                }
            }
            #endregion
            
            #region Remove
            /// <summary>
            /// Returns how many entries were removed, which is 0 or 1 while entries arrive only
            /// through Add.
            /// </summary>
            public int Remove(Guid aProjectGuid, string aProjectOutputGroup)
            {
                return Tuples.RemoveAll(x => x.ProjectGuid == aProjectGuid && x.OutputGroup == aProjectOutputGroup);
            }

            /// <summary>
            /// Removes every group of the project, including a "*" entry.
            /// </summary>
            public int Remove(Guid aProjectGuid)
            {
                return Tuples.RemoveAll(x => x.ProjectGuid == aProjectGuid);
            }
            #endregion

            #region Clear
            public void Clear()
            {
                Tuples.Clear();
                mTupleHistory.Clear();
            }
            #endregion

            #region Find
            /// <summary>
            /// Matches by unique name rather than GUID and returns null when there is no match.
            /// </summary>
            public OutputTuple Find(string aProjectUniqueName, string aProjectOutputGrp)
            { 
                return Tuples.Find(x => x.ProjectUniqueName == aProjectUniqueName && x.OutputGroup == aProjectOutputGrp);
            }
            #endregion
        }
        #endregion
        
        #region OutputTuple 
        /// <summary>
        /// One (project, output group) entry. The GUID is fixed after construction, while the names
        /// and the group have public setters that RenameProject and GetPreviousProjectInfo use.
        /// </summary>
        public sealed class OutputTuple
        {
            #region OutputTuple
            public OutputTuple(Guid aGuid, string aUniqueProjName, string aFriendlyProjName, string aOutputGroup)
            {
                ProjectGuid = aGuid;
                ProjectUniqueName = aUniqueProjName;
                ProjectFriendlyName = aFriendlyProjName;
                OutputGroup = aOutputGroup;            
            }
            #endregion

            #region ProjectGuid
            public Guid ProjectGuid { get; private set; }
            #endregion

            #region ProjectFriendlyName
            public string ProjectFriendlyName { get; set; }
            #endregion

            #region ProjectUniqueName
            public string ProjectUniqueName { get; set; }
            #endregion
            
            #region OutputGroup
            public string OutputGroup { get; set; }
            #endregion

            #region Clone
            /// <summary>
            /// The copy carries the same four values, so later renames of the original do not
            /// change a history snapshot.
            /// </summary>
            public OutputTuple Clone()
            {
                return new OutputTuple(ProjectGuid, ProjectUniqueName, ProjectFriendlyName, OutputGroup);
            }
            #endregion
        }
        #endregion

        #region ProjectOutputChangedEventArgs
        /// <summary>
        /// Describes one change for the handlers: the project, the reason and, for output-level
        /// reasons, the group name. The default handler reads OutputName only for
        /// ProjectOutputAdded and ProjectOutputRemoved.
        /// </summary>
        public sealed class ProjectOutputChangeEventArgs : EventArgs
        {
            #region Project
            public EnvDTE.Project Project { get; set; }
            #endregion

            #region Reason
            public ChangeReason Reason { get; set; }
            #endregion

            #region OutputName
            public string OutputName { get; set; }
            #endregion


            #region ChangeReason
            /// <summary>
            /// Values start at 0 and follow in declaration order.
            /// </summary>
            public enum ChangeReason
            {
                ProjectRemoved = 0,
                ProjectAdded,
                ProjectRenamed,
                ProjectsBuild,
                ProjectOutputAdded,
                ProjectOutputRemoved
            }
            #endregion
        }
        #endregion

        #region ProjectOutputChangedDelegate
        public delegate void ProjectOutputChangedDelegate(object sender, ProjectOutputChangeEventArgs e);
        #endregion
    }
    #endregion
}
