/*
 * Keeps the project's configuration names in line with what the project node reports through
 * IsBuild. A name must pass IsBuild to be added, while a name that passes it cannot be renamed or
 * deleted. Each refusal shows an error box and returns S_FALSE without changing anything; allowed
 * requests go to the base provider. Both platform queries return S_OK and write nothing into the
 * arrays passed in.
 */
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Windows;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;


namespace Selbedex.AdvInstVSIntegration
{
    class AdvInstConfigProvider : ConfigProvider
    {
        /// <summary>
        /// Kept so every override can ask the project node whether a configuration name is a build.
        /// </summary>
        private AdvInstProjectNode mProjectNode;

        public AdvInstConfigProvider(AdvInstProjectNode aProjectNode)
            : base(aProjectNode)
        {
            this.mProjectNode = aProjectNode;
        }

        public override int AddCfgsOfCfgName(string name, string cloneName, int fPrivate)
        {
            if (mProjectNode.IsBuild(name))
            {
                // Adding a configuration that already exists succeeds without creating another
                // one.
                if (IsCfg(name))
                    return VSConstants.S_OK;

                return AddCfgsOfCfgNameEx(name, cloneName, fPrivate, false);
            }
            else
            {
                MessageBox.Show(Strings.ErrAddBuild, Strings.AdvInstExtCaption,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                return VSConstants.S_FALSE;
            }
        }

        /// <summary>
        /// Only names that are not builds reach the base rename; for builds the user sees an error
        /// and nothing changes.
        /// </summary>
        public override int RenameCfgsOfCfgName(string old, string newname)
        {
            if (mProjectNode.IsBuild(old))
            {
                MessageBox.Show(Strings.ErrRenameBuild, Strings.AdvInstExtCaption,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                return VSConstants.S_FALSE;
            }

            return base.RenameCfgsOfCfgName(old, newname);
        }

        /// <summary>
        /// Deletion follows the same rule as renaming: a build is refused, anything else is passed
        /// to the base provider.
        /// </summary>
        public override int DeleteCfgsOfCfgName(string name)
        {
            if (mProjectNode.IsBuild(name))
            {
                MessageBox.Show(Strings.ErrRemBuild, Strings.AdvInstExtCaption,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                return VSConstants.S_FALSE;
            }

            return base.DeleteCfgsOfCfgName(name);
        }

        public override int GetPlatformNames(uint celt, string[] names, uint[] actual)
        {
            actual = null;
            names = null;

            return VSConstants.S_OK;
        }

        public override int GetSupportedPlatformNames(uint celt, string[] names, uint[] actual)
        {
            actual = null;
            names = null;

            return VSConstants.S_OK;
        }
    }
}
