/*
 * Holds the references of an Advanced Installer project and makes every project reference it
 * creates, whether from a stored item or from selector data, an AdvinstProjectReferenceNode.
 * AddAdvinstReference turns an automation Project into selector data and adds it through the base
 * container; FindAdvinstReference walks the existing references for the one whose source project
 * is the given one.
 */
using System;
using System.Diagnostics;
using System.IO;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;

namespace Selbedex.AdvInstVSIntegration
{
    public sealed class AdvinstReferenceContainerNode : ReferenceContainerNode
    {
        public AdvinstReferenceContainerNode(ProjectNode root)
            : base (root)
        {
        }

        protected override ProjectReferenceNode CreateProjectReferenceNode(ProjectElement element)
        {
            return new AdvinstProjectReferenceNode(this.ProjectMgr, element);
        }

        protected override ProjectReferenceNode CreateProjectReferenceNode(VSCOMPONENTSELECTORDATA selectorData)
        {
            return new AdvinstProjectReferenceNode(ProjectMgr, selectorData.bstrTitle, selectorData.bstrFile, selectorData.bstrProjRef);
        }

        public override object GetIconHandle(bool open)
        {
            // Both branches pick the same Reference image, so the open and closed states look
            // alike.
            return ProjectMgr.ImageHandler.GetIconHandle(open ? (int)ProjectNode.ImageName.Reference : (int)ProjectNode.ImageName.Reference);
        }

        public AdvinstProjectReferenceNode AddAdvinstReference(Project aProject)
        {
            // A missing project or solution service yields null instead of an exception.
            if (aProject == null)
                return null;

            IVsSolution vsSolution = base.ProjectMgr.Site.GetService(typeof(SVsSolution)) as IVsSolution;
            if (vsSolution == null)
                return null;

            IVsHierarchy projectHierarchy;
            // ThrowOnFailure turns a failing HRESULT into an exception, so a project the solution
            // does not know throws here.
            ErrorHandler.ThrowOnFailure(vsSolution.GetProjectOfUniqueName(aProject.UniqueName, out projectHierarchy));

            VSCOMPONENTSELECTORDATA selectorData = new VSCOMPONENTSELECTORDATA();
            selectorData.type = VSCOMPONENTTYPE.VSCOMPONENTTYPE_Project;
            ErrorHandler.ThrowOnFailure(vsSolution.GetProjrefOfProject(projectHierarchy, out selectorData.bstrProjRef));
            selectorData.bstrTitle = aProject.Name;
            // bstrFile receives the project's folder, not the path of the project file.
            selectorData.bstrFile = System.IO.Path.GetDirectoryName(aProject.FullName);

            // The as cast yields null if the base container returns no node or a node of another
            // type.
            return AddReferenceFromSelectorData(selectorData, null) as AdvinstProjectReferenceNode;
        }

        public AdvinstProjectReferenceNode FindAdvinstReference(Project aProject)
        {
            // aProject.Name is read before the loop, so a null project throws here.
            Trace.TraceInformation(String.Format("{0}: FindAdvinstReference. Project: {1}", ToString(), aProject.Name));

            foreach (var node in EnumReferences())
            {
                // Only AdvinstProjectReferenceNode entries are considered, and the first whose
                // SourceProject equals aProject under == is returned.
                if (node is AdvinstProjectReferenceNode &&
                    (node.Object as VSLangProj.Reference).SourceProject == aProject)
                {
                    Trace.TraceInformation(String.Format("{0}: FindAdvinstReference. Project: {1}. Reference: {2}",
                        ToString(), aProject.Name, node.Caption));
                    return node as AdvinstProjectReferenceNode;
                }
            }

            Trace.TraceInformation(String.Format("{0}: FindAdvinstReference. Project: {1}. Reference: null",
                ToString(), aProject.Name));
            return null;
        }
    }
}
