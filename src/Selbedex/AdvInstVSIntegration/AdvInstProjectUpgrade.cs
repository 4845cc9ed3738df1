/*
 * Repairs the Import of an Advanced Installer project file whose build targets can no longer be
 * found. HasInvalidImportPath evaluates the file with MSBuild and reports only the
 * imported-project-not-found error. UpdateImportTarget then picks the first targets file that
 * exists, from the unversioned folder, then the folder named after the factory's version, then the
 * 13.6 folder, and writes that path into the file's single Import. When no candidate exists or the
 * file has other than one Import, it is left as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Construction;
using Microsoft.Build.Exceptions;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstVSIntegration
{
    public class AdvInstProjectUpgrade
    {
        /// <summary>
        /// Both templates keep $(MSBuildExtensionsPath32) unexpanded; it is expanded only to test
        /// whether the file exists, and the unexpanded form is what gets written into the project.
        /// </summary>
        private static string kVersionedImportTargetTemplate = "$(MSBuildExtensionsPath32)\\Selbedex\\Advanced Installer {0}" +
                                                      "\\AdvInstExtTasks.Targets";
        private static string kUnVersionedImportTargetTemplate = "$(MSBuildExtensionsPath32)\\Selbedex\\Advanced Installer" +
                                                      "\\AdvInstExtTasks.Targets";

        private string mProjectFile;
        /// <summary>
        /// Used only to reach the solution service when looking up the project factory.
        /// </summary>
        private IServiceProvider mServiceProvider;

        public AdvInstProjectUpgrade(string aProjectFile, IServiceProvider aServiceProvider)
        {
            this.mProjectFile = aProjectFile;
            this.mServiceProvider = aServiceProvider;
        }

        /// <summary>
        /// Ponderate and detect if imports are corrupt by opening the *.aiproj file with MSBuild and actually
        /// validating the *.aiproj.
        /// </summary>
        public bool HasInvalidImportPath()
        {
            try
            {
                // *** This call actually does the streight-forward Import evaulation ***
                // It evaluates in a collection of its own, so nothing stays loaded in the global one
                // and a project already loaded there does not make the check throw.
                using (ProjectCollection projCollection = new ProjectCollection())
                {
                    Project projImports = new Project(mProjectFile, null, null, projCollection);
                }
            }
            catch (InvalidProjectFileException exc)
            {
                AdvInstLogger.Info(exc.Message);
                // MSB4019 is MSBuild's error for an imported project that cannot be found; other
                // invalid-project errors are logged and count as valid, and exceptions of other
                // types reach the caller.
                if (exc.ErrorCode == "MSB4019")
                    return true;
            }

            return false;
        }
        
        public void UpdateImportTarget()
        {
            if (!HasInvalidImportPath())
                return;

            string importTarget = ComputeTargetsFilePath();
            if (String.IsNullOrEmpty(importTarget))
                return;

            try
            {
                ProjectRootElement prj = ProjectRootElement.Open(mProjectFile);
                // Only a file with exactly one Import is rewritten; with none or several it is
                // left untouched.
                if (prj.Imports.Count != 1)
                    return;
                
                List<ProjectImportElement> importElems = new List<ProjectImportElement>(prj.Imports);

                importElems[0].Project = importTarget;       
                // Save writes back to the path the file was opened from.
                prj.Save();
            }
            catch (Exception exc)
            {
                // Failures while opening, editing or saving are only logged and not passed on.
                AdvInstLogger.Info(exc.Message);
            }
        }

        private string ComputeTargetsFilePath()
        {
            // An empty Project is created only to expand $(MSBuildExtensionsPath32) in the
            // candidate paths.
            Project prj = new Project();

            if (File.Exists(prj.ExpandString(kUnVersionedImportTargetTemplate)))
                return kUnVersionedImportTargetTemplate;

            IVsSolution vsSln = this.mServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            IVsProjectFactory projFact;
            if (vsSln != null)
            {
                Guid[] factGuids = new Guid[1] { GuidList.guidAdvInstProjectFactory };

                // Asks the solution for the factory registered under the Advanced Installer
                // factory GUID, so the folder can follow that factory's version.
                if (vsSln.GetProjectFactory(0, factGuids, mProjectFile, out projFact) == VSConstants.S_OK)
                {
                    AdvInstProjectFactory advInstProjFact = projFact as AdvInstProjectFactory;
                    if (advInstProjFact != null)
                    {
                        string perVersionBasePath = String.Format(kVersionedImportTargetTemplate,
                            advInstProjFact.GetFactoryVersion().ToString());

                        if (File.Exists(prj.ExpandString(perVersionBasePath)))
                            return perVersionBasePath;
                    }
                }
            }

            string basePath = String.Format(kVersionedImportTargetTemplate, "13.6");
            if (File.Exists(prj.ExpandString(basePath)))
                return basePath;

            // An empty result makes UpdateImportTarget return without touching the file.
            return String.Empty;
        }
    }
}
