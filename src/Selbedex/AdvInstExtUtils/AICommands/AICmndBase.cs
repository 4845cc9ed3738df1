/*
 * Builds and runs one command of an external installer tool as a child process, using either the
 * console AdvancedInstaller.com or the windowed advinst.exe. The tool's folder comes from
 * AiInstallRootPath plus the fixed bin\x86\ subfolder. The constructor only prepares the process.
 * Execute or ExecuteIgnoreOutput then runs it under a static lock shared by every instance, so no
 * two runs overlap.
 */
using System;
using System.Text;
using System.Threading;

using System.Diagnostics;
using System.IO;


namespace Selbedex.AdvInstExtUtils.AICommands
{
    public class AICmndBase
    {
        // must not include path
        private const string AIAppExe = "advinst.exe";
        private const string AIApp = "AdvancedInstaller.com";

        /// <summary>
        /// Static lock taken around every process run, so runs from different instances and threads
        /// happen one at a time.
        /// </summary>
        private static object SyncObject = new object();


		// a fixed part of any AI installation
		internal const string AiFixedSubPath = @"bin\x86\";

        public enum ApplicationType
        {
            Com,
            Exe
        }


		public static string AiInstallRootPath
		{
			get
			{
				string installRootPath = AIPathFromOptions.AiInstallRootPath;
				// A blank options value, or one naming a folder that does not exist, falls back to
				// the registry lookup.
				if (string.IsNullOrWhiteSpace(installRootPath)
					|| (!Directory.Exists(installRootPath))
					)
				{
					installRootPath = AIPathFromRegistry.Instance.AiInstallRootPath;
				}
				return installRootPath;
			}
		}

		public static string AiDirPath
		{
			get
			{
				string aiRootPath = AiInstallRootPath;
				if (string.IsNullOrWhiteSpace(aiRootPath))
				{
					return aiRootPath;
				}

				// A separator is added only when the root lacks one, e.g. "C:\AI" and "C:\AI\" both
				// give "C:\AI\bin\x86\".
				return Path.Combine(aiRootPath, AiFixedSubPath);
			}

		}
		
		public static string AiExePath
		{
			get
			{
				string AiPath = AiDirPath;

				if (null == AiPath)
					return null;

				// No separator is inserted because AiDirPath already ends in a backslash from
				// AiFixedSubPath, e.g. "C:\AI\bin\x86\" gives "C:\AI\bin\x86\advinst.exe".
				return string.Format("{0}{1}", AiPath, AIAppExe);
			}
		}
        
		public static string AiComPath
        {
            get
            {
                string AiPath = AiDirPath;

                if (null == AiPath)
                    return null;

                return string.Format("{0}{1}", AiPath, AIApp);
            }
        }

        private readonly Process mProcess;
        public AICmndBase(string aCommandLine, ApplicationType aAppType = ApplicationType.Com)
        {
            string appPath = (ApplicationType.Com == aAppType)
                ? AiComPath
                : AiExePath;

            // When no tool path is known, mProcess stays null, and both run methods then return
            // GenericError without starting anything.
            if (appPath != null)
            {
                mProcess = new Process();

                if (ApplicationType.Com == aAppType)
                    mProcess.StartInfo.CreateNoWindow = true;

                mProcess.StartInfo.UseShellExecute = false;
                mProcess.StartInfo.FileName = appPath;
                mProcess.StartInfo.Arguments = aCommandLine;
            }
		}

		/// <summary>
		/// Returns the tool's exit code and its standard output. If starting or any later step
		/// throws, the exception is swallowed and the result stays GenericError, with aOutput
		/// holding whatever was read.
		/// </summary>
		public int Execute(out string aOutput)
        {
            int result = AdvInstCmdLineConsts.GenericError;       // error in process start

            aOutput = "";

            if (mProcess != null)
            {
                mProcess.StartInfo.RedirectStandardOutput = true;
                // Tool output is decoded as UTF-8 whatever the console code page is; an encoding
                // is allowed only with the output redirected, so ExecuteIgnoreOutput sets none.
                mProcess.StartInfo.StandardOutputEncoding = ASCIIEncoding.UTF8;

                System.Threading.Monitor.Enter(SyncObject);
                try
                {
                    mProcess.Start();

                    // Output is read to the end before waiting, so a tool that fills the pipe
                    // buffer cannot block while this thread waits for it to exit.
                    aOutput = mProcess.StandardOutput.ReadToEnd();

                    mProcess.WaitForExit();
                    // ExitCode is read before Close, which releases the process information it
                    // comes from.
                    result = mProcess.ExitCode;
                    mProcess.Close();
                }
                catch (Exception)
                {
                }
                System.Threading.Monitor.Exit(SyncObject);
            }

            return result;
        }

        public int ExecuteIgnoreOutput()
        {
            int result = AdvInstCmdLineConsts.GenericError;       // error in process start

            if (mProcess != null)
            {
                System.Threading.Monitor.Enter(SyncObject);
                try
                {
                    mProcess.Start();

                    mProcess.WaitForExit();
                    result = mProcess.ExitCode;
                    mProcess.Close();
                }
                catch (Exception)
                {
                }
                System.Threading.Monitor.Exit(SyncObject);
            }

            return result;
        }
    }
}
