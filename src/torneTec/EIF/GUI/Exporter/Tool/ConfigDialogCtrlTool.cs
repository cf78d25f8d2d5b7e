namespace torneTec.EIF.GUI.Exporter.Tool
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Windows.Forms;
  using System.Text.RegularExpressions;
  using TorneTec.Hbc.Data;
  using torneTec.EIF.GUI.Definitions.Interfaces;
  using Container = torneTec.EIF.Container.Container;
  using Object = torneTec.EIF.Object.Object;

  /// <summary>
  /// Dialog page to configure a Tool product for a Tool exporter.
  /// </summary>
  public partial class ConfigDialogCtrlTool : UserControl, IFWizChildControls
  {
    /// <summary>
    /// The dialog title.
    /// </summary>
    private string dlgTitle = "Exporter Configuration Manager";

    /// <summary>
    /// The management access of this configuration dialog for the Tool exporter data.
    /// </summary>
    private Access access;

    /// <summary>
    /// The exporter object.
    /// </summary>
    private IObjectBase exporterObject;

    /// <summary>
    /// The data accessor for the IsDisabled attribute.
    /// </summary>
    private IDataAccessor<bool> datIsDisabled;

    /// <summary>
    /// The data accessor for the Name attribute.
    /// </summary>
    private IDataAccessor<string> datName;

    /// <summary>
    /// The relation accessor for the torneTec_EIF_Application relation.
    /// </summary>
    private IRelationAccessor relApplication;

    /// <summary>
    /// The relation accessor for the torneTec_EIF_Exporter_Application relation.
    /// </summary>
    private IRelationAccessor relApplicationToExporters;

    /// <summary>
    /// The GUI library.
    /// </summary>
    private IFGUILibrary ifGUILib;

    /// <summary>
    /// Old string in the executable 
    /// </summary>
    private string oldExe = "";

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigDialogCtrlTool"/> class.
    /// </summary>
    /// <param name="access">The managment access of this configuration dialog for the Tool exporter data.</param>
    /// <param name="exporterObj">The exporter object.</param>
    public ConfigDialogCtrlTool(Access access, object exporterObj)
    {
      this.access = access;

      this.exporterObject = (IObjectBase)exporterObj;

      this.InitializeComponent();

      ToolTip ToolTipExporter = new ToolTip();
      ToolTipExporter.AutoPopDelay = 5000;
      ToolTipExporter.InitialDelay = 1000;
      ToolTipExporter.ReshowDelay = 500;
      ToolTipExporter.ShowAlways = true;

      ToolTipExporter.SetToolTip(this.buttonToolOpen, "Browse for an existing executable.");
      ToolTipExporter.SetToolTip(this.buttonArguments, "Opens a dialog to display a list of macros to insert in the command line edit box.");
      ToolTipExporter.SetToolTip(this.textBoxApplicationPath, "The path to the Tool executable file.");
      ToolTipExporter.SetToolTip(this.textBoxApplicationArgs, "Tool executable command line arguments.");

      // The page starts hidden. The macro menu and focus are set up in VisibleChanged when the
      // wizard shows it.
      this.Visible = false;

      Object LibraryObj = Object.CreateObject<Object>("torneTec.EIF.GuiConfiguration");
      this.ifGUILib = Object.GetInterface<IFGUILibrary>(LibraryObj);
    }

    private void InitializeAccessors()
    {
      Object LibraryObj = Object.CreateObject<Object>("torneTec.EIF.GuiConfiguration");
      IFGUILibrary ifGUILib = Object.GetInterface<IFGUILibrary>(LibraryObj);
      this.access = ifGUILib.GetManagementAccess() as Access;

      #region Create relation accessors
      Container cont = new Container("torneTec_EIF_Datahandler_Palladion_Exporter_Tool", "");
      cont.Add(typeof(Access), this.access);
      this.relApplication = this.access.DataAspect.GetRelationAccessor("torneTec_EIF_Application", cont);
      this.relApplicationToExporters = this.access.DataAspect.GetRelationAccessor("torneTec_EIF_Exporter_Application", cont);
      #endregion Create relation accessors 

      #region Create data accessors
      this.datIsDisabled = this.access.DataAspect.GetDataAccessor<bool>("IsDisabled");
      this.datName = this.access.DataAspect.GetDataAccessor<string>("Name");
      #endregion Create data accessors 
    }

    #region IFWizChildControls interface members
    public void GetControls(out Control[] controls, out object[] defValues)
    {
      controls = new Control[] { textBoxApplicationPath, textBoxApplicationArgs };
      // Both controls have no default value.
      defValues = new object[] { null, null };
    }

    public string GetStepName(string text)
    {
      return "Configure " + text;
    }

    /// <summary>
    /// The page is valid only when the executable path passes CheckFile. The arguments are not
    /// checked. The result is keyed by the text boxes' Name properties.
    /// </summary>
    public bool? GetValidatedParams(out object pageParams, out Control invalidCtrl, bool showMessages)
    {
      invalidCtrl = null;
      pageParams = null;

      string error = "";
      if (!CheckFile(textBoxApplicationPath.Text, out error))
      {
        if (showMessages)
        {
          MessageBox.Show(error, this.dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        invalidCtrl = textBoxApplicationPath;
        return false;
      }

      Dictionary<string, object> param = new Dictionary<string, object>();
      param.Add(this.textBoxApplicationPath.Name, this.textBoxApplicationPath.Text);
      param.Add(this.textBoxApplicationArgs.Name, this.textBoxApplicationArgs.Text);
      pageParams = param;
      return true;
    }

    public string GetHelpID()
    {
      // The help ID is the GUID of this type, so it stays the same across instances.
      return this.GetType().GUID.ToString();
    }
    #endregion IFWizChildControls interface members

    #region Event Callbacks

    /// <summary>
    /// Callback event function for the <see cref="Button.Click"/> event. Open
    /// window for choosing a Tool executable.
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">Event parameters</param>
    private void buttonToolOpen_Click(object sender, EventArgs e)
    {
      OpenFileDialog openFileDlg = new OpenFileDialog();
      openFileDlg.RestoreDirectory = true;
      openFileDlg.CheckPathExists = true;
      openFileDlg.DefaultExt = ".exe";
      openFileDlg.Filter = "Application|*.exe|All files (*.*)|*.*";

      if (DialogResult.OK == openFileDlg.ShowDialog(this))
      {
        textBoxApplicationPath.Text = openFileDlg.FileName;
      }
    }

    /// <summary>
    /// Event function for VisibleChanged event.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Event parameters.</param>
    private void ConfigDialogCtrlTool_VisibleChanged(object sender, EventArgs e)
    {
      if (this.Visible)
      {
        ActiveControl = this.textBoxApplicationPath;

        textBoxApplicationPath.SelectAll();

        List<string> macros = this.GetMacros();
        List<ToolStripMenuItem> macrosItem = new List<ToolStripMenuItem>();

        foreach (string macro in macros)
        {
          // Names that contain "Exporter.Tool" are left out of the menu. Each remaining name is
          // offered as a placeholder of the form "<name_OutputFile>".
          if (!macro.Contains("Exporter.Tool"))   //don't show the exporter file option
          {
            string caption = "<" + macro + "_OutputFile>";
            ToolStripMenuItem item = new ToolStripMenuItem(caption, null, this.buttonMacroSelected_Click);
            macrosItem.Add(item);
          }
        }

        // The menu is rebuilt each time the page becomes visible, so it follows changes to the
        // active applications and exporters. When the list is empty the Macros button is disabled.
        this.contextMenuStripMacros.Items.Clear();
        if (macrosItem.Count > 0)
        {
          buttonArguments.Enabled = true;
          this.contextMenuStripMacros.Items.AddRange(macrosItem.ToArray());
        }
        else
        {
          buttonArguments.Enabled = false;
        }

      }
    }

    /// <summary>
    /// Event function for <see cref="Button.Click"/> event.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Event parameters.</param>
    private void buttonArguments_Click(object sender, EventArgs e)
    {
      contextMenuStripMacros.Show(this.buttonArguments, 5, 0);
    }

    /// <summary>
    /// Callback event function for the <see cref="ToolStripMenuItem.Click"/> event. Takes over the <see cref="ToolStripMenuItem.Text"/>
    /// of the selected <see cref="ToolStripMenuItem"/> to the text box of arguments.
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">Event paramaters</param>
    private void buttonMacroSelected_Click(object sender, EventArgs e)
    {
      ToolStripMenuItem item = (ToolStripMenuItem)sender;
      // The chosen placeholder is appended after a space. Existing arguments are never replaced.
      textBoxApplicationArgs.Text = textBoxApplicationArgs.Text + " " + item.Text;
    }

    /// <summary>
    /// Method for the get the macros
    /// </summary>
    /// <returns></returns>
    private List<string> GetMacros()
    {
      // The accessors and the access object are fetched again on every call, so the macro list
      // always comes from the current management access and not the one passed to the constructor.
      this.InitializeAccessors();
      List<string> result = new List<string>();

      // The read transaction is ended only on the normal path. An exception raised while walking
      // the relations would leave it open.
      IAccessTransaction transaction = this.access.TransactionAspect.StartReadTransaction();
      List<IObjectBase> topNodes = new List<IObjectBase>(this.relApplication.TopNodes);

      foreach (IObjectBase application in topNodes)
      {
        //aplications which are inactive should not be shown
        bool disabled = this.datIsDisabled.GetValue(application);
        if (!disabled)
        {
          IEnumerable<IObjectBase> exporters = this.relApplicationToExporters.Children(application);
          foreach (IObjectBase exporter in exporters)
          {
            string name = this.datName.GetValue(exporter);
            // Only this exporter is skipped. Exporters before and after it are kept.
            if (this.exporterObject == exporter)
            {
              continue; //do not provide itself as possible result of macro selection
            }

            result.Add(name);
          }
        }
      }

      this.access.TransactionAspect.EndReadTransaction(transaction);

      return result;
    }

    /// <summary>
    /// Gets the old string for the selected Executable.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Event parameter.</param>
    private void textBoxApplicationPath_Enter(object sender, EventArgs e)
    {
      this.oldExe = this.textBoxApplicationPath.Text;
    }

    /// <summary>
    /// Saves the new string for the Path to the Tool exectuable.
    /// If this is not valid the old text will be shown.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Event parameter.</param>
    private void textBoxApplicationPath_Leave(object sender, EventArgs e)
    {

      // Validation runs only when the text has changed since Enter and the page is visible. If the
      // page is being hidden, leaving the box does not show a message.
      if (this.Visible && textBoxApplicationPath.Text != this.oldExe)
      {
        string error = "";
        if (!this.CheckFile(textBoxApplicationPath.Text, out error))
        {
          MessageBox.Show(error, this.dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
          // An invalid entry is replaced by the last accepted value. Because oldExe is updated
          // only after a successful check, one bad entry never overwrites it.
          this.textBoxApplicationPath.Text = this.oldExe;
          return;
        }
        this.oldExe = this.textBoxApplicationPath.Text;
      }
    }

    /// <summary>
    /// Checks if the new string for the Path to the executable is valid or not
    /// </summary>
    /// <param name="fileName">The string name of the path to check.</param>
    /// <param name="retError">String with the error message.</param>
    /// <returns>If the given path is valid or not.</returns>
    private bool CheckFile(string fileName, out string retError)
    {
      retError = "";

      // Forward slashes are turned into backslashes so that the later splitting by the last
      // backslash sees both kinds of separator.
      fileName = fileName.Trim();
      fileName = fileName.Replace("/", "\\");

      if (string.IsNullOrEmpty(fileName))
      {
        retError = "Please select an existing Tool executable file.";
        return false;
      }

      // Only the part after the last backslash is checked against the forbidden characters. With
      // no backslash, LastIndexOf gives -1, so the whole text is taken as the file name.
      string file = fileName.Substring(fileName.LastIndexOf("\\") + 1).Trim();
      if (invalidFileNameCharacters.IsMatch(file))
      {
        retError = "The specified Tool executable file '" + file + "' contains characters that are not allowed for file names. A file name must not contain one of the following characters: \\ / : * ? \" < > |.";
        return false;
      }

      string path = "";

      try
      {
        path = fileName.Substring(0, fileName.LastIndexOf("\\") + 1).Trim();
        path = ConfigDialogCtrlTool.FixPath(path);

        bool UsedProjectPath = false;
        string PathToProjectPath = this.ifGUILib.GetProjectFolder() + "\\";

        // A path is joined to the project folder when it starts with '.', or when it has neither a
        // leading backslash nor a drive colon at index 1. For example "tools\" with project
        // "C:\Proj" becomes "C:\Proj\tools\", and UsedProjectPath is set.
        if (path.StartsWith(".") || (!path.StartsWith("\\") && path.IndexOf(":") != 1))
        {
          path = PathToProjectPath + path;
          UsedProjectPath = true;
        }

        // GetFullPath resolves "." and ".." segments and throws on malformed paths. Such an
        // exception is reported through the catch below as an invalid file.
        path = Path.GetFullPath(path);
        if (!File.Exists(path + file))
        {
          retError = "The specified Tool executable file '" + fileName + "' was not found. Please select an existing Tool executable file.";
          return false;
        }

        if (UsedProjectPath)
        {
          // The base ends in a backslash, so the Uri treats the project folder as a directory. For
          // example "C:\Proj\" against "C:\Proj\tools\" gives "tools/". MakeRelativeUri escapes
          // characters such as spaces, so the result is unescaped and its slashes are turned back
          // into backslashes.
          Uri BaseUri = new Uri(PathToProjectPath, UriKind.Absolute);
          Uri AbsoluteUri = new Uri(path, UriKind.Absolute);
          Uri RelativeUri = BaseUri.MakeRelativeUri(AbsoluteUri);
          path = Uri.UnescapeDataString(RelativeUri.ToString()).Replace('/', System.IO.Path.DirectorySeparatorChar);
        }
      }
      catch (Exception ex)
      {
        retError = "The specified Tool executable file '" + fileName + "' in invalid. " + ex.Message;
        return false;
      }

      // This writes the text box even when the method is called from validation, so a valid entry
      // is always shown in its normalized, possibly relative, form.
      textBoxApplicationPath.Text = path + file;
      return true;
    }

    /// <summary>
    /// Fixes the path to relative path
    /// </summary>
    /// <param name="dir">The old path to the file to be fixed</param>
    /// <returns></returns>
    public static string FixPath(string dir)
    {
      // FixPath collapses runs of slashes or backslashes and drops blank segments, and the result
      // always ends in a backslash unless it is empty. For example "a//b\ " becomes "a\b\".
      string result = "";
      Regex pathSplit = new Regex(@"[\\/]+", RegexOptions.Compiled);
      string[] subFolders = pathSplit.Split(dir);
      foreach (string folder in subFolders)
      {
        if (!string.IsNullOrEmpty(folder.Trim()))
        {
          result += folder + "\\";
        }
      }

      // Splitting strips the leading double backslash of a UNC share, or the single backslash of
      // a path rooted at the current drive, so it is put back here. A path that contains a colon
      // does not get it back.
      if (dir.Trim().StartsWith(@"\\") && !dir.Contains(@":"))
      {
        result = @"\\" + result;
      }
      else if (dir.Trim().StartsWith(@"\") && !dir.Contains(@":"))
      {
        result = @"\" + result;
      }

      return result;
    }
    #endregion Event Callbacks

    #region Class members

    /// <summary>
    /// A regular expression to match all invalid file name characters.
    /// </summary>
    private static Regex invalidFileNameCharacters = new Regex("[" + Regex.Escape("\\/:*?\"<>|") + "]", RegexOptions.Compiled);

    #endregion
  }
}
