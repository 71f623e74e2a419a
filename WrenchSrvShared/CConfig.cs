using System;
using System.IO;

namespace WrenchSrvShared
{
    /// <summary>
    /// Reads the settings in Config.ini in the folder of the running program
    /// </summary>
    public class CConfig
    {
        #region Constants
        private const string CONFIG_FILE = "Config.ini";
        #endregion

        #region Public
        /// <summary>
        /// Value of a key in a section of Config.ini; an empty string when either is missing
        /// </summary>
        /// <param name="sSection">Section name, without brackets</param>
        /// <param name="sKey">Key name, which may hold spaces</param>
        /// <returns>The value, trimmed</returns>
        public string ReadData(string sSection, string sKey)
        {
            string lsPath = Path.Combine(new CTools().GetAppPath(), CONFIG_FILE);
            string lsSection = string.Empty;
            string lsLine;
            int liPos;

            if (!File.Exists(lsPath))
            {
                return string.Empty;
            }
            foreach (string lsRawLine in File.ReadAllLines(lsPath))
            {
                lsLine = lsRawLine.Trim();
                if (lsLine.Length == 0 || lsLine.StartsWith(";") || lsLine.StartsWith("#"))
                {
                    continue;
                }
                if (lsLine.StartsWith("[") && lsLine.EndsWith("]"))
                {
                    lsSection = lsLine.Substring(1, lsLine.Length - 2).Trim();
                    continue;
                }
                liPos = lsLine.IndexOf('=');
                if (liPos > 0 && string.Equals(lsSection, sSection, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(lsLine.Substring(0, liPos).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                {
                    return lsLine.Substring(liPos + 1).Trim();
                }
            }
            return string.Empty;
        }
        #endregion
    }
}
