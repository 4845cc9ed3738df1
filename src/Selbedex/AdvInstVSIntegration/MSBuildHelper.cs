using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Execution;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Framework;

namespace Selbedex.AdvInstVSIntegration
{
    public static class MSBuildHelper
    {
        private const string MSBUILD_EXCEPTION_MSG_FORMATED =
            "Unable to build \"{0}\" Target=\"{1}\" Configuration=\"{2}\" Platform=\"{3}\". ";
        private const string EXCEPTION_MSG_FORMATED =
            "Exception=\"{0}\"";

        /// <summary>
        /// Provides a simplified method for building a solution or project file
        /// using the MSBuild API.
        /// </summary>
        /// <param name="aProjectFilename">Project or solution path to build</param>
        /// <param name="aTargets">Targets to build in the project/solution file</param>
        /// <param name="aConfiguration">Solution configuration, eg. "Debug"</param>
        /// <param name="aPlatform">Solution platform, eg. "Win32"</param>
        /// <param name="aGlobalProperties">A collection of properties to be available when building the project</param>
        /// <returns>Build result of the MSBuild project</returns>
        public static BuildResult RunMSBuild(string aProjectFilename, string[] aTargets, string aConfiguration, string aPlatform, Dictionary<string, string> aGlobalProperties = null)
        {
            // The manager and the collection are declared outside the try so that finally can
            // end a begun build and release the collection.
            var sBuildManager = new BuildManager();
            ProjectCollection sProjectCollection = null;
            bool sBuildBegun = false;

            try
            {
                sProjectCollection = new ProjectCollection();
                sProjectCollection.LoadProject(aProjectFilename);
                var sBuildParameters = new BuildParameters(sProjectCollection);
                sBuildManager.BeginBuild(sBuildParameters);
                sBuildBegun = true;
                var sProperties = new Dictionary<string, string>
                {
                    {"Platform", aPlatform.Replace(" ", string.Empty)},
                    {"Configuration", aConfiguration}
                };

                if (aGlobalProperties != null )
                {
                    foreach (var sProperty in aGlobalProperties)
                    {
                        // Caller properties are applied after the defaults, so they can override
                        // Platform and Configuration.
                        sProperties[sProperty.Key] = sProperty.Value;
                    }
                }

                // The build request loads the project again by its path, with these global
                // properties, instead of reusing the instance loaded above.
                var sBuildRequest = new BuildRequestData(aProjectFilename, sProperties, null, aTargets, null);

                var sPendingBuild = sBuildManager.PendBuildRequest(sBuildRequest);

                return sPendingBuild.Execute();
            }
            catch (Exception e)
            {
                // The message names the project, targets joined by ';', configuration and
                // platform, and the inner exception is kept.
                throw new Exception(
                    string.Format(MSBUILD_EXCEPTION_MSG_FORMATED, aProjectFilename, string.Join(";", aTargets),
                                  aConfiguration, aPlatform) + string.Format(EXCEPTION_MSG_FORMATED, e.Message), e);
            }
            finally
            {
                // EndBuild without BeginBuild would throw and hide the load error above.
                if (sBuildBegun)
                {
                    sBuildManager.EndBuild();
                }
                if (sProjectCollection != null)
                {
                    sProjectCollection.UnloadAllProjects();
                    sProjectCollection.Dispose();
                }
            }
        }


        /// <summary>
        /// Executes MSBuild on a specific project, retrieves specific information 
        /// regarding project (files, folders, etc)
        /// </summary>
        /// <param name="aProjectFilename">Project path string</param>
        /// <param name="aTargets">Targets to build in the project/solution file</param>
        /// <param name="aConfiguration">Solution configuration, eg. "Debug"</param>
        /// <param name="aPlatform">Solution platform, eg. "Win32"</param>
        /// <param name="aGlobalProperties">A collection of properties to be available when building the project</param>
        /// <returns>Enumerator though project related items: files, folders, etc</returns>
        public static IEnumerable<ITaskItem> GetMSBuildResultItems(string aProjectFilename, string[] aTargets, string aConfiguration, string aPlatform, Dictionary<string, string> aGlobalProperties = null)
        {
            try
            {
                var sResultItems = new List<ITaskItem>();
                BuildResult sBuildResult = RunMSBuild(aProjectFilename, aTargets, aConfiguration, aPlatform, aGlobalProperties);

                // Items are collected in target order, and every requested target must appear in
                // the result.
                foreach (string sTarget in aTargets)
                {
                    sResultItems.AddRange(sBuildResult[sTarget].Items);
                }

                return sResultItems;
            }
            catch
            {
                // Any failure, including a target missing from the result, gives an empty
                // sequence, so callers cannot tell a failed build from one with no items.
                return Enumerable.Empty<ITaskItem>();
            }
        }
    }
}
