/*
 * Reads the AiFullPath value from the extension's General options page through the DTE automation
 * object.
 */
using System;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;


using EnvDTE;


namespace Selbedex.AdvInstExtUtils.AICommands
{
	class AIPathFromOptions
	{
		public static string AiInstallRootPath
		{

			get
			{
				string installRootPath = null;

				// Any failure, such as a missing DTE or property, is swallowed and leaves null.
				try
				{
					DTE dte = Package.GetGlobalService(typeof(DTE)) as DTE;
					var advInstProps = dte.Properties["Advanced Installer Extension", "General"];
					var advInstInstallationLocation = advInstProps.Item("AiFullPath");
					installRootPath = advInstInstallationLocation.Value as string;
				}
				catch (Exception)
				{
				}

				return installRootPath;
			}

		}

	}
}
