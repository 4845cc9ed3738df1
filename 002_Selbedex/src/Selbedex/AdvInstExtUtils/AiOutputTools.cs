/*
 * Removes every <WARNING>…</WARNING> block from tool output, e.g. "a<WARNING>x</WARNING>b" becomes
 * "ab".
 */
using System.Text;

namespace Selbedex.AdvInstExtUtils
{
    public class AiOutputTools
    {
        const string WarnBegin = "<WARNING>";
        const string WarnEnd = "</WARNING>";

        public static string TrimWarnings(string original)
        {
            string trimmed = original;

            while (true)
            {
                int startWarn = trimmed.IndexOf(WarnBegin);
                if (-1 == startWarn)
                {
                    break;
                }

                StringBuilder builder = new StringBuilder(trimmed.Substring(0, startWarn));
                // The end tag is searched for only after the start tag. With none, everything from
                // the start tag on is dropped, e.g. "a<WARNING>x" gives "a".
                int endWarnEnd = trimmed.IndexOf(WarnEnd, startWarn + WarnBegin.Length);
                if (-1 != endWarnEnd)
                {
                    builder.Append(trimmed.Substring(endWarnEnd + WarnEnd.Length));
                }

                trimmed = builder.ToString();
            }

            return trimmed;
        }
    }
}
