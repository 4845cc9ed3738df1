/*
 * Collects the files behind the output groups of other Visual Studio projects that an Advanced
 * Installer project references, and passes project-change notifications on to subscribers.
 * GetOutputsFilesByGroups takes the groups from the injected provider, finds each project through
 * the DTE-backed ServiceProvider and fills a map through GetOutputFiles. Groups listed in the .aip
 * file but not returned by the provider are added with no files. PrimaryOutput and References are
 * computed by running MSBuild design-time builds of the project file with its active configuration
 * and platform; other group names are read from the DTE output groups. ShouldIgnoreProject filters
 * projects both for file collection and for change notifications.
 */
using Selbedex.AdvInstExtUtils.Core;
using Selbedex.AdvInstVSIntegration;
using EnvDTE;
using EnvDTE80;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml;
using OutputGroup = Selbedex.AdvInstExtUtils.Core.OutputGroup;

namespace Selbedex.AdvInstExtUtils
{
    public class AdvInstProjectOutputsManager
    {
        #region Public types

        /// <summary>
        /// CanImportProject accepts only these three project type GUIDs; ShouldIgnoreProject also
        /// skips projects of these types.
        /// </summary>
        public static readonly Guid kVdprojProjectType = new Guid("54435603-dbb4-11d2-8724-00a0c9a8b90c");
        public static readonly Guid kIsprojProjectType = new Guid("fbb4bd86-bf63-432a-a6fb-6cf3a1288f83");
        public static readonly Guid kWixprojProjectType = new Guid("930c7802-8a8c-48f9-8165-68863bccd9dd");

        /// <summary>
        /// Compared to Project.Kind with ordinal, case-sensitive string equality in
        /// GetProjectReferences, so the braces and upper case must match exactly.
        /// </summary>
        public const string kVCProjKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";

        /// <summary>
        /// GetProjectOutput drops any resolved reference whose version resource carries exactly
        /// this product name.
        /// </summary>
        public const string kMsftNetProduct = "Microsoft® .NET Framework";

        public delegate void ProjectOutputChangedDelegate(object sender, ProjectOutputChangeEventArgs e);

        /// <summary>
        /// Carries the affected project and the reason to ProjectOutputChanged subscribers.
        /// </summary>
        public sealed class ProjectOutputChangeEventArgs : EventArgs
        {
            public bool ReferenceHandled { get; set; }

            public Project Project { get; set; }

            public ChangeReason Reason { get; set; }

            public string OutputName { get; set; }

            public enum ChangeReason
            {
                ProjectRemoved,

                ProjectAdded,

                ProjectRenamed,

                ProjectsBuild,

                ProjectOutputAdded,

                ProjectOutputRemoved
            }
        }

        #endregion

        #region Public fields

        public const string kResolveAssemblyReferencesTarget = "ResolveAssemblyReferences";

        public const string kResolveProjectReferencesTarget = "ResolveProjectReferences";

        public const string kGetCopyToOutputDirectoryItemsTarget = "GetCopyToOutputDirectoryItems";

        public const string kBuiltProjectOutputGroupTarget = "BuiltProjectOutputGroup";

        public const string kGetTargetPathTarget = "GetTargetPath";

        /// <summary>
        /// The three properties below are passed as global properties to every MSBuild run in
        /// GetProjectMSBuildResult.
        /// </summary>
        public const string kSkipInvalidConfigurationsProperty = "SkipInvalidConfigurations";

        public const string kDesignTimeBuildProperty = "DesignTimeBuild";

        public const string kSolutionDirProperty = "SolutionDir";

        public const string kTruePropertyValue = "true";

        /// <summary>
        /// The two output groups GetOutputFiles computes with MSBuild.
        /// </summary>
        public const string kOutputGrpPrimary = "PrimaryOutput";

        /// <summary>
        /// GetOutputFiles compares against the literals "References" and "PrimaryOutput", which
        /// equal these two values.
        /// </summary>
        public const string kOutputGrpReferences = "References";

