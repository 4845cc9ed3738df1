/*
 * Maps Advanced Installer language long descriptions to short codes, from a list that the Advanced
 * Installer core supplies as XML. The single shared instance is created on first access, and its
 * constructor fills the map once, through Init. GetSupportedAdvinstLangs and GetLangShortDesc only
 * read that map and never reload it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Selbedex.AdvInstExtUtils
{
    public class AdvInstLangs
    {
        /// <summary>
        /// Keys are long descriptions and values are short codes; it stays the empty dictionary
        /// from the constructor when Init fails.
        /// </summary>
        Dictionary<string, string> mAiKnownLangs;

        private AdvInstLangs()
        {
            mAiKnownLangs = new Dictionary<string, string>();
            Init();
        }

        private static AdvInstLangs mInstance;

        /// <summary>
        /// Built lazily on first read; later reads return the same instance.
        /// </summary>
        public static AdvInstLangs Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new AdvInstLangs();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Any failure in fetching or parsing is swallowed, so the map stays empty:
        /// GetSupportedAdvinstLangs then returns an empty list and GetLangShortDesc returns "en"
        /// for every input.
        /// </summary>
        private void Init()
        {
            try {
                mAiKnownLangs = DeserializeSupportedLanguages(AppContext.AdvInstCore.GetSupportedLanguages());
            }
            catch (Exception) {
              // ignore exceptions
            }
        }

        /// <summary>
        /// Returns the long descriptions, the map's keys, in the dictionary's enumeration order.
        /// </summary>
        public List<string> GetSupportedAdvinstLangs()
        {
            List<string> langs = new List<string>();

            foreach (var kvp in mAiKnownLangs)
            {
                langs.Add(kvp.Key);
            }
            return langs;
        }

        /// <summary>
        /// Returns the short description of a known language long description.
        /// If the input is (wrongfully) null, it returns "en"
        /// If the input is not a known language, returns "en"
        /// </summary>
        /// <param name="aLongDesc">Long description</param>
        /// <returns>Short description (e.g. "en", "de")</returns>
        public string GetLangShortDesc(string aLongDesc)
        {

            try
            {
                string shortDesc;
                // TryGetValue throws ArgumentNullException for a null key, which the catch below
                // turns into "en".
                if (!mAiKnownLangs.TryGetValue(aLongDesc, out shortDesc))
                {
                    // input string does not exist, return en
                    return "en";
                }
                return shortDesc;
            }
            catch (ArgumentNullException)
            {
                return "en";
            }
        }

        /// <summary>
        /// Expects a root Languages element holding Language elements, each with LongDesc and
        /// ShortDesc attributes. A missing attribute, a missing root or a repeated LongDesc makes
        /// this throw, and in Init that discards the whole list.
        /// </summary>
        public Dictionary<string, string> DeserializeSupportedLanguages(string aSerializedLanguges)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            XDocument doc = XDocument.Parse(aSerializedLanguges);

            foreach (var lang in doc.Element("Languages").Elements("Language"))
            {
                XAttribute longDesc = lang.Attribute("LongDesc");
                XAttribute shortDesc = lang.Attribute("ShortDesc");

                result.Add(longDesc.Value, shortDesc.Value);
            }

            return result;
        }
    }
}
