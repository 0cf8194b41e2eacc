using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Zaldatec.Catalog.Logging;

namespace Zaldatec.Catalog
{
    /// <summary>
    /// Logging, the locations of the profile files and text helpers shared by every part.
    /// </summary>
    public static class Statics
    {
        /// <summary>
        /// Where the parts write what they do.
        /// </summary>
        public interface ILogger
        {
            void Log(string Message, EventLogEntryType Status);
            void Log(string Message, EventLogEntryType Status, bool VerboseInfo);
            void LogDebug(string Message);
            void LogError(string Message);
            void LogError(string message, Exception exception);
            void LogSuccess(string Message);
            void LogInfo(string Message, bool verboseInfo = false);
        }

        /// <summary>
        /// One logger for the whole process, made when the class is first used.
        /// </summary>
        private static readonly ILogger logger = new Log4NetLogger("Zaldatec.Catalog");

        private static readonly Regex emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        #region Locations
        /// <summary>
        /// Gets the file that lists the profiles: appSettings "ProfilesConfigLocation", else profiles.config beside the program.
        /// </summary>
        public static string ProfilesConfigLocation
        {
            get { return GetLocation("ProfilesConfigLocation", "profiles.config"); }
        }

        /// <summary>
        /// Gets the default profile: appSettings "ConfigXmlLocation", else Config.xml beside the program.
        /// </summary>
        public static string ConfigXmlLocation
        {
            get { return GetLocation("ConfigXmlLocation", "Config.xml"); }
        }

        private static string GetLocation(string key, string defaultFileName)
        {
            // An absolute appSettings value is kept as it is. A relative one is taken from the
            // program's folder, not from the working directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[key] ?? defaultFileName);
        }
        #endregion

        #region Logging
        public static ILogger GetLogger()
        {
            return logger;
        }

        public static void Log(string Message, EventLogEntryType Status)
        {
            logger.Log(Message, Status);
        }

        public static void Log(string Message, EventLogEntryType Status, bool VerboseInfo)
        {
            logger.Log(Message, Status, VerboseInfo);
        }

        public static void LogDebug(string Message)
        {
            logger.LogDebug(Message);
        }

        public static void LogError(string Message)
        {
            logger.LogError(Message);
        }
        #endregion

        #region Text
        public static bool IsBlank(string value)
        {
            // Null, empty and whitespace-only text all count as blank.
            return value == null || value.Trim().Length == 0;
        }

        public static bool IsEmail(string value)
        {
            // Null is not an email, and no exception is thrown.
            return value != null && emailPattern.IsMatch(value);
        }

        /// <summary>
        /// Turns an HTML body (one with closing tags) into plain text: tags dropped, entities decoded, one line per block, lines trimmed, blank lines dropped.
        /// </summary>
        public static string HtmlToTextWithNewLineTrim(string html)
        {
            if (html == null)
            {
                return "";
            }

            string text = html;
            // Text with no closing tag is treated as plain. Only the line trimming below applies
            // to it, so a lone '<' in plain text stays.
            if (html.Contains("</"))
            {
                // Head, script and style are removed together with their content first. Otherwise
                // the tag strip below would leave their text behind.
                text = Regex.Replace(html, @"<(head|script|style)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                // Line breaks are put in before the tags are stripped, while the block ends can
                // still be seen.
                text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|li|h[1-6])\s*>", "\n", RegexOptions.IgnoreCase);
                // Decoding comes after the strip, so an encoded "&lt;b&gt;" ends up as the text
                // "<b>" instead of being removed. No-break spaces become plain spaces.
                text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Replace('\u00A0', ' ');
            }

            // Splits only on '\n'; Trim removes any '\r' left at a line end. The lines are joined
            // again with Environment.NewLine.
            return string.Join(Environment.NewLine, text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0));
        }
        #endregion
    }
}
