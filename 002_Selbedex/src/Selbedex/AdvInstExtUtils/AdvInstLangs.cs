using System;
using System.Collections.Generic;
using System.Xml.Linq;

using EnvDTE;

using Selbedex.AdvInstExtUtils.AICommands;

namespace Selbedex.AdvInstExtUtils
{
	/// <summary>
	/// Lazily built singleton mapping long language names to short codes, filled once from the
	/// tool's language list.
	/// </summary>
	public class AdvInstLangs
	{
		private Dictionary<string, string> mAiKnownLangs;
		private static AdvInstLangs mInstance;

		private AdvInstLangs()
		{
			mAiKnownLangs = new Dictionary<string, string>();
			
			Init();
		}

		public static AdvInstLangs Instance
		{
			get
			{
				// Not locked, so two threads arriving first may each build an instance.
				if (null == mInstance)
				{
					mInstance = new AdvInstLangs();
				}

				return mInstance;
			}
		}

		/// <summary>
		/// If the tool fails or its output is not the expected XML the map stays empty and is never
		/// retried.
		/// </summary>
		private void Init()
		{
			string cmdToRun;
			try
			{

				cmdToRun = string.Format("/List -option langs");

				Execute cmdExec = new Execute(cmdToRun);
				cmdExec.ExecuteCompleted += new EventHandler(
					(object source, EventArgs args) =>
					{
						// convert AI lang help string to XMLDocument
						XDocument doc = XDocument.Parse(cmdExec.Output);

						// get each Lang element
						foreach (var lang in
							doc.Element("Languages").Elements("Language"))
						{
							var longDescAttr = lang.Attribute("LongDesc");
							var shortDescAttr = lang.Attribute("ShortDesc");

							// A duplicate long name throws and stops filling the map at that
							// entry.
							mAiKnownLangs.Add(longDescAttr.Value, shortDescAttr.Value);
						}
					}
				);

				// Runs inline, so the map is filled before the constructor returns.
				cmdExec.RunProcessAndWait();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Return a list of languages of the new project template dialog in Advanced Installer
		/// </summary>
		/// <returns></returns>
		public List<string> GetSupportedAdvinstLangs()
		{
			List<string> langs = new List<string>();
			foreach (var lang in mAiKnownLangs)
			{
				langs.Add(lang.Key);
			}
			return langs;
		}

		/// <summary>
		/// Get the AdvInst language short description based upon the largDescription
		/// which could be english retrieved by using the AI command-line utility
		/// </summary>
		/// <param name="aLongDesc"></param>
		/// <returns></returns>
		public string GetLangShortDesc(string aLongDesc)
		{
			try
			{
				string shortDesc;
				// Unknown names fall back to "en"; a null name throws ArgumentNullException,
				// handled below the same way.
				if (!mAiKnownLangs.TryGetValue(aLongDesc, out shortDesc))
				{
					// for the case where the VS show something else then the default language
					return "en"; 
				}

				return shortDesc;
			}
			catch (ArgumentNullException)
			{
				return "en";
			}
		}
	}
}
