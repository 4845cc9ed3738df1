using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;

using Selbedex.AdvInstExtUtils.AICommands;


namespace Selbedex.AdvInstExtUtils
{
	public enum AipContentType
	{
		Msi,
		NonMsi
	}

	public class AiUtils
	{
		const string AipContentCmd = "IsMsiPackage";


		/// <summary>
		/// Writes a UTF-16 command file with the header lines first and one command per line; the
		/// caller must delete the temp file.
		/// </summary>
		public static string CreateAicFile(string[] commands)
		{
			string tmpFile = Path.GetTempFileName();
			using (var writer = new StreamWriter(tmpFile, false, ASCIIEncoding.Unicode))
			{
				writer.WriteLine(";aic");
                writer.WriteLine("IsVsixCmd");
				foreach (var cmd in commands)
				{
					writer.WriteLine(cmd);
				}
				writer.Flush();
				writer.Close();
			}
			return tmpFile;
		}



		/// <summary>
		///  Create a new empty AIP project whith a certain type
		/// </summary>
		/// <param name="aAipPath"> path in where the AIP project containing the msi to be built should be located </param>
		/// <param name="aProjectType">'-type' parameter</param>
		/// <param name="aLanguage">'-lang' parameter</param>
		/// <param name="aOverwrite">if true overwrite the aAipPath</param>
		public static void CreateNewAipProject(string aAipPath, string aProjectType = "", string aLanguage = "", bool aOverwrite = true)
		{
			try
			{
				// Empty optional parts leave extra spaces in the command line.
				string cmd = string.Format("/NewProject \"{0}\" {1} {2} {3}",
					aAipPath,
					string.IsNullOrEmpty(aProjectType) ? string.Empty : string.Format("-type {0}", aProjectType),
					string.IsNullOrEmpty(aLanguage) ? string.Empty : string.Format("-lang {0}", aLanguage),
					aOverwrite ? "-overwrite" : string.Empty
					);

				Execute evExecute = new Execute(cmd);
				evExecute.RunProcessAndWait();
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		///  Create a new empty AIP project whith a certain type
		/// </summary>
		/// <param name="aFileToImport">'-source' parameter</param>
		/// <param name="aAipPath"> path in where the AIP project containing the msi to be built should be located </param>
		/// <param name="aProjectType">'-type' parameter</param>
		/// <param name="aLanguage">'-lang' parameter</param>
		/// <param name="aOverwrite">if true overwrite the aAipPath</param>
		public static void CreateNewAipProject(string aFileToImport, string aAipPath, string aProjectType = "", string aLanguage = "", bool aOverwrite = true)
		{
			try
			{
				string cmd = string.Format("/NewProjectImport -source \"{0}\" -project \"{1}\" {2} {3} {4}",
					aFileToImport,
					aAipPath,
					string.IsNullOrEmpty(aProjectType) ? string.Empty : string.Format("-type {0}", aProjectType),
					string.IsNullOrEmpty(aLanguage) ? string.Empty : string.Format("-lang {0}", aLanguage),
					aOverwrite ? "-overwrite" : string.Empty
					);

				Execute evExecute = new Execute(cmd);
				evExecute.RunProcessAndWait();
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Determine the type of the actual project
		/// </summary>
		/// <param name="aAipPath"></param>
		/// <returns></returns>
		public static AipContentType GetAipContentType(string aAipPath)
		{
			// Any non-zero exit is reported as NonMsi, as is output that is not an integer.
			string itemType;

			string cmdName = CreateAicFile(new string[] { AipContentCmd });

			string cmd = string.Format("/execute \"{0}\" \"{1}\"", aAipPath, cmdName);
			var aiCmd = new AICmndBase(cmd);
			string output;

			int result = aiCmd.Execute(out output);

			try
			{
				File.Delete(cmdName);
			}
			catch (Exception)
			{
			}
		
			if (result != 0)
			{
				// not exists ?
				return AipContentType.NonMsi;
			}

			// remove possible warnings since the Current Project may not be saved
			string strippedOutput = AiOutputTools.TrimWarnings(output);

			// strip possible additional subsequent commands from the result
			int idx = strippedOutput.IndexOf(AipContentCmd);
			if (-1 != idx)
			{
				strippedOutput = strippedOutput.Substring(idx + AipContentCmd.Length);
			}

			strippedOutput = strippedOutput.Trim(new char[] { '\r', '\n' });
			int projType;
			if (int.TryParse(strippedOutput, out projType))
			{
				itemType = "Msi";
			}
			else
			{
				itemType = "NonMsi";
			}

			return itemType == "Msi" ? AipContentType.Msi : AipContentType.NonMsi;
		}


		/// <summary>
		/// Returns the cleaned tool output, or empty on a non-zero exit.
		/// </summary>
		public static string ExecuteBatchCommands(string aFilename, string[] aCommands)
		{
			string cmdName = CreateAicFile(aCommands);

			string cmd = string.Format("/execute \"{0}\" \"{1}\"", aFilename, cmdName);
			var aiCmd = new AICmndBase(cmd);
			string output;

			int result = aiCmd.Execute(out output);
			if (result != 0)
			{
				// warning ?
				output = string.Empty;
			}
			else
			{
				// remove possible warnings since the Current Project may not be saved
				output = AiOutputTools.TrimWarnings(output);
			}

			File.Delete(cmdName);

			return output;
		}


		// There are only three special characters allowed in an Identifier. Underscore (_), 
		// period (.), and the digits (0-9). And they can never be the first character of the
		// string.

		public static string ExtractValidMsiIdentifier(string aSource)
		{
			string result = string.Empty;
			int i = 0;
			char ch;

			// A null source throws NullReferenceException here.
			while (i < aSource.Length)
			{
				ch = aSource[i];
				if ((('A' <= ch) && (ch <= 'Z')) ||
					(('a' <= ch) && (ch <= 'z')) || (ch == '_'))
				{
					result += ch;
					i++;
					break;
				}
				i++;
			}

			if (string.IsNullOrEmpty(result))
			{
				result += '_';
			}

			while (i < aSource.Length)
			{
				ch = aSource[i];
				if ((('A' <= ch) && (ch <= 'Z')) ||
					(('a' <= ch) && (ch <= 'z')) ||
					(('0' <= ch) && (ch <= '9')) ||
					(ch == '.') ||
					(ch == '_'))
				{
					result += ch;
				}
				i++;
			}

			return result;
		}

		/// <summary>
		/// Joins with an underscore only when a platform is given, e.g. "x64" and "Release" give
		/// "x64_Release".
		/// </summary>
		public static string ExtractAdvinstConfigName(string aPlatform, string aConfiguration)
		{
			string cfgName = aPlatform;
			cfgName += string.IsNullOrEmpty(aPlatform) ? "" : "_";
			cfgName += aConfiguration;

			return ExtractValidMsiIdentifier(cfgName);
		}

		/// <summary>
		/// True only when the root element has a Type attribute equal to "Advanced Installer",
		/// ignoring case; file errors other than XML parse errors propagate.
		/// </summary>
		public static bool IsValidAip(string aAipFile)
		{
			try
			{
				XDocument doc = XDocument.Load(aAipFile);
				var projTypeAttr = doc.Root.Attribute("Type");
				if (null == projTypeAttr)
				{
					return false;
				}
			
				return (0 == string.Compare(projTypeAttr.Value, "Advanced Installer", true));
			}
			catch (System.Xml.XmlException)
			{
				return false;
			}
		}
	}
}
