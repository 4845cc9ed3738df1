/*
 * Runs MSBuild targets on a project file in-process and collects what they produce. RunMSBuild
 * loads the file into its own ProjectCollection, opens a BuildManager session, submits one request
 * with Platform and Configuration as global properties and returns the BuildResult. Any failure is
 * rethrown as an exception that names the project, targets, configuration and platform.
 * GetMSBuildResultItems calls it and joins the items of each requested target into one sequence,
 * turning any failure into an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using System.Collections;
using Microsoft.Build.Framework;
using Microsoft.Build.Construction;
using Microsoft.Win32;
using EnvDTE80;

namespace Selbedex.AdvInstVSIntegration
{
    public static class MSBuildHelper
    {
        const string MSBUILD_EXCEPTION_MSG_FORMATED = "Unable to build \"{0}\" Target=\"{1}\" Configuration=\"{2}\" Platform=\"{3}\". ";
        const string EXCEPTION_MSG_FORMATED = "Exception=\"{0}\"";

        public static BuildResult RunMSBuild(String aProjectFilename, String[] aTargets, String aConfiguration, String aPlatform, Dictionary<string, string> aGlobalProperties = null)
        {
            BuildManager bm = new BuildManager();
            ProjectCollection projectCollection = null;
            // Set only after BeginBuild succeeds, so the finally block calls EndBuild only for a
            // session that was really opened.
            bool buildBegun = false;
            try
            {
                projectCollection = new ProjectCollection();
                var project = projectCollection.LoadProject(aProjectFilename);

                var bp = new BuildParameters(projectCollection);
                bm.BeginBuild(bp);
                buildBegun = true;

                // Spaces are stripped from the platform, so "Any CPU" becomes "AnyCPU". Caller
                // properties are copied afterwards and so override these two, Platform and
                // Configuration included.
                var props = new Dictionary<string, string>() { { "Platform", aPlatform.Replace(" ", string.Empty) }, { "Configuration", aConfiguration } };
                if (aGlobalProperties != null)
                    foreach (var p in aGlobalProperties) props[p.Key] = p.Value;

                var buildRequestData = new BuildRequestData(aProjectFilename, props, null, aTargets, null);

                // Execute runs the submission synchronously, so the result is complete before the
                // finally block ends the session.
                return bm.PendBuildRequest(buildRequestData).Execute();
            }
            catch (System.Exception exc)
            {
                // The caught exception is kept as InnerException and its message appended, e.g.
                // Unable to build "a.aiproj" Target="Build;Clean" Configuration="Debug"
                // Platform="Any CPU". Exception="...".
                throw new System.Exception(String.Format(MSBUILD_EXCEPTION_MSG_FORMATED,
                    aProjectFilename, string.Join(";", aTargets), aConfiguration, aPlatform) +
                    String.Format(EXCEPTION_MSG_FORMATED, exc.Message), exc);
            }
            finally
            {
                // EndBuild runs even on failure, so a begun build is always closed; the collection
                // and the project loaded into it are released.
                if (buildBegun)
                    bm.EndBuild();
                if (projectCollection != null)
                {
                    projectCollection.UnloadAllProjects();
                    projectCollection.Dispose();
                }
            }
        }

        public static IEnumerable<ITaskItem> GetMSBuildResultItems(String aProjectFilename, String[] aTargets, String aConfiguration, String aPlatform, Dictionary<string, string> aGlobalProperties = null)
        {
            try
            {
                var result = new List<ITaskItem>();
                var buildResult = RunMSBuild(aProjectFilename, aTargets, aConfiguration, aPlatform, aGlobalProperties);
                foreach (var target in aTargets)
                    result.AddRange(buildResult[target].Items);
                return result;
            }
            catch
            {
                return Enumerable.Empty<ITaskItem>();
            }
        }

    };
}
