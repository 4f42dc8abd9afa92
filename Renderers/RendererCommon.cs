/*
 * Static, stateless helpers shared by renderers. GenerateUniqueFileName builds an output path that
 * does not overwrite an existing file, and ReturnOutputFileNotFoundError formats the message used
 * when a saved output is gone. GetFieldText produces per-item text for the names listed in
 * KnownFields, while GetSingleFieldText produces report-wide text. The display-name helpers reduce
 * paths or set names to bare names joined by ", ".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SPACommon.Objects;
using System.IO;
using SPAInternal;
using SPACommon;
using System.Runtime.InteropServices;
using System.Data;
using System.Windows.Media;
using System.Windows.Controls;

namespace Renderers
{
    public class RendererCommon
    {

        /// <summary>
        /// Names the file "&lt;template base name&gt;-&lt;reportName&gt;-&lt;time in "u"
        /// format&gt;" in outputDirectory. Colons become dashes so the time is legal in a file
        /// name. A number is appended only when the first candidate is taken.
        /// </summary>
        public static string GenerateUniqueFileName(string templateDocument, string outputDirectory, string reportName, string extension)
        {
            // This exact text selects a fixed Document Output folder under the user's
            // ApplicationData folder, which is created if it is missing.
            if (outputDirectory == "SPA Document Output")
            {
                outputDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) +
                "\\Belrovel Software\\Belrovel Project Analyzer\\Document Output";
                if (Directory.Exists(outputDirectory) == false)
                {
                    Directory.CreateDirectory(outputDirectory);
                }
            }

            int beginIndex = templateDocument.LastIndexOf(Path.DirectorySeparatorChar);
            // Takes the text between the last directory separator and the last dot. For
            // "C:\T\List.htm" the separator is at index 4 and the dot at index 9, giving
            // Substring(5, 4) = "List". With no separator, LastIndexOf returns -1 and the name
            // starts at index 0.
            string outputFile = templateDocument.Substring(beginIndex + 1, templateDocument.LastIndexOf(".") - beginIndex - 1);
            outputFile += "-" + reportName + "-" + DateTime.Now.ToString("u");
            outputFile = outputFile.Replace(":", "-");
            if (String.IsNullOrEmpty(extension))
            {
                // Path.GetExtension includes the leading dot, matching how extension is appended
                // below.
                extension = Path.GetExtension(templateDocument);
            }

            string outputFileName = "";
            int count = 1;

            outputFileName = Path.Combine(outputDirectory, outputFile + extension);

            // Probes numbered names in turn: if "X.htm" exists, "X1.htm" is tried, then "X2.htm",
            // and so on. The number goes before the extension, straight after the timestamp.
            while (File.Exists(outputFileName))
            {
                outputFileName = Path.Combine(outputDirectory, outputFile + count.ToString() + extension);
                count++;
            }

            return outputFileName;
        }


        public static string ReturnOutputFileNotFoundError(string fileName)
        {
            return String.Format("Could not find file: {0}.  You may not have specified an output folder for this file to be saved automatically.  In order for the file to be recalled at a later time, it must be saved manually or an output folder must be specified.", fileName);
        }

        public static string[] KnownFields = { "name", "count", "description", "projectset", "threshold1", "threshold2", "gradetype", "score" };
        /// <summary>
        /// The match ignores case because the field is lower-cased first, so "Score" and "SCORE"
        /// both pass.
        /// </summary>
        public static bool IsKnownField(string field)
        {
            return KnownFields.ToList().Contains(field.ToLower());
        }

        /// <summary>
        /// Handles report-wide fields. The match is case-sensitive, and only "projectset" produces
        /// text; any other name yields "". A comparison report lists every project key's set name,
        /// while other reports use the single key's set.
        /// </summary>
        public static string GetSingleFieldText(string fieldName, InternalReportType reportType, ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            string retValue = "";
            switch (fieldName)
            {
                case "projectset":
                    if (reportType == InternalReportType.Comparison)
                    {
                        retValue = GetSetDisplayNames(reportOutput.ProjectKeys);
                    }
                    else
                    {
                        retValue = key.ProjectSet;
                    }
                    break;
            }
            return retValue;
        }

        /// <summary>
        /// Returns "" for a name not in KnownFields. "projectset" passes that check but has no case
        /// here, so it also yields "".
        /// </summary>
        public static string GetFieldText(string scorePortion, InternalReportType reportType, ReportOutputItem reportOutputItem, ExtractedTaskInformation key)
        {
            string retValue = "";
            if (!IsKnownField(scorePortion))
            {
                return "";
            }

            switch (scorePortion.ToLower())
            {
                case "name":
                    if (reportType != InternalReportType.Matrix)
                        retValue = reportOutputItem.Criteria.Name;
                    break;
                case "count":
                    if (reportType != InternalReportType.Matrix)
                    {
                        var count = (float)reportOutputItem.Score[key].Matched;
                        retValue = count.ToString();
                    }
                    else
                    {
                        // Matrix counts cannot be taken from a single item here, so they throw
                        // instead of returning a value.
                        throw new NotSupportedException("Individual matrix report values should be calculated and managed by the report author");
                    }
                    break;
                case "description":
                    retValue = reportOutputItem.Criteria.Description;
                    break;
                case "threshold1":
                    retValue = reportOutputItem.Criteria.LeftValue.ToString();
                    break;
                case "threshold2":
                    retValue = reportOutputItem.Criteria.MiddleValue.ToString();
                    break;
                case "gradetype":
                    retValue = reportOutputItem.Criteria.Grading.ToString();
                    break;
                // RawCount prints Matched and FullCount prints Raw, both with no decimals. Every
                // other score type prints Percent with one decimal, so 66.66 becomes "66.7".
                case "score":
                    ScoreType scoreType = reportOutputItem.Criteria.ScoreType;
                    Score score = reportOutputItem.Score[key];
                    switch (scoreType)
                    {
                        case ScoreType.RawCount:
                            float valueRaw = score.Matched;
                            retValue = valueRaw.ToString("f0");
                            break;
                        case ScoreType.FullCount:
                            float valueFull = score.Raw;
                            retValue = valueFull.ToString("f0");
                            break;
                        default:
                            retValue = score.Percent.ToString("f1");
                            break;
                    }
                    break;
            }
            return retValue;
        }


        public static string GetDisplayNames(List<ExtractedTaskInformation> keys)
        {
            return String.Join(", ", BuildPathlessInputNames(keys.Select(p => p.FileName).ToList()).ToArray());
        }

        public static string GetSetDisplayNames(List<ExtractedTaskInformation> keys)
        {
            return String.Join(", ", BuildPathlessInputNames(keys.Select(p => p.ProjectSet).ToList()).ToArray());
        }

        /// <summary>
        /// Keeps input order and strips the directory and the last extension: "C:\a\Plan.mpp"
        /// becomes "Plan". For set names, this also drops any text after a final dot, so "Set.v2"
        /// becomes "Set".
        /// </summary>
        public static List<string> BuildPathlessInputNames(List<string> keys)
        {
            List<string> names = new List<string>();
            keys.ForEach(p => names.Add(System.IO.Path.GetFileNameWithoutExtension(p)));
            return names;
        }
    }
}
