/*
 * Tests drive ExporterTool as the host does, against a project built in a fresh temporary folder
 * for each test instance and removed by Dispose. The constructor writes a shell script that
 * records its arguments, registers a GuiLibrary for that folder, and builds an enabled Plant
 * application plus a disabled Archive, then calls Config once with the message sink. The tests
 * then go through GetControls, GetValidatedParams, SetParameters, GetProperties and Perform,
 * checking controls, properties, the recorded arguments and the exact message lines.
 */
namespace torneTec.EIF.GUI.Exporter.Tool.Tests
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Threading;
  using System.Windows.Forms;
  using TorneTec.Hbc.Data;
  using torneTec.EIF.GUI.Definitions.Interfaces;
  using torneTec.EIF.Messages.Definitions.Interfaces;
  using Xunit;
  using EifObject = torneTec.EIF.Object.Object;

  /// <summary>
  /// Drives ExporterTool as the host does, on a small project in a temporary folder.
  /// </summary>
  public class ExporterToolTests : IDisposable
  {
    /// <summary>
    /// Path.Combine uses the platform separator; the tests type "tools\\run.sh" and expect this
    /// value back, so the page is expected to normalise separators.
    /// </summary>
    private static readonly string RelativeTool = Path.Combine("tools", "run.sh");
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly Access access = new Access();
    private readonly ExporterTool exporter = new ExporterTool(null);
    private readonly ConsoleMessages messages = new ConsoleMessages();
    private readonly IObjectBase plant;
    private readonly IObjectBase csv;
    private readonly IObjectBase tool;

    public ExporterToolTests()
    {
      Directory.CreateDirectory(Path.Combine(this.folder, "tools"));
      // The script writes each of its arguments on its own line to received.txt in the project
      // folder, so the arguments Perform passed can be read back; chmod makes it runnable and is
      // waited for.
      File.WriteAllText(Path.Combine(this.folder, RelativeTool), "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/../received.txt\"\n");
      Process.Start("chmod", "+x " + Path.Combine(this.folder, RelativeTool)).WaitForExit();
      // Registration is a static dictionary, so each instance replaces the previous library with
      // one pointing at its own folder.
      EifObject.Register("torneTec.EIF.GuiConfiguration", new EifObject(new GuiLibrary(this.access, this.folder)));

      this.plant = this.Add(null, "Plant");
      this.csv = this.Add(this.plant, "Csv", "data.csv");
      // The menu test expects neither this exporter nor Tool itself to be offered as a macro,
      // while Csv, listed before Tool, and After, listed after it, both are.
      this.Add(this.plant, "Exporter.Tool 2");
      this.Add(this.plant, "Unset");
      this.Add(this.plant, "Missing", "sub\\missing.txt");
      this.tool = this.Add(this.plant, "Tool");
      this.Set(this.tool, "Enabled", true);
      this.Add(this.plant, "After", "data.csv");
      IObjectBase archive = this.Add(null, "Archive");
      this.Set(archive, "IsDisabled", true);
      this.Add(archive, "Backup", "data.csv");
      this.exporter.Config(new EifObject(this.messages), null);
    }

    public void Dispose() => Directory.Delete(this.folder, true);

    [Fact]
    public void GetControlsGivesOnePageAnExporterWithTheStoredValues()
    {
      this.Set(this.tool, "ApplicationPath", RelativeTool);
      this.Set(this.tool, "ApplicationArgs", "-v");
      object page = this.exporter.GetControls(this.tool, out Control[] controls, out object[] defValues);

      Assert.IsType<ConfigDialogCtrlTool>(page);
      Assert.Equal(new[] { "textBoxApplicationPath", "textBoxApplicationArgs" }, controls.Select(c => c.Name));
      Assert.Equal(new object[] { RelativeTool, "-v" }, defValues);
      // GetControls is expected to return the same page until RemoveAll, and a new page after it.
      Assert.Same(page, this.exporter.GetControls(this.tool, out controls, out defValues));
      this.exporter.RemoveAll();
      Assert.NotSame(page, this.exporter.GetControls(this.tool, out controls, out defValues));
      Assert.Equal("Configure Tool", this.exporter.GetStepName("Tool"));
    }

    [Fact]
    public void PathCheckAcceptsOnlyAnExistingFileAndShowsItRelativeToTheProject()
    {
      var page = (IFWizChildControls)this.exporter.GetControls(this.tool, out Control[] controls, out _);
      // Sets the path text and validates without messages; a failure must report the path control
      // as invalid and gives null, while success gives the normalised text.
      string Check(string path)
      {
        controls[0].Text = path;
        bool? valid = page.GetValidatedParams(out object values, out Control invalid, false);
        Assert.Equal(valid == true ? null : controls[0], invalid);
        return valid == true ? controls[0].Text : null;
      }

      Assert.Null(Check(" "));
      Assert.Null(Check("tools\\r*n.sh"));
      Assert.Null(Check("tools\\none.sh"));
      Assert.Equal(RelativeTool, Check(".\\tools//run.sh"));
      // Doubled separators collapse to one backslash, the trailing space is dropped and a trailing
      // backslash is added; the UNC prefix "\\\\" is kept.
      Assert.Equal("a\\b\\", ConfigDialogCtrlTool.FixPath("a//b\\ "));
      Assert.Equal("\\\\server\\share\\", ConfigDialogCtrlTool.FixPath("\\\\server\\\\share"));
    }

    [Fact]
    public void MacroMenuOffersTheOtherExportersOfEnabledApplications()
    {
      var page = (Control)this.exporter.GetControls(this.tool, out Control[] controls, out _);
      // The menu is a private field, read by reflection, and it is filled only once the page is
      // made visible.
      var menu = (ContextMenuStrip)typeof(ConfigDialogCtrlTool).GetField("contextMenuStripMacros", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
      page.Visible = true;

      Assert.Equal(new[] { "<Csv_OutputFile>", "<Unset_OutputFile>", "<Missing_OutputFile>", "<After_OutputFile>" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
      Assert.True(page.Controls["buttonArguments"].Enabled);
      controls[1].Text = "-in";
      // Clicking "<Csv_OutputFile>" appends it after a space, giving "-in <Csv_OutputFile>".
      menu.Items[0].PerformClick();
      Assert.Equal("-in <Csv_OutputFile>", controls[1].Text);

      this.Set(this.plant, "IsDisabled", true);
      // Hiding and showing the page again rebuilds the menu; with Plant disabled it offers nothing
      // and the Arguments button is disabled.
      page.Visible = false;
      page.Visible = true;
      Assert.Empty(menu.Items);
      Assert.False(page.Controls["buttonArguments"].Enabled);
    }

    [Fact]
    public void SavedPageValuesAreListedAsProperties()
    {
      Assert.Equal(new[] { "Tool path: <not defined>", "Arguments: <not defined>" }, this.exporter.GetProperties(this.tool));
      var page = (IFWizChildControls)this.exporter.GetControls(this.tool, out Control[] controls, out _);
      controls[0].Text = "tools\\run.sh";
      controls[1].Text = "-v";
      Assert.True(page.GetValidatedParams(out object values, out _, false));

      this.exporter.SetParameters(this.tool, values);
      // The same values stored on csv are expected to leave its properties undefined.
      this.exporter.SetParameters(this.csv, values);
      Assert.Equal(new[] { "Tool path: " + RelativeTool, "Arguments: -v" }, this.exporter.GetProperties(this.tool));
      Assert.Equal("Tool path: <not defined>", this.exporter.GetProperties(this.csv)[0]);
    }

    [Fact]
    public void PerformStartsTheToolWithEachMacroExpanded()
    {
      Directory.CreateDirectory(Path.Combine(this.folder, "Plant", "Export"));
      File.WriteAllText(Path.Combine(this.folder, "Plant", "Export", "data.csv"), "1");
      this.Set(this.tool, "ApplicationPath", "tools\\run.sh");
      this.Set(this.tool, "ApplicationArgs", "-in <Csv_OutputFile> -x");

      this.exporter.Perform(new EifObject(this.messages), this.tool);

      string received = Path.Combine(this.folder, "received.txt");
      // Perform returns before the script has run, so the test waits up to 100 × 100 ms = 10 s for
      // received.txt.
      for (int i = 0; i < 100 && !File.Exists(received); i++)
      {
        Thread.Sleep(100);
      }
      // The macro expands to the project folder plus the backslash path Plant\Export\data.csv, and
      // the quoted path reaches the script as one argument.
      string expanded = this.folder + "\\Plant\\Export\\data.csv";
      Assert.Equal(new[] { "-in", expanded, "-x" }, File.ReadAllLines(received));
      Assert.Equal(
        new[]
        {
          "Info [Exporter.Tool] Exporter 'Tool' task: \"" + this.folder + "\\tools\\run.sh -in \"" + expanded + "\" -x\".",
          "Info [Exporter.Tool] Exporter 'Tool' task was successfully started.",
        },
        this.messages.Lines);
    }

    [Fact]
    public void PerformWarnsOfWhatItSkipsAndReportsAToolThatFailsToStart()
    {
      // Csv has no Enabled and is skipped as not selected; Tool without ApplicationPath is skipped
      // as not configured.
      this.exporter.Perform(new EifObject(this.messages), this.csv);
      this.exporter.Perform(new EifObject(this.messages), this.tool);
      this.Set(this.tool, "ApplicationPath", "tools\\none.sh");
      // Nobody does not exist, Backup belongs to the disabled Archive, Unset has no
      // ExportFileName, and Missing's file is absent; the last case is only a warning.
      this.Set(this.tool, "ApplicationArgs", "<Nobody_OutputFile> <Backup_OutputFile> <Unset_OutputFile> <Missing_OutputFile>");
      this.exporter.Perform(new EifObject(this.messages), this.tool);

      string[] lines = this.messages.Lines.ToArray();
      Assert.Equal("Warning [Exporter.Tool] Skipped the Exporter 'Csv' because it was not selected.", lines[0]);
      Assert.Equal("Warning [Exporter.Tool] Skipped the Exporter 'Tool' because it was not configured.", lines[1]);
      Assert.EndsWith("'<Nobody_OutputFile>'. Error: The Exporter 'Nobody' was not found.", lines[2]);
      Assert.EndsWith("'<Backup_OutputFile>'. Error: The Exporter 'Backup' was not found.", lines[3]);
      Assert.EndsWith("'<Unset_OutputFile>'. Error: The Exporter 'Unset' was not configured.", lines[4]);
      Assert.Contains("Error: The Exporter 'Missing' output file", lines[5]);
      Assert.StartsWith("Warning", lines[5]);
      // Each failed macro expands to empty, so the three spaces between the four macros plus the
      // separator after the path leave four spaces.
      Assert.Equal("Info [Exporter.Tool] Exporter 'Tool' task: \"" + this.folder + "\\tools\\none.sh    \".", lines[6]);
      Assert.StartsWith("Error [Exporter.Tool] Exporter 'Tool' task has failed to start.", lines[7]);
    }

    private IObjectBase Add(IObjectBase application, string name, string exportFileName = null)
    {
      IObjectBase obj = this.access.NewObject();
      this.access.Link(application == null ? "torneTec_EIF_Application" : "torneTec_EIF_Exporter_Application", application, obj);
      this.Set(obj, "Name", name);
      this.Set(obj, "ExportFileName", exportFileName);
      return obj;
    }

    /// <summary>
    /// Each write runs in a transaction of its own because SetValue throws when none is open.
    /// </summary>
    private void Set<T>(IObjectBase obj, string attribute, T value)
    {
      IAccessTransaction transaction = this.access.TransactionAspect.StartWriteTransaction(true);
      this.access.DataAspect.GetDataAccessor<T>(attribute).SetValue(obj, value);
      this.access.TransactionAspect.EndWriteTransaction(transaction);
    }
  }
}
