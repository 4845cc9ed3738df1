/*
 * Removes every <WARNING>…</WARNING> span from Advanced Installer output; for example,
 * a<WARNING>x</WARNING>b becomes ab.
 */
using System;
using System.Text;

namespace Selbedex.AdvInstExtUtils
{
    /// <summary>
    /// Contains functions for processing AdvInst output
    /// </summary>
    public class AiOutputTools
    {
        #region Private fields

        private const string WarnBegin = "<WARNING>";

        private const string WarnEnd = "</WARNING>";

        #endregion

        /// <summary>
        /// Removes AdvInst output warnings
        /// </summary>
        public static string TrimWarnings(string original)
        {
            string result = original;

            int idx;

            while (true)
            {
                idx = result.IndexOf(WarnBegin);

                if (-1 == idx)
                {
                    break;
                }

                StringBuilder sb = new StringBuilder(result.Substring(0, idx));

                // The end tag is searched only after this start tag. If it is missing, everything
                // from the start tag on is dropped, which also ends the loop.
                int endIdx = result.IndexOf(WarnEnd, idx + WarnBegin.Length);

                if (-1 != endIdx)
                {
                    sb.Append(result.Substring(endIdx + WarnEnd.Length));
                }

                result = sb.ToString();
            }

            return result;
        }
    }
}
