/*
 * Reads a text resource of "#define name value" lines into this name-to-integer dictionary. Load
 * clears old entries, then matches each line with a regex and adds each valid pair. It logs errors
 * and returns false if the resource is missing or reading fails.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MelviFen.Tools.Unity
{
	// this class loads and stores the .defineid file output by the Flash API
    class DefineIdFile : Dictionary<string, int>
    {
        protected const string DEFINE = "#define";

        protected static readonly char[] NEWLINE = new char[] { '\n' };
        protected static readonly char[] TRIMLINE = new char[] { ' ', '\t', '\r' };
        protected static readonly char[] TRIMENTRY = new char[] { ' ', '\t' };

		public bool Load(string strFilename)
		{
			// Clearing comes before any check, so a failed load leaves no old entries, though
			// pairs added before an exception remain.
			this.Clear();

			UnityEngine.TextAsset textAsset = (UnityEngine.TextAsset)UnityEngine.Resources.Load(strFilename, typeof(UnityEngine.TextAsset));
			if (textAsset == null)
			{
                UnityEngine.Debug.LogError("Failed to load: " + strFilename + " (TextAsset not found)");
				return false;
			}
			
			try
			{
				// Matches anywhere in a line, so "#define HERO 12 // x" yields HERO → 12.
				Regex entryRegex = new Regex(@"#define\s+(\w+)\s+(\d+)");

				MemoryStream textStream = new MemoryStream(textAsset.bytes);
				StreamReader textReader = new StreamReader(textStream);

				string strLine;
				while ((strLine = textReader.ReadLine()) != null)
				{
					// match the line against '#define name value'
					Match match = entryRegex.Match(strLine);
					if (match.Success)
					{
						// set the name and value
						String strId = match.Groups[1].ToString();
						String strValue = match.Groups[2].ToString();

						// Add throws on a repeated name and Convert throws beyond int range; both
						// are swallowed, so the first definition wins.
						try
						{
							// convert value to an integer
							int iId = Convert.ToInt32(strValue);
							
							// add entry to dictionary
							this.Add(strId, iId);
						}
						catch (Exception)
						{
						}
					}
				}

				textReader.Close();
			}
			catch (Exception exc)
			{
	            UnityEngine.Debug.LogError("Failed to load: " + strFilename);
                UnityEngine.Debug.LogError(exc.Message + "\n" + exc.StackTrace);
				return false;
			}
			
			return true;
		}
    }
}
