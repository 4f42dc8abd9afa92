/*
 * Provides the "HTML/Web" output renderer for the host's IOutputRenderer contract. Settings travel
 * as a string dictionary with the keys TemplateFile, OutputDirectory, AdditionalFiles
 * (semicolon-joined) and CreateTaskSheets. GetDefaultSettings builds starting values for a report
 * type, and ShowCustomSettingsForm lets the user edit them in a dialog. Initialize copies the
 * values into fields that RenderOutput reads, so Initialize must run before RenderOutput.
 * RenderOutput checks its input and resolves the template, hands generation to HTMLUserControl,
 * and gathers the resulting entries in FinalOutputs; DoOutputFile then opens one produced file.
 * RenderOutput and DoOutputFile report failure by returning false with a message in LastError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using SPACommon.Objects;
using SPACommon;
using SPAInternal;
using System.Dynamic;

using System.ComponentModel;

namespace Renderers
{
    public class HTMLDriver : IOutputRenderer
    {
        private string outputFileName = "";
        /// <summary>
        /// Holds the message from the most recent failure. Nothing here clears it on success, so
        /// read it only after a false return.
        /// </summary>
        private string lastError = "";

        /// <summary>
        /// Template path loaded by Initialize. RenderOutput may overwrite it with a path rooted at
        /// Win32Helper.GetSPALocation(), and later calls then use that rooted path.
        /// </summary>
        private string fileName = "";
        private string outputDirectory = "";
        /// <summary>
        /// Raw semicolon-separated AdditionalFiles setting; the split form below is what gets
        /// passed to generation.
        /// </summary>
        private string additionalFilesString = "";
        /// <summary>
        /// Starts empty and changes only when Initialize sees a non-empty AdditionalFiles setting.
        /// </summary>
        private List<string> additionalFiles = new List<string>();
        /// <summary>
        /// Stays true when the CreateTaskSheets setting is missing or empty.
        /// </summary>
        private bool createTaskSheet = true;

        public string LastError
        {
            get { return lastError; }
        }

        #region IOutputRenderer Members

        public event OutputRequestDelegate OutputRequest;

        public string ImageFileName
        {
            get { return "Project-64.png"; }
        }

        public string SmallImageFileName
        {
            get { return "web.png"; }
        }

        public string RendererName
        {
            get { return "HTML/Web"; }
        }

        public string Author
        {
            get { return Globals.Author; }
        }

        public string Company
        {
            get { return Globals.Author; }
        }

        public string Version
        {
            get { return Globals.Version; }
        }


        public bool RequiresOutput
        {
            get { return false; }
        }


        public bool CanCopy
        {
            get { return false; }
        }

        public bool CanPrint
        {
            get { return false; }
        }

        private List<OutputDefinition> finalOutputs;
        /// <summary>
        /// Created on first access. Nothing here clears it, so entries from every RenderOutput
        /// call, including "Error" placeholders, accumulate.
        /// </summary>
        public List<OutputDefinition> FinalOutputs
        {
            get
            {
                if (finalOutputs == null)
                {
                    finalOutputs = new List<OutputDefinition>();
                }
                return finalOutputs; 
            }
        }

        public void DoCopy()
        {

        }

        public void DoPrint()
        {
            
        }

        public string Id
        {
            get { return "{6F7CCEF9-C347-4e4a-9009-1C9F2D3470CF}"; }
        }

        public bool HasCustomSettings
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Pre-fills the settings dialog from the dictionary. Only when the user confirms are all
        /// four keys written back and true returned; on cancel the dictionary is left untouched. It
        /// also updates the createTaskSheet field from the existing setting.
        /// </summary>
        public bool ShowCustomSettingsForm(ref Dictionary<string, string> settings)
        {
            string fileName = "";
            string outputDirectory = "";
            string additionalOutputs = "";
            string createTS = ""; 
            bool result = false;

            // TryGetValue sets the out variable to null for a missing key, so absent settings
            // reach the dialog as null.
            settings.TryGetValue("TemplateFile", out fileName);
            settings.TryGetValue("OutputDirectory", out outputDirectory);
            settings.TryGetValue("AdditionalFiles", out additionalOutputs);
            settings.TryGetValue("CreateTaskSheets", out createTS);
            if (!String.IsNullOrEmpty(createTS))
            {
                // Boolean.Parse accepts "true" or "false" in any letter case and throws
                // FormatException for any other text.
                createTaskSheet = Boolean.Parse(createTS);
            }

            HTMLDriverSettings driverSettings = new HTMLDriverSettings();
            driverSettings.OutputDirectory = outputDirectory;
            driverSettings.TemplateDocument = fileName;
            driverSettings.CreateTaskSheets = createTaskSheet;
            if (!String.IsNullOrEmpty(additionalOutputs))
            {
                // For example, "a.png;b.png" becomes two entries; a trailing ';' would add an
                // empty entry.
                driverSettings.AdditionalFiles = additionalOutputs.Split(';').ToList();
            }
            bool? dialogResult = driverSettings.ShowDialog();
            if (dialogResult == true && dialogResult != null)
            {
                fileName = driverSettings.TemplateDocument;
                outputDirectory = driverSettings.OutputDirectory;
                settings["TemplateFile"] = driverSettings.TemplateDocument;
                settings["OutputDirectory"] = driverSettings.OutputDirectory;
                // Joined with ';' so the value splits back into the same list in Initialize and in
                // this form.
                settings["AdditionalFiles"] = String.Join(";", driverSettings.AdditionalFiles.ConvertAll(delegate(String p) { return p.ToString(); }).ToArray());
                settings["CreateTaskSheets"] = driverSettings.CreateTaskSheets.ToString();
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Always returns true. A missing TemplateFile leaves fileName null, and RenderOutput then
        /// fails with "No output template file defined."
        /// </summary>
        public bool Initialize(Dictionary<string, string> settings)
        {
            string createTS = "";
            settings.TryGetValue("TemplateFile", out fileName);
            settings.TryGetValue("OutputDirectory", out outputDirectory);
            settings.TryGetValue("AdditionalFiles", out additionalFilesString);
            settings.TryGetValue("CreateTaskSheets", out createTS);

            if (!String.IsNullOrEmpty(additionalFilesString))
            {
                additionalFiles = additionalFilesString.Split(';').ToList();
            }
            if (!String.IsNullOrEmpty(createTS))
            {
                createTaskSheet = Boolean.Parse(createTS);
            }
            return true;
        }

        /// <summary>
        /// Steps run in order: reject an empty item list, resolve the template path, generate
        /// through HTMLUserControl, and then check the control's error and the item count. The
        /// first failing step sets lastError and returns false.
        /// </summary>
        public bool RenderOutput(ReportOutput reportOutput, FinalReportOutputInformation finalReportInformation)
        {
            bool success = true;
            try
            {
                //Error checking... make sure there are items to process
                if (reportOutput.OutputItems.Count() == 0)
                {
                    FinalOutputs.Add(new OutputDefinition() { DisplayName = "Error", HasOutputDisplay = false, HasOutputFile = false });
                    lastError = "No report items to generate";
                    return false;
                }

                // Resolves the template: an existing path is used as it is. An empty path fails.
                // Any other path is retried relative to Win32Helper.GetSPALocation(), so
                // "Templates\X.htm" becomes that location plus "\Templates\X.htm". Path.Combine
                // returns an already-rooted fileName unchanged.
                if (!File.Exists(fileName))
                {
                    if (String.IsNullOrEmpty(fileName))
                    {
                        FinalOutputs.Add(new OutputDefinition() { DisplayName = "Error", HasOutputDisplay = false, HasOutputFile = false });
                        lastError = "No output template file defined.";
                        return false;
                    }
                    
                    fileName = Path.Combine(Win32Helper.GetSPALocation(), fileName);
                    if (!File.Exists(fileName))
                    {
                        FinalOutputs.Add(new OutputDefinition() { DisplayName = "Error", HasOutputDisplay = false, HasOutputFile = false });
                        lastError = "Unable to locate template file " + fileName;
                        return false;
                    }
                }

                // The control is shown for the duration of generation and closed afterwards.
                var htmlForm = new HTMLUserControl();
                htmlForm.Show();
                var items = htmlForm.GenerateHTMLFiles(reportOutput, fileName, outputDirectory, additionalFiles, createTaskSheet);
                // The items are added before the error checks, so a run that fails still leaves
                // its produced entries in FinalOutputs.
                FinalOutputs.AddRange(items);
                htmlForm.Close();

                if (htmlForm.LastError.Length > 0)
                {
                    lastError = htmlForm.LastError;
                    return false;
                }

                if (items.Count == 0)
                {
                    lastError = "No output files were generated.";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The stack trace is appended to the message so LastError carries both.
                lastError = ex.Message + System.Environment.NewLine + ex.StackTrace;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns no in-app view for any output; results are reached through DoOutputFile instead.
        /// </summary>
        public System.Windows.Controls.UserControl DoOutputDisplay(OutputDefinition outputDefinition)
        {
            return null;
        }

        /// <summary>
        /// Confirms the file still exists before passing its path to Process.Start. A missing file
        /// gets the shared explanatory message from RendererCommon.
        /// </summary>
        public bool DoOutputFile(OutputDefinition outputDefinition)
        {
            bool success = true;

            if (!File.Exists(outputDefinition.OutputFileName))
            {
                lastError = RendererCommon.ReturnOutputFileNotFoundError(outputDefinition.OutputFileName);
                return false;
            }
            try
            {
                Process.Start(outputDefinition.OutputFileName);
            }
            catch (Exception ex)
            {
                lastError = ex.ToFormattedExceptionString();
                success = false;
            }
            return success;
        }


        public bool HasDefaultSettings
        {
            get { return true; }
        }

        /// <summary>
        /// CreateTaskSheets is not included, so after Initialize createTaskSheet keeps its current
        /// value (true by default). An unrecognized reportId yields an empty TemplateFile.
        /// </summary>
        public Dictionary<string, string> GetDefaultSettings(string reportId)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();

            settings.Add("TemplateFile", GetDefaultTemplate(reportId));
            settings.Add("OutputDirectory", Win32Helper.GetSPADocumentOutputLocation());
            settings.Add("AdditionalFiles", String.Join(";", GetAdditionalFiles(reportId).ConvertAll(delegate(String p) { return p.ToString(); }).ToArray()));

            return settings;
        }
        #endregion

        /// <summary>
        /// Maps the three known report type ids to the style-1 .htm template under the install
        /// location's Templates folder. Any other id returns "".
        /// </summary>
        private string GetDefaultTemplate(string reportId)
        {
            string retValue = "";
            //Simple List
            if (reportId == ReportTypeIds.SimpleListId)                                
            {
                retValue = Path.Combine(Win32Helper.GetSPALocation(), "Templates", "Simple List", "Web", "Simple-List-Report-Template-Style-1.htm");
            }
            else if (reportId == ReportTypeIds.MatrixId)
            {
                retValue = Path.Combine(Win32Helper.GetSPALocation(), "Templates", "Matrix", "Web", "Matrix-Report-Template-Style-1.htm");
            }
            else if (reportId == ReportTypeIds.ComparisonId)
            {
                retValue = Path.Combine(Win32Helper.GetSPALocation(), "Templates", "Comparison", "Web", "Comparison-Report-Template-Style-1.htm");
            }
            return retValue;
        }

        /// <summary>
        /// Returns the same two images from the Simple List web template folder for every report
        /// type.
        /// </summary>
        private List<string> GetAdditionalFiles(string reportId)
        {
            var list = new List<string>();
            list.Add(Path.Combine(Win32Helper.GetSPALocation(), "Templates", "Simple List", "Web", "ScorecardTemplate_Bottom-Style-1.png"));
            list.Add(Path.Combine(Win32Helper.GetSPALocation(), "Templates", "Simple List", "Web", "ScorecardTemplate_Top-Style-1.png"));
            return list;
        }

    }
}
