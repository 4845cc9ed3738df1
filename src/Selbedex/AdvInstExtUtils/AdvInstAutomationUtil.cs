namespace Selbedex.AdvInstExtUtils
{
    using System;
    using System.Collections.Generic; // List<T>
    using System.Runtime.InteropServices;

    using EnvDTE;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio;


    /// <summary>
    /// Utility functions for working with Visual Studio projects and hierarchies.
    /// </summary>
    public class AdvInstAutomationUtil 
    {
        /// <summary>
        /// Given a VS project hierarchy retrieves 
        /// the project contained by it, using DTE.
        /// The return type of the methods is a HResult value
        /// which can be used instead of a try/catch.
        /// For example
        /// ErrorHandler.ThrowOnFailure(someObject.SomeMethod())
        /// </summary>
        /// <param name="pHierarchy"> The given project hierarchy</param>
        /// <param name="aProject">The project wrapper that it returnes</param>
        public static int GetProjectFromIVsHierarchy(IVsHierarchy pHierarchy, out Project aProject)
        {
            aProject = null;
            if ( pHierarchy == null )
                return VSConstants.E_INVALIDARG;

            object prjObj;

            int status = pHierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out prjObj);
            if (status != VSConstants.S_OK)
                return status;

            // The "as" cast leaves aProject null while still returning S_OK when the root's
            // extensibility object is not an automation Project.
            aProject = (prjObj as Project);
            return VSConstants.S_OK;

        }


        /// <summary>
        /// Given a VS project hierarchy, retrieves the project contained by it,
        /// by looking it up among the projects of the current solution.
        /// </summary>
        /// <param name="aServiceProvider">Service provider used to get the solution and DTE services</param>
        /// <param name="pHierarchy"></param>
        /// <param name="aProject"></param>
        public static int GetProjectFromIVsHierarchy(IServiceProvider aServiceProvider, IVsHierarchy pHierarchy, out Project aProject)
        {
            aProject = null;
            if (pHierarchy == null)
                return VSConstants.E_INVALIDARG;

            IVsSolution SVsSolutionService = aServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            if (SVsSolutionService == null)
                return VSConstants.E_FAIL;

            string projectUniqueName = string.Empty;
            // The unique name is the key shared by IVsSolution and DTE, and it connects the
            // hierarchy to its automation Project.
            int status = SVsSolutionService.GetUniqueNameOfProject(pHierarchy, out projectUniqueName);

            if (status != VSConstants.S_OK)
                return status;

            DTE dte = aServiceProvider.GetService(typeof(DTE)) as DTE;
            if (dte == null)
                return VSConstants.E_FAIL;

            Solution solution = dte.Solution;
            if (solution == null)
                return VSConstants.E_FAIL;

            // Matching goes against the flattened list, so projects nested in solution folders are
            // found too.
            List<Project> allProjs = GetAllProjects(dte);

            // Find returns null when no project in the solution folders or top level has this
            // unique name, yet the status is still S_OK, so callers must check aProject as well as
            // the status.
            aProject = allProjs.Find(x => x.UniqueName == projectUniqueName);
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Given a VS project wrapper, retrieves a VS hierarchy wrapper that is contained by it.
        /// </summary>
        public static int GetIVsHierarchyFromProject(IServiceProvider aServiceProvider, Project aProject, out IVsHierarchy pHierarchy)
        {
            pHierarchy = null;
            if (aProject == null)
                return VSConstants.E_INVALIDARG;

            IVsSolution pSolution = aServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            if (pSolution == null)
                return VSConstants.E_FAIL;


            // The hierarchy is looked up by the project's unique name, and the solution's status
            // code is passed straight back to the caller.
            return pSolution.GetProjectOfUniqueName(aProject.UniqueName, out pHierarchy);
        }



        /// <summary>
        /// Given a DTE -- returns all the projects in the current solution,
        /// <remarks>
        /// Attention: Be aware that there a kind of projects named "Solution Folders"
        /// which are sub-projects, witch are never build, but are used in MSBuild/TFS
        /// </remarks>
        /// 
        /// </summary>
        /// <param name="aDTE"> The DTE of which we query the solution</param>
        /// <returns></returns>
        public static List<Project> GetAllProjects(DTE aDTE)
        {
            var result = new List<Project>();
            foreach (var item in aDTE.Solution.Projects)
            {
                // A direct cast throws if an element is not a Project; the null check below only
                // skips null elements.
                var project = (Project)item;
                if (project == null)
                    continue;
                // Solution folders are themselves Project objects of the solution-items kind, so
                // they are expanded into their contents instead of being returned as projects.
                if (project.Kind == EnvDTE.Constants.vsProjectKindSolutionItems) //include all projects from a solution folder
                {
                    result.AddRange(GetSolutionFolderProjects(project));
                }
                else
                {
                    result.Add(project);
                }
            }

            return result;
        }


        /// <summary>
        /// Finds the solution project with the given project GUID; null when the solution has none.
        /// </summary>
        public static Project FindProjectByGuid(IServiceProvider aServiceProvider, Guid aProjectGuid)
        {
            IVsSolution solution = aServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            if (solution == null)
                return null;

            IVsHierarchy hierarchy;
            if (solution.GetProjectOfGuid(ref aProjectGuid, out hierarchy) != VSConstants.S_OK || hierarchy == null)
                return null;

            Project project;
            GetProjectFromIVsHierarchy(aServiceProvider, hierarchy, out project);
            return project;
        }

        /// <summary>
        /// The GUID the solution knows the project by; Guid.Empty when it is not found.
        /// </summary>
        public static Guid GetProjectGuid(IServiceProvider aServiceProvider, Project aProject)
        {
            Guid projectGuid = Guid.Empty;
            IVsHierarchy hierarchy;
            if (GetIVsHierarchyFromProject(aServiceProvider, aProject, out hierarchy) != VSConstants.S_OK || hierarchy == null)
                return projectGuid;

            IVsSolution solution = aServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            solution.GetGuidOfProject(hierarchy, out projectGuid);
            return projectGuid;
        }


        public static Project FindProjectByName(EnvDTE.DTE aDTE, string aProjectName)
        {
            // Only the first project with an exactly matching, case-sensitive Name is returned,
            // and null is returned when none matches.
            foreach (var project in AdvInstAutomationUtil.GetAllProjects(aDTE))
            {
                if (project.Name == aProjectName)
                    return project;
            }
            return null;
        }

        public static Guid GetProjectKind(IVsHierarchy aProjHierarchy)
        {
            EnvDTE.Project project = null;
            // ThrowOnFailure turns an E_INVALIDARG for a null hierarchy, or a failed GetProperty,
            // into an exception here instead of a returned status.
            ErrorHandler.ThrowOnFailure(AdvInstAutomationUtil.GetProjectFromIVsHierarchy(aProjHierarchy, out project));

            // project is null when the hierarchy root yields no Project, so this line then throws;
            // Kind must also be a valid GUID string.
            return new Guid(project.Kind);
        }

        /// <summary>
        /// Recursively searches subfolders of a solution folder to gather all projects.
        /// </summary>
        /// <param name="aSolutionFolderItem">The solution subproject corresponding to the folder.</param>
        /// <returns>A list containing all the projects in the virtual/logical folder and subfolders</returns>
        private static IEnumerable<Project> GetSolutionFolderProjects(Project aSolutionFolderItem)
        {
            var result = new List<Project>();
            foreach (var item in aSolutionFolderItem.ProjectItems)
            {
                ProjectItem projectItem = (ProjectItem)item;
                Project subProject = projectItem.SubProject;
                // Items in a solution folder that are not projects, such as loose files, have no
                // SubProject and are skipped.
                if (subProject == null) //ignore non-valid projects
                    continue;

                if (subProject.Kind == EnvDTE.Constants.vsProjectKindSolutionItems)
                {
                    // The recursion follows nesting depth, so folders inside folders are flattened
                    // into one list.
                    result.AddRange(GetSolutionFolderProjects(subProject));
                }
                else
                {
                    result.Add(subProject);
                }
            }
            return result;
        }

    } //ENDCLASS


    /// <summary>
    /// Command line arguments common to the extensions.
    /// </summary>
    public class AdvInstCmdLineConsts
    {
        /// <summary>
        /// This is a shared failure code for the extensions, kept well apart from small positive
        /// values.
        /// </summary>
        public const int GenericError = -10000;

        /// <summary>
        /// Section that contains the extension parameters
        /// </summary>
        public const string AicHeader = ";aic";
        /// <summary>
        /// Flag that is set if this is a VSIX-type extension run command
        /// </summary>
        public const string AsaLogCmd = "IsVsixCmd";

    }
}
