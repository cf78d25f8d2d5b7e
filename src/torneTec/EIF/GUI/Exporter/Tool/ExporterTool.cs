/*
 * Runs an external program as an export step and supports configuring that step through wizard
 * dialogs. Perform reads the exporter's name, enabled flag, program path and arguments from the
 * data model and skips the step with a warning when it is disabled or unconfigured. It resolves a
 * relative program path against the project folder, replaces `<Name_OutputFile>` macros in the
 * arguments with the quoted output file of another exporter, starts the program and reports each
 * outcome as a message. GetProperties, GetControls and SetParameters use the access object and the
 * path and argument accessors that Config loads, so Config must run before them. GetControls
 * caches one dialog per exporter object, and SetParameters writes values only for objects that
 * already have a cached dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.Messages.Definitions.Interfaces;
using TorneTec.Hbc.Data;
using torneTec.EIF.Container;
using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.EIF.Object;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using EifObject = torneTec.EIF.Object.Object;

namespace torneTec.EIF.GUI.Exporter.Tool
{
    /// <summary>
    /// This class can configure and perform an Exporter Tool. 
    /// </summary>
    public class ExporterTool : IFExport, IFExportChildren
    {
        /// <summary>
        /// Base data access object.
        /// Is needed to execute actions during export.
        /// </summary>
        private object baseObject;
        /// <summary>
        /// Shared data access used for every transaction here; both Config and Perform assign it.
        /// </summary>
        private Access access;
        /// <summary>
        /// These two fields are set only by Config; Perform declares locals with the same names and
        /// does not use them.
        /// </summary>
        private IDataAccessor<string> datApplicationPath;
        private IDataAccessor<string> datApplicationArgs;
        /// <summary>
        /// This accessor, datIsDisabled, datName and the two relation accessors are set only by
        /// InitializeAccessors, so they are null until macro expansion runs.
        /// </summary>
        private IDataAccessor<string> datExportFileName;
        private IDataAccessor<bool> datIsDisabled;
        private IDataAccessor<string> datName;
        private IRelationAccessor relApplication;
        private IRelationAccessor relApplicationToExporters;
        /// <summary>
        /// Set by Perform from the Tool object; GetExpandedMacros also writes its warnings here, so
        /// it depends on Perform having run first.
        /// </summary>
        private IFMessages IFMsg;
        private IFGUILibrary ifGUILib;
        /// <summary>
        /// Filled by GetControls and emptied by RemoveAll; SetParameters looks an exporter up here
        /// before it writes anything.
        /// </summary>
        private Dictionary<IObjectBase, ConfigDialogCtrlTool> createdDialogs = new Dictionary<IObjectBase, ConfigDialogCtrlTool>();
        private readonly string moduleStr = "Exporter.Tool";


        #region Constructor and Destructor

        // Constructor
        public ExporterTool(object baseObject)
        {
            this.baseObject = baseObject;
        }
        #endregion

        #region IFExport interface methods

        /// <summary>
        /// Configures the configuration wizard.
        /// </summary>
        /// <param name="Tool">The tool.</param>
        /// <param name="parent">The parent.</param>
        public void Config(object Tool, Control parent)
        {
            //Get all needed accessors	
            var libraryObj = EifObject.CreateObject<EifObject>("torneTec.EIF.GuiConfiguration");
            // The Tool and parent arguments are not used; Config only loads the management access
            // and the path and argument accessors.
            ifGUILib = EifObject.GetInterface<IFGUILibrary>(libraryObj);
            access = ifGUILib.GetManagementAccess() as Access;
            datApplicationPath = access.DataAspect.GetDataAccessor<string>("ApplicationPath");
            datApplicationArgs = access.DataAspect.GetDataAccessor<string>("ApplicationArgs");
        }

        /// <summary>
        /// Performs a specified Tool.
        /// </summary>
        /// <param name="Tool">The Exporter.</param>
        /// <param name="exporter">The Exporter.</param>
        public void Perform(object Tool, object exporter)
        {
            //Get all needed accessors and interfaces
            var libraryObj = EifObject.CreateObject<EifObject>("torneTec.EIF.GuiConfiguration");
            ifGUILib = EifObject.GetInterface<IFGUILibrary>(libraryObj);
            access = ifGUILib.GetManagementAccess() as Access;
            // Tool must be an EifObject, because the cast throws otherwise; all messages for this
            // run go to its message interface.
            IFMsg = EifObject.GetInterface<IFMessages>((EifObject)Tool);

            IDataAccessor<string> datName = access.DataAspect.GetDataAccessor<string>("Name");
            IDataAccessor<bool> datEnabled = access.DataAspect.GetDataAccessor<bool>("Enabled");
            IDataAccessor<string> datApplicationPath = access.DataAspect.GetDataAccessor<string>("ApplicationPath");
            IDataAccessor<string> datApplicationArgs = access.DataAspect.GetDataAccessor<string>("ApplicationArgs");
            IObjectBase objExp = (IObjectBase)exporter;

            // The four values are read inside one read transaction, which is closed before any
            // message is sent or the process is started.
            var transaction = access.TransactionAspect.StartReadTransaction();
            var name = datName.GetValue(objExp);
            var enabled = datEnabled.GetValue(objExp);
            var path = datApplicationPath.GetValue(objExp);
            var args = datApplicationArgs.GetValue(objExp);
            access.TransactionAspect.EndReadTransaction(transaction);

            //Check if Exporter is selected
            if (!enabled)
            {
                // The enabled check comes first, so a disabled exporter with no path is reported
                // as "not selected".
                IFMsg.AddMessage(MessageType.Warning, moduleStr, null, "Skipped the Exporter '{0}' because it was not selected.", name);
                return;
            }

            if (string.IsNullOrEmpty(path))
            {
                IFMsg.AddMessage(MessageType.Warning, moduleStr, null, "Skipped the Exporter '{0}' because it was not configured.", name);
                return;
            }

            //Build Exporter with parameters and excute Exporter process (e.g. start MDO.exe)
            Process myProcess = new Process();

            //Change to absolute path
            if (!path.Contains("\\") || path.StartsWith(".") || (!path.StartsWith("\\") && (path.IndexOf(":") != 1)))
            {
                // The path is treated as relative when it has no backslash, starts with '.', or
                // neither starts with '\' nor has ':' at index 1. For example, "x.exe" and
                // "tools\x.exe" both get the project folder prefixed, while "C:\x.exe" and
                // "\\srv\x.exe" are left as they are. Unlike macro paths, the result is not passed
                // through Path.GetFullPath.
                path = ifGUILib.GetProjectFolder() + "\\" + path;
            }

            myProcess.StartInfo.FileName = path;
            // A null or empty argument string expands to "".
            myProcess.StartInfo.Arguments = GetExpandedMacros(args, name);

            // The full command line is logged before the start attempt, so it appears even if the
            // start fails.
            IFMsg.AddMessage(MessageType.Info, moduleStr, null, "Exporter '{0}' task: \"{1} {2}\".", name, myProcess.StartInfo.FileName, myProcess.StartInfo.Arguments);
            try
            {
                // Process.Start returns false when no new process resource is started, and that
                // case is reported as a failure.
                if (myProcess.Start())
                {
                    IFMsg.AddMessage(MessageType.Info, moduleStr, null, "Exporter '{0}' task was successfully started.", name);
                }
                else
                {
                    IFMsg.AddMessage(MessageType.Error, moduleStr, null, "Exporter '{0}' task has failed to start.", name);
                }
            }
            catch (Exception ex)
            {
                // Start exceptions, such as a missing executable, are turned into an error
                // message, so Perform does not throw on a failed start.
                IFMsg.AddMessage(MessageType.Error, moduleStr, null, "Exporter '{0}' task has failed to start. " + ex.Message, name);
            }
            finally
            {
                // Only the Process object is released; the started program is not waited for and
                // keeps running.
                myProcess.Dispose();
            }
        }

        /// <summary>
        /// Gets the properties of the ExporterTool.
        /// </summary>
        /// <param name="obj">The ExporterTool.</param>
        /// <returns>List with strings (one entry for each possible configuration option).</returns>
        public List<string> GetProperties(object obj)
        {
            // Reads through the accessors that Config set, without opening a transaction. It
            // produces two lines, for example "Tool path: <not defined>" and "Arguments: -v".
            IObjectBase exporterObj = (IObjectBase)obj;
            List<string> properties = new List<string>();
            string property = "Tool path: ";
            string value = datApplicationPath.GetValue(exporterObj);
            if (string.IsNullOrEmpty(value))
            {
                property += "<not defined>";
            }
            else
            {
                property += value;
            }

            properties.Add(property);
            property = "Arguments: ";
            value = datApplicationArgs.GetValue(exporterObj);
            if (string.IsNullOrEmpty(value))
            {
                property += "<not defined>";
            }
            else
            {
                property += value;
            }

            properties.Add(property);
            return properties;
        }

        #endregion

        #region IFExportChildren interface methods

        /// <summary>
        /// Removes all configuration control dialogs to the internal dialog list.
        /// </summary>
        public void RemoveAll()
        {
            // After this, the next GetControls call builds a fresh dialog, and SetParameters
            // ignores objects until that happens.
            createdDialogs.Clear();
        }

        /// <summary>
        /// Gets the controls from the first configuration dialog.
        /// </summary>
        /// <param name="obj">The exporter object.</param>
        /// <param name="controls">A list with controls (headers/labels or text boxes).</param>
        /// <param name="defValues">A list with the default values for the controls.</param>
        /// <returns>The configuration control dialog.</returns>
        public object GetControls(object obj, out Control[] controls, out object[] defValues)
        {

            ConfigDialogCtrlTool ctrlToScroll = null;
            // There is one dialog per exporter object, and repeated calls reuse it.
            if (createdDialogs.TryGetValue((IObjectBase)obj, out ctrlToScroll) == false)
            {
                ctrlToScroll = new ConfigDialogCtrlTool(access, obj);
                createdDialogs.Add((IObjectBase)obj, ctrlToScroll);
            }

            //Get the data-based GUI controls and default values from the dialog
            ((IFWizChildControls)ctrlToScroll).GetControls(out controls, out defValues);

            // Stored values overwrite the dialog defaults by position: the path goes to index 0
            // and the arguments to index 1, whatever the index of the matching control. This
            // requires defValues to hold at least two entries.
            var transaction = access.TransactionAspect.StartReadTransaction();
            IObjectBase exporterBase = (IObjectBase)obj;
            if (controls != null)
            {
                //Check which controls are of interest
                for (int i = 0; i < controls.Length; i++)
                {
                    Control control = controls[i];
                    if (control.Name.Contains("ApplicationPath"))
                    {
                        defValues[0] = datApplicationPath.GetValue(exporterBase);
                    }
                    if (control.Name.Contains("ApplicationArgs"))
                    {
                        defValues[1] = datApplicationArgs.GetValue(exporterBase);
                    }
                }
            }

            access.TransactionAspect.EndReadTransaction(transaction);
            return ctrlToScroll;

        }

        /// <summary>
        /// Gets the control dialog title.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The control dialog title.</returns>
        public string GetStepName(string text)
        {
            // For example, "MyTool" gives "Configure MyTool".
            return "Configure " + text;
        }

        /// <summary>
        /// Sets the values in the dictionary.
        /// </summary>
        /// <param name="obj">The exporter object.</param>
        /// <param name="valuesDict">The values dictionary.</param>
        public void SetParameters(object obj, object valuesDict)
        {
            // A null dictionary writes nothing.
            if (valuesDict == null)
            {
                return;
            }
            ConfigDialogCtrlTool ctrlToScroll = null;
            IObjectBase exporterBase = (IObjectBase)obj;
            // If GetControls has not created a dialog for this exporter, the values are dropped
            // without a message.
            if (createdDialogs.TryGetValue(exporterBase, out ctrlToScroll))
            {
                var transaction = access.TransactionAspect.StartWriteTransaction(true);
                // valuesDict must be a Dictionary<string, object>, and the values under matching
                // keys must be strings, or the casts throw. Keys are matched by substring.
                Dictionary<string, object> pairs = (Dictionary<string, object>)valuesDict;
                foreach (string key in pairs.Keys)
                {
                    object value;
                    if (pairs.TryGetValue(key, out value))
                    {
                        if (key.Contains("ApplicationPath"))
                        {
                            datApplicationPath.SetValue(exporterBase, (string)value);
                        }
                        if (key.Contains("ApplicationArgs"))
                        {
                            datApplicationArgs.SetValue(exporterBase, (string)value);
                        }
                    }
                }

                access.TransactionAspect.EndWriteTransaction(transaction);
            }

        }

        #endregion

        #region Private methods
        /// <summary>
        /// Expands the macros into paths.
        /// It searches for previous exports of Exporters (Exporter name + "_OutputFile")
        /// </summary>
        /// <param name="arguments">The arguments for an Exporter.</param>
        /// <param name="exporterName">Name of the exporter.</param>
        private string GetExpandedMacros(string arguments, string exporterName)
        {
            // Null or empty arguments give an empty string, so the process starts with no
            // arguments.
            string expandedPath = "";
            if (string.IsNullOrEmpty(arguments))
            {
                return expandedPath;
            }
            InitializeAccessors();
            // The capturing group keeps the matched macros in the Split result. For example, "-in
            // <A_OutputFile> -v" splits into "-in ", "<A_OutputFile>" and " -v". Macro pieces
            // become quoted paths, other pieces are appended unchanged, and the empty pieces that
            // Split yields at either end are skipped.
            Regex splitter = new Regex(@"(<.*?>)", RegexOptions.Compiled);
            string[] macros = splitter.Split(arguments.Trim());
            foreach (string m in macros)
            {
                if (m.StartsWith("<") && m.EndsWith(">") && m.Contains("_OutputFile"))
                {
                    string error = "";
                    string path = GetMacroFilePath(m, out error);
                    if (!string.IsNullOrEmpty(path))
                    {
                        expandedPath += "\"" + path + "\"";
                    }
                    else
                    {
                        // A macro that cannot be resolved is left out of the arguments entirely,
                        // and the rest of the command line is still built.
                        IFMsg.AddMessage(MessageType.Warning, moduleStr, null, "Exporter '{2}': Skipped macro '{0}'. Error: {1}", m, error, exporterName);
                    }
                }
                else
                    if (!string.IsNullOrEmpty(m))
                    {
                        expandedPath += m;
                    }
            }
            return expandedPath;
        }
        private string GetMacroFilePath(string macro, out string error)
        {
            error = "";
            string path = "";
            // For example, "<A_OutputFile>" becomes "<A" and then "A". Replace removes every
            // occurrence of the suffix, not only the last one.
            string exporterName = macro.Replace("_OutputFile>", "");
            exporterName = exporterName.Substring(1);

            var transaction = access.TransactionAspect.StartReadTransaction();
            // The search walks every enabled application's exporters, and the read transaction
            // stays open across the file-system checks below.
            var appBases = new List<IObjectBase>(relApplication.TopNodes);
            foreach (IObjectBase appBase in appBases)
            {
                bool isDisabled = datIsDisabled.GetValue(appBase);

                if (!isDisabled)
                {
                    IEnumerable<IObjectBase> instances = relApplicationToExporters.Children(appBase);
                    foreach (IObjectBase current in instances)
                    {
                        // The first exporter of that name whose file is found gives the path. Later
                        // ones are skipped.
                        if (string.IsNullOrEmpty(path) && datName.GetValue(current) == exporterName)
                        {
                            path = datExportFileName.GetValue(current);

                            if (string.IsNullOrEmpty(path))
                            {
                                error = "The Exporter '" + exporterName + "' was not configured.";
                                // path is still empty here, so a later exporter with the same name
                                // can still be tried. If it succeeds, the error set here remains
                                // but the caller ignores it because path is not empty.
                                continue;
                            }

                            //Change to absolute path
                            if (!path.Contains("\\"))
                            {
                                // A bare file name resolves under the application's Export folder.
                                // For example, "out.xml" in application "App1" becomes
                                // "<project>\App1\Export\out.xml".
                                string projectPath = this.ifGUILib.GetProjectFolder() + "\\" + datName.GetValue(appBase) + "\\Export\\";
                                path = projectPath + path;
                            }
                            else if (path.StartsWith(".") || (!path.StartsWith("\\") && (path.IndexOf(":") != 1)))
                            {
                                // Relative paths that contain a backslash are prefixed with the
                                // project folder and normalized. For example, ".\x\out.xml"
                                // becomes "<project>\x\out.xml". If GetFullPath throws, path is
                                // cleared and the exception message is recorded.
                                path = this.ifGUILib.GetProjectFolder() + "\\" + path;
                                try
                                {
                                    path = Path.GetFullPath(path);
                                }
                                catch (Exception ex)
                                {
                                    path = "";
                                    error = ex.Message;
                                }
                            }

                            //Check if the file really exists (in which case has not been exported)
                            if (!System.IO.File.Exists(path))
                            {
                                // This check also runs when GetFullPath has just cleared path, and
                                // File.Exists("") is false, so the not-found message replaces the
                                // exception message.
                                error = "The Exporter '" + exporterName + "' output file '" + path + "' was not found.";
                                path = "";
                            }

                        }

                    }
                }

            }
            access.TransactionAspect.EndReadTransaction(transaction);

            if (string.IsNullOrEmpty(path) && string.IsNullOrEmpty(error))
            {
                // The generic not-found error is used only when no enabled exporter with that name
                // set a more specific error.
                error = "The Exporter '" + exporterName + "' was not found.";
            }
            return path;
        }
        private void InitializeAccessors()
        {
            // A new container holding the current access is built on every call and passed to both
            // relation lookups, so all five accessors are re-created each time macro expansion
            // runs.
            torneTec.EIF.Container.Container container = new torneTec.EIF.Container.Container("torneTec_EIF_Datahandler_Dalmerex_Exporter_Tool", "");
            container.Add(typeof(Access), access);

            this.relApplication = access.DataAspect.GetRelationAccessor("torneTec_EIF_Application", container);
            this.relApplicationToExporters = access.DataAspect.GetRelationAccessor("torneTec_EIF_Exporter_Application", container);

            this.datIsDisabled = access.DataAspect.GetDataAccessor<bool>("IsDisabled");
            this.datName = access.DataAspect.GetDataAccessor<string>("Name");
            this.datExportFileName = access.DataAspect.GetDataAccessor<string>("ExportFileName");
        }
        #endregion
    }
}
