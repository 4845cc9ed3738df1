/*
 * Wraps one AICmndBase run and reports its end through the ExecuteCompleted event. Start raises it
 * on a new thread, and RunProcessAndWait raises it on the calling thread. Unless the run is
 * output-free, the tool's output, with warning blocks trimmed, is stored in mOutput, which Output
 * returns. A non-zero exit code leaves it empty. mRunning stops a second start while a run is in
 * progress, and OnExecuteCompleted clears it before notifying handlers, which can read Output.
 */
using System;
using System.Threading;

namespace Selbedex.AdvInstExtUtils.AICommands
{
    public class Execute
    {
        private AICmndBase mExecProcess;
        /// <summary>
        /// Set when a run begins and cleared in OnExecuteCompleted. While it is true, Start and
        /// RunProcessAndWait do nothing.
        /// </summary>
        private bool mRunning;
        private string mOutput = string.Empty;

        public object Tag
        {
            get;
            set;
        }

        /// <summary>
        /// When true, the tool runs without output capture and mOutput is not written.
        /// </summary>
        private bool mNoOutput;

        public Execute(string arguments, AICmndBase.ApplicationType aAppType = AICmndBase.ApplicationType.Com, bool aNoOutput = false)
        {
            mNoOutput = aNoOutput;
            mExecProcess = new AICmndBase(arguments, aAppType);
            mRunning = false;
        }

        public void Start()
        {
            if (!mRunning)
            {
                mRunning = true;

                ThreadStart threadStart = new ThreadStart(() =>
                {
                    try
                    {
                        if (mNoOutput)
                        {
                            mExecProcess.ExecuteIgnoreOutput();
                        }
                        else
                        {
                            // Execute writes straight into mOutput. The exit code then decides
                            // whether that text is kept, trimmed of warnings, or cleared.
                            int result = mExecProcess.Execute(out mOutput);
                            if (result != 0)
                            {
                                mOutput = string.Empty;
                            }
                            else 
                            {
                                // remove possible warnings since the Current Project may not be saved
                                mOutput = AiOutputTools.TrimWarnings(mOutput);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Raised in finally, so handlers run on the worker thread even when the
                        // run throws.
                        OnExecuteCompleted();
                    }
                }
                );

                Thread processExecThread = new Thread(threadStart);

                try
                {
                    processExecThread.Start();
                }
                catch (Exception)
                {
                    // If the thread cannot be started, completion is reported on the caller's
                    // thread instead, so handlers still run.
                    OnExecuteCompleted();
                }
            }
        }

        /// <summary>
        /// Blocking form of Start: both the run and the ExecuteCompleted handlers happen on the
        /// calling thread before this returns.
        /// </summary>
        public void RunProcessAndWait()
        {
            if (!mRunning)
            {
                mRunning = true;

                try
                {
                    if (mNoOutput)
                    {
                        mExecProcess.ExecuteIgnoreOutput();
                    }
                    else
                    {
                        int result = mExecProcess.Execute(out mOutput);
                        if (  result != 0)
                        {
                            mOutput = string.Empty;
                        }
                        else
                        {
                            // remove possible warnings since the Current Project may not be saved
                            mOutput = AiOutputTools.TrimWarnings(mOutput);
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    OnExecuteCompleted();
                }
            }
        }

        // delegates for Execute
        /// <summary>
        /// Event for anyone interested to know when the AI Process has actually been exited
        /// or to actually fetch the stdout out if exists
        /// </summary>
        public event EventHandler ExecuteCompleted;

        protected virtual void OnExecuteCompleted()
        {
            // Exceptions thrown by handlers are swallowed here, so they never reach the worker
            // thread or the caller.
            try
            {
                // Cleared before handlers run, so the guard is already reset when they see the
                // result.
                mRunning = false;

                // Copy to a temporary variable to be thread-safe.
                EventHandler executeCompleted = ExecuteCompleted;
                if (executeCompleted != null)
                {
                    executeCompleted(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        public string Output
        {
            get
            {
                return mOutput;
            }
        }
    }
}
