using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstExtUtils.Core;
using Selbedex.AdvInstVSIntegration;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Selbedex.AdvInstProjectEditor
{
    /// <summary>
    /// Opens an aip of an Advanced Installer project in its designer.
    /// </summary>
    [Guid(GuidList.guidAdvInstProjectEditorEditorFactoryString)]
    public sealed class EditorFactory : IVsEditorFactory
    {
        private AdvInstVSIntegrationPackage mPackage;
        private IOleServiceProvider mSite;

        public EditorFactory(AdvInstVSIntegrationPackage aPackage)
        {
            mPackage = aPackage;
        }

        public int SetSite(IOleServiceProvider psp)
        {
            mSite = psp;
            return VSConstants.S_OK;
        }

        public int Close()
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The views the package registers for this editor all show the one designer.
        /// </summary>
        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            pbstrPhysicalView = null;

            if (rguidLogicalView == VSConstants.LOGVIEWID_Primary ||
                rguidLogicalView == VSConstants.LOGVIEWID_Designer ||
                rguidLogicalView == VSConstants.LOGVIEWID_Code ||
                rguidLogicalView == VSConstants.LOGVIEWID_TextView)
            {
                return VSConstants.S_OK;
            }
            return VSConstants.E_NOTIMPL;
        }

        public int CreateEditorInstance(uint grfCreateDoc, string pszMkDocument, string pszPhysicalView,
            IVsHierarchy pvHier, uint itemid, IntPtr punkDocDataExisting,
            out IntPtr ppunkDocView, out IntPtr ppunkDocData, out string pbstrEditorCaption,
            out Guid pguidCmdUI, out int pgrfCDW)
        {
            ppunkDocView = IntPtr.Zero;
            ppunkDocData = IntPtr.Zero;
            pbstrEditorCaption = null;
            pguidCmdUI = GuidList.guidAdvInstProjectEditorEditorFactory;
            pgrfCDW = 0;

            if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                return VSConstants.E_INVALIDARG;
            }

            // The pane is its own document data, so it cannot show another editor's data.
            if (punkDocDataExisting != IntPtr.Zero)
            {
                return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
            }

            // Only an aip inside an Advanced Installer project has a node that reads and writes
            // its data; any other aip is left to the other editors.
            AdvInstProjectNode lProject = pvHier as AdvInstProjectNode;
            AdvInstProjectFileNode lFileNode = (lProject != null) ? lProject.NodeFromItemId(itemid) as AdvInstProjectFileNode : null;
            if (lFileNode == null)
            {
                return VSConstants.VS_E_UNSUPPORTEDFORMAT;
            }

            bool lIsMsi = lProject.AdvInstCore.GetAipContentType(lFileNode.Url) == AipContentType.Msi;
            AdvInstEditorPane lPane = new AdvInstEditorPane(lFileNode, lIsMsi);

            ppunkDocView = Marshal.GetIUnknownForObject(lPane);
            ppunkDocData = Marshal.GetIUnknownForObject(lPane);
            return VSConstants.S_OK;
        }
    }
}
