/*
 * Removes each WARNING-tagged block from a string, looping until no opening marker is left.
 */
namespace Selbedex.AdvInstExtUtils
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using System.Text;

    public class AiOutputTools
    {
        private const string WarnBegin = "<WARNING>";
        private const string WarnEnd = "</WARNING>";

        public static string TrimWarnings(string original)
        {
            string result = original;
            while (true)
            {
                int startIndex = result.IndexOf(WarnBegin);
                if (-1 == startIndex)
                {
                    return result;
                }
                StringBuilder builder = new StringBuilder(result.Substring(0, startIndex));
                // The closing marker is sought only after the opening one, so
                // "a<WARNING>x</WARNING>b" becomes "ab", while an unclosed "a<WARNING>x" becomes
                // "a" because the whole tail is dropped.
                int endIdx = result.IndexOf(WarnEnd, startIndex + WarnBegin.Length);
                if (-1 != endIdx)
                {
                    builder.Append(result.Substring(endIdx + WarnEnd.Length));
                }
                // Each pass removes at least the opening marker, so the loop always ends.
                result = builder.ToString();
            }
        }
    }
}