        /// <summary>
        /// Built together in one MSBuild run; GetPrimaryOutput and GetProjectOutput read the
        /// results of both targets by name.
        /// </summary>
        public static readonly string[] kPrimaryOutputTargets = new string[] {
            kBuiltProjectOutputGroupTarget, 
            kGetCopyToOutputDirectoryItemsTarget
        };

        /// <summary>
        /// Built together; GetProjectOutput takes assembly files from the first target and
        /// referenced projects from the second.
        /// </summary>
        public static readonly string[] kReferenceOutputTargets = new string[] {
            kResolveAssemblyReferencesTarget,
            kResolveProjectReferencesTarget
        };

        public static readonly int[] kValidBuidActions = new int[] { 0, 2, 3 }; 
        #endregion

        #region Private fields

        /// <summary>
        /// Path of the .aip file, read again on every call to GetReferencedOutputsFromAip.
        /// </summary>
        private string mFileName;

        /// <summary>
        /// Source of the referenced output groups; methods that use it check for null first, except
        /// the ReferencedOutputs getter.
        /// </summary>
        private IAiReferencedOutputsProvider mAiReferencedOutputsProvider;
        #endregion

        #region Public methods

        /// <summary>
        /// Resolves the hierarchy's project kind GUID and checks it against the three installer
        /// project types.
        /// </summary>
        public static bool CanImportProject(IVsHierarchy aProjHierachy)
        {
            return CanImportProject(AdvInstAutomationUtil.GetProjectKind(aProjHierachy));
        }

        public static bool CanImportProject(Guid aProjectType)
        {
            return new List<Guid> { kVdprojProjectType, kIsprojProjectType, kWixprojProjectType}.Contains(aProjectType);
        }

        public event ProjectOutputChangedDelegate ProjectOutputChanged;

        /// <summary>
        /// Logs the event, then raises ProjectOutputChanged only if it has subscribers and the
        /// project passes ShouldIgnoreProject, so a null project is never forwarded.
        /// </summary>
        public void NotifyProjectChanged(object sender, ProjectOutputChangeEventArgs e)
        {
            AdvInstLogger.Info(String.Format("{0} : Entering NotifyProjectChange(). Project: {1}, Reason: {2} ",
                                                ToString(),
                                                e.Project != null ? e.Project.Name : "null",
                                                e.Reason.ToString()));

            if (ProjectOutputChanged != null && !ShouldIgnoreProject(e.Project))
            {
                ProjectOutputChanged(sender, e);
            }
        }

        /// <summary>
        /// The DTE object is wrapped as an OLE service provider;
        /// AdvInstAutomationUtil.FindProjectByGuid uses that wrapper to look projects up by GUID.
        /// </summary>
        public AdvInstProjectOutputsManager(string aAipFile, DTE aAutomationObj, IAiReferencedOutputsProvider aProjectManager)
        {
            mFileName = aAipFile;
            mAiReferencedOutputsProvider = aProjectManager;

            AutomationDTE = aAutomationObj;
            ServiceProvider = new Microsoft.VisualStudio.Shell.ServiceProvider(AutomationDTE as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);
        }
        #endregion

        #region Public properties

        public bool EndBuildGuard { get; set; }
        public DTE AutomationDTE { get; private set; }

        public IServiceProvider ServiceProvider { get; private set; }

        /// <summary>
        /// Asks the provider again on each read rather than caching the list.
        /// </summary>
        public List<OutputGroup> ReferencedOutputs
        {
            get
            {
                return mAiReferencedOutputsProvider.GetReferencedOutputs();
            }
        }
        #endregion

