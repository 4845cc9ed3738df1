/*
 * A project reference node for Advanced Installer projects that records which outputs of the
 * referenced project to import, as a semicolon-separated OutputsToImport metadata value on its
 * item. AddOutputToImport and RemoveOutputToImport edit that list; HasOutputsToImport and
 * GetOutputs read it. The node answers no commands, cannot be deleted, and looks up its referenced
 * project object in the solution on demand before its icon is chosen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstVSIntegration
{
    public sealed class AdvinstProjectReferenceNode : ProjectReferenceNode
    {
        private const string OutputsToImportMetadata = "OutputsToImport";

        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings")]
        public AdvinstProjectReferenceNode(ProjectNode root, ProjectElement element) :
            base(root, element)
        {
            
        }

        public AdvinstProjectReferenceNode(ProjectNode root, string referencedProjectName, string projectPath, string projectReference)
            : base(root, referencedProjectName, projectPath, projectReference)
        {
        }

        /// <summary>
        /// Returning unknown-group for every command group leaves all commands unhandled by this
        /// node, so none of the base reference commands are offered.
        /// </summary>
        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            return (int)OleConstants.OLECMDERR_E_UNKNOWNGROUP;
        }

        /// <summary>
        /// Every delete operation is refused, whatever its kind.
        /// </summary>
        protected override bool CanDeleteItem(__VSDELETEITEMOPERATION deleteOperation)
        {
            return false;
        }

        /// <summary>
        /// The referenced project object is resolved first, so the base check can use it when the
        /// reference was created without one.
        /// </summary>
        protected override bool CanShowDefaultIcon()
        {
            InitReferencedProjectObject();

            return base.CanShowDefaultIcon();
        }

        /// <summary>
        /// Any exception from closing the window is traced, message and stack, and not rethrown.
        /// </summary>
        protected override void CloseDocumentWindow(HierarchyNode node)
        {
            try
            {
                base.CloseDocumentWindow(node);
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
                Trace.TraceError(exc.StackTrace);
            }
        }

        public void AddOutputToImport(string aOutput)
        {
            string outputsToImport = base.ItemNode.GetMetadata(OutputsToImportMetadata);
            // Whole names are compared, so "Output" is still added beside "PrimaryOutput".
            if (outputsToImport.Split(new char[] { ';' }).Contains(aOutput))
                return;

            if (String.IsNullOrEmpty(outputsToImport))
            {
                // With nothing stored, adding "B" stores "B"; with "A" stored it becomes "A;B".
                outputsToImport = aOutput;
            }
            else
            {
                outputsToImport += ";";
                outputsToImport += aOutput;
            }
            base.ItemNode.SetMetadata(OutputsToImportMetadata, outputsToImport);
        }

        public void RemoveOutputToImport(string aOutput)
        {
            string outputsToImport = base.ItemNode.GetMetadata(OutputsToImportMetadata);
            // This is a substring test, so removing "Output" while only "PrimaryOutput" is stored
            // passes it; List.Remove then matches whole entries, and the value is written back
            // unchanged.
            if (outputsToImport.Contains(aOutput))
            {
                Trace.TraceInformation(String.Format("{0}: RemoveOutputToImport. Output: {1}", ToString(), aOutput));
                List<string> outputs = new List<string>(outputsToImport.Split(new char[] { ';' }));
                // Only the first matching entry is removed if a name appears twice.
                outputs.Remove(aOutput);
                outputsToImport = String.Join(";", outputs.ToArray());
                base.ItemNode.SetMetadata(OutputsToImportMetadata, outputsToImport);
            }
        }

        public bool HasOutputsToImport()
        {
            return !String.IsNullOrEmpty(base.ItemNode.GetMetadata(OutputsToImportMetadata));
        }

        public List<string> GetOutputs()
        {
            // An empty value yields a list holding one empty string, not an empty list.
            return new List<string>(base.ItemNode.GetMetadata(OutputsToImportMetadata).Split(new char[] { ';' }));
        }

        private void InitReferencedProjectObject()
        {
            if (base.ReferencedProjectObject != null)
                return;
            // Searches every project in the open solution for one whose full path is the same file
            // as this reference's Url; with no match the object stays unset and the search runs
            // again next time.
            Project project = AdvInstAutomationUtil.GetAllProjects((EnvDTE.DTE)base.ProjectMgr.GetService(typeof(EnvDTE.DTE))).Find(x => NativeMethods.IsSamePath(x.FullName, this.Url));
            if (project != null)
                base.ReferencedProjectObject = project;
        }
    }
}