        /// <summary>
        /// Reads the VsProjectComponent rows of the .aip file as output groups; a HashSet collapses
        /// rows that OutputGroup's equality treats as equal.
        /// </summary>
        private List<OutputGroup> GetReferencedOutputsFromAip()
        {
            var selReferencedOutputs = new HashSet<OutputGroup>();

            var xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities in the .aip file are not fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(mFileName);

            // get all selected project outputs
            string xpath = "/DOCUMENT/COMPONENT[@cid='selbedex.advinst.msicomp.VsProjectComponent']/ROW";
            foreach (XmlNode node in xmlDoc.DocumentElement.SelectNodes(xpath))
            {
                // A row lacking one of the three attributes, or whose ProjectId is not a GUID,
                // throws and aborts the whole read.
                var projectId = new Guid(node.Attributes["ProjectId"].Value);
                var projectName = node.Attributes["ProjectName"].Value;
                var outputGroupId = node.Attributes["OutputGroup"].Value;

                selReferencedOutputs.Add(new OutputGroup(projectId, projectName, outputGroupId));
            }
            return selReferencedOutputs.ToList();
        }

        /// <summary>
        /// Returns true, meaning skip, for a null project, the Advanced Installer project type, the
        /// three importable installer types, a project without a configuration manager, and any
        /// project whose properties throw when read.
        /// </summary>
        public bool ShouldIgnoreProject(Project aProject)
        {
            try
            {
                // don't watch this project if null
                if (aProject == null)
                {
                    return true;
                }

                // don't watch files in the AdvInstaller project
                if (string.Compare(aProject.Kind, GuidList.guidAdvInstProjectFactory.ToString("B"), true) == 0)
                {
                    return true;
                }
                // don't watch the file if the project is an AI project
                if (CanImportProject(new Guid(aProject.Kind)))
                {
                    return true;
                }

                // if the project does not have a valid configuration manager don't watch it
                if (null == aProject.ConfigurationManager)
                {
                    return true;
                }

            }
            catch (Exception)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a map from each referenced output group to its files; unresolved or ignored
        /// projects are left out, and .aip groups unknown to the provider map to empty lists.
        /// </summary>
        public Dictionary<OutputGroup, IEnumerable<string>> GetOutputsFilesByGroups()
        {
            var result = new Dictionary<OutputGroup, IEnumerable<string>>();
            try
            {
                if (mAiReferencedOutputsProvider == null)
                {
                    throw new NullReferenceException("Null referenced outputs provider");
                }

                var resultFiles = new List<string>();

                List<OutputGroup> referencedOutputs = mAiReferencedOutputsProvider.GetReferencedOutputs();

                foreach (var outputGroup in referencedOutputs)
                {
                    Project iAutomationProj = AdvInstAutomationUtil.FindProjectByGuid(ServiceProvider, outputGroup.ProjectGuid);

                    if (iAutomationProj == null || ShouldIgnoreProject(iAutomationProj))
                        continue;

                    string outputGroupId = outputGroup.OutputGroupId;

                    try
                    {
                        // A repeated group overwrites its earlier entry instead of throwing, as
                        // the indexer is used rather than Add.
                        result[outputGroup] = GetOutputFiles(iAutomationProj, outputGroupId);
                    }
                    catch (System.ArgumentException)
                    {
                        //if the output group cannot be found ignore exception
                        //Advinst doesn't manage unknown or dynamic output groups
                    }
                }

                // If there are any output groups in the AIP file that were not return by the AutomationProject 
                //  they should be added to the list as empty groups
                // This is to cover the case where the project has no files included eg.: "Built output for Python projects"
                IEnumerable<OutputGroup> fromAipOutputs = GetReferencedOutputsFromAip();
                // Except relies on OutputGroup's equality; for example, a group present in the
                // .aip file but not returned by the provider, such as the built output of a
                // project with no files, ends up with an empty list.
                IEnumerable<OutputGroup> missingOutputs = fromAipOutputs.Except(referencedOutputs);
                foreach (OutputGroup missingGroup in missingOutputs)
                {
                    result[missingGroup] = new List<string>();
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Routes References and PrimaryOutput to the MSBuild-based methods; any other name is
        /// looked up among the active configuration's DTE output groups.
        /// </summary>
        public IEnumerable<string> GetOutputFiles(Project aProject, string aOutputGroup)
        {
            if (aProject == null)
                return Enumerable.Empty<string>().ToList();

            if (aOutputGroup.Equals("References"))
            {
                return GetProjectReferences(aProject);
            }

            if (aOutputGroup.Equals("PrimaryOutput"))
            {
                return GetPrimaryOutput(aProject);
            }

            Configuration config = aProject.ConfigurationManager.ActiveConfiguration;
            if (config == null)
            {
                return Enumerable.Empty<string>().ToList();
            }

            // GetOutputsFilesByGroups skips the group when this lookup path throws
            // ArgumentException.
            var outputGroup = config.OutputGroups.Item(aOutputGroup);
            var resultFiles = new List<string>();

            // collect output group files names
            foreach (var f in (Array)outputGroup.FileURLs)
            {
                // Each entry is a file URL; its local path is kept, and entries whose local path
                // is empty are skipped.
                var uri = new Uri((string)f);
                if (!string.IsNullOrEmpty(uri.LocalPath))
                {
                    resultFiles.Add(uri.LocalPath);
                }
            }

            return resultFiles;
        }

        public void AddOutputGroup(string aProjectGuid, string aOutputGroup)
        {
            if (mAiReferencedOutputsProvider == null)
            {
                return;
            }

            mAiReferencedOutputsProvider.AddOutputGroup(aProjectGuid, aOutputGroup);
        }

        #region Private methods

        #region Primary/Secondary output files manipulation

        /// <summary>
        /// For a Visual C++ project, the references are read from the VC project model, keeping
        /// those with a non-empty FullPath; every other project kind goes through the MSBuild-based
        /// GetReferences.
        /// </summary>
        private IEnumerable<string> GetProjectReferences(Project aProject)
        {
            if (aProject == null)
            {
                return Enumerable.Empty<string>().ToList();
            }
            if (aProject.Kind == kVCProjKind)
            {
                var vcProj = aProject.Object as Microsoft.VisualStudio.VCProjectEngine.VCProject;
                if (vcProj == null)
                {
                    return Enumerable.Empty<string>().ToList();
                }

                var resultFiles = new List<string>();

                foreach (Microsoft.VisualStudio.VCProjectEngine.VCReference vcReference in (Microsoft.VisualStudio.VCProjectEngine.IVCCollection)vcProj.VCReferences)
                {
                    if (!string.IsNullOrEmpty(vcReference.FullPath))
                    {
                        resultFiles.Add(vcReference.FullPath);
                    }
                }

                return resultFiles;
            }

            return GetReferences(aProject);
        }

        /// <summary>
        /// Each BuiltProjectOutputGroup item's FinalOutputPath is made absolute; the copy-to-output
        /// items then come after them in the list.
        /// </summary>
        private List<string> GetPrimaryOutput(Project aProject)
        {
            var config = aProject.ConfigurationManager.ActiveConfiguration;

            var files = new List<string>();

            BuildResult buildRez = GetProjectMSBuildResult(aProject, kPrimaryOutputTargets);

            foreach (var i in buildRez[kBuiltProjectOutputGroupTarget].Items)
            {
                string filePath = Path.GetFullPath(i.GetMetadata("FinalOutputPath"));
                files.Add(filePath);
            }

            // the copied to output items must be relative to the project's output directory
            var projOutputDir = Path.GetDirectoryName(files[0]);

            foreach (var i in buildRez[kGetCopyToOutputDirectoryItemsTarget].Items)
            {
                var relPath = i.GetMetadata("TargetPath");

                files.Add(Path.GetFullPath(Path.Combine(projOutputDir, relPath)));                
            }

            return files;
        }

        /// <summary>
        /// Anchors relative paths at the directory of the GetTargetPath item. For example, with a
        /// target C:\p\bin\App.dll, a relative Lib.dll becomes C:\p\bin\Lib.dll, while rooted paths
        /// stay as they are.
        /// </summary>
        private IEnumerable<string> GetReferences(Project aProject)
        {
            var config = aProject.ConfigurationManager.ActiveConfiguration;

            var buildResult = GetProjectMSBuildResult(aProject, new string[] { kGetTargetPathTarget });
            var targetItem = buildResult[kGetTargetPathTarget].Items[0];

            string targetDir = Path.GetDirectoryName(targetItem.ItemSpec);

            // Select is lazy, so the Combine calls run only when the caller enumerates the result.
            return GetProjectOutput(aProject)
                    .Select(r =>
                        {
                            return Path.IsPathRooted(r) ? r : Path.Combine(targetDir, r);
                        });
        }

        /// <summary>
        /// Returns the reference files of a project; with aGetPrimaryOutput set, the project's own
        /// outputs and copy items come first. Referenced projects are handled by recursing with
        /// aGetPrimaryOutput set to true, so their outputs and their references are added too.
        /// </summary>
        private List<string> GetProjectOutput(Project aProject, bool aGetPrimaryOutput = false)
        {
            List<string> refPathList = new List<string>();

            var config = aProject.ConfigurationManager.ActiveConfiguration;

            if (aGetPrimaryOutput)
            {
                var buildResult = GetProjectMSBuildResult(aProject, kPrimaryOutputTargets);

                // get all output files
                foreach (var outputFile in buildResult[kBuiltProjectOutputGroupTarget].Items)
                {
                    refPathList.Add(outputFile.GetMetadata("FinalOutputPath"));
                }

                foreach (var outputFile in buildResult[kGetCopyToOutputDirectoryItemsTarget].Items)
                {
                    // TargetPath is relative to the output directory here; GetReferences later
                    // resolves such paths against the top project's target directory.
                    refPathList.Add(outputFile.GetMetadata("TargetPath"));
                }
            }

            var referencesBuildResult = GetProjectMSBuildResult(aProject, kReferenceOutputTargets);

            // collect the dependencies files
            foreach (var r in referencesBuildResult[kResolveAssemblyReferencesTarget].Items)
            {
                // Only resolved references that exist on disk are kept.
                if (File.Exists(r.ItemSpec))
                {
                    // The product name is read from the file's version resource, which the compiler
                    // fills from the product attribute, so the reference is not loaded into the IDE
                    // process and stays free for later builds to overwrite.
                    string productName = FileVersionInfo.GetVersionInfo(r.ItemSpec).ProductName;

                    if (productName == kMsftNetProduct)
                    {
                        continue;
                    }

                    refPathList.Add(r.ItemSpec);
                }
            }

            // collect project reference outputs
            foreach (var r in referencesBuildResult[kResolveProjectReferencesTarget].Items)
            {
                var projRef = r.GetMetadata("Project");
                // The Project metadata must be a GUID string, otherwise this throws; a referenced
                // project that cannot be found in the solution is skipped.
                Guid projRefGuid = new Guid(projRef);

                Project project = AdvInstAutomationUtil.FindProjectByGuid(this.ServiceProvider, projRefGuid);
                if (project != null)
                {
                    refPathList.AddRange(GetProjectOutput(project, true));
                }
            }

            return refPathList;
        }

        #endregion

        /// <summary>
        /// Runs the given targets on the project file with the active configuration and platform as
        /// a design-time build. SolutionDir gets a trailing separator; for example, a solution at
        /// C:\s\A.sln gives C:\s\.
        /// </summary>
        private BuildResult GetProjectMSBuildResult(Project aProject, string[] aTargets)
        {
            var propsToBuild = new List<string>();

            var currConfig = aProject.ConfigurationManager.ActiveConfiguration;

            string solutionDir = Path.GetDirectoryName(aProject.DTE.Solution.FileName);
            solutionDir += Path.DirectorySeparatorChar;

            var globalProps = new Dictionary<string, string>()
            {
                { kSkipInvalidConfigurationsProperty, kTruePropertyValue },
                { kDesignTimeBuildProperty, kTruePropertyValue },
                { kSolutionDirProperty, solutionDir }
            };

            return MSBuildHelper.RunMSBuild(aProject.FileName, aTargets,
                currConfig.ConfigurationName, currConfig.PlatformName, globalProps);
        }
        #endregion
    }
}
