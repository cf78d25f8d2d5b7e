// Example host: does the host application's part for the Tool exporter, with the host framework's
// stand-in of stubs/. It makes a sample project, shows the exporter's configuration page and, after
// OK, lists the exporter's properties and performs the export.
namespace torneTec.EIF.GUI.Exporter.Tool.Example
{
  using System;
  using System.IO;
  using System.Windows.Forms;
  using TorneTec.Hbc.Data;
  using torneTec.EIF.GUI.Definitions.Interfaces;
  using torneTec.EIF.Messages.Definitions.Interfaces;
  using EifObject = torneTec.EIF.Object.Object;

  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      // Exactly one argument, the project folder, is accepted; any other count prints the usage
      // and exits with code 2.
      if (args.Length != 1)
      {
        Console.Error.WriteLine("Usage: ExampleHost <project folder>");
        return 2;
      }

      Access access = new Access();
      // The full path resolves a relative argument against the current directory, and Register
      // replaces any object kept earlier under the same name.
      EifObject.Register("torneTec.EIF.GuiConfiguration", new EifObject(new GuiLibrary(access, Path.GetFullPath(args[0]))));

      // The sample project. Output files are looked for in <project>\<application>\Export\ for a
      // plain file name, and relative to the project folder for a path with a folder.
      IAccessTransaction transaction = access.TransactionAspect.StartWriteTransaction(true);
      // Add and SetValue below must run between StartWriteTransaction and EndWriteTransaction,
      // since SetValue throws InvalidOperationException when no write transaction is open.
      IObjectBase plant = Add(access, null, "Plant");
      Add(access, plant, "Csv", "data.csv");
      Add(access, plant, "Report", "reports\\report.pdf");
      IObjectBase tool = Add(access, plant, "Tool");
      // Only the Tool exporter gets Enabled set.
      access.DataAspect.GetDataAccessor<bool>("Enabled").SetValue(tool, true);
      Add(access, plant, "Xml", "data.xml");
      IObjectBase archive = Add(access, null, "Archive");
      // With IsDisabled set on Archive, the tests expect its exporters, such as Backup, to be left
      // out of the macro menu and not found by Perform.
      access.DataAspect.GetDataAccessor<bool>("IsDisabled").SetValue(archive, true);
      Add(access, archive, "Backup", "backup.zip");
      access.TransactionAspect.EndWriteTransaction(transaction);

      ExporterTool exporter = new ExporterTool(null);
      // Config and Perform both receive this object, so the exporter's messages are printed by
      // ConsoleMessages.
      EifObject toolObject = new EifObject(new ConsoleMessages());
      Form form = new Form { Text = exporter.GetStepName("Tool"), ClientSize = new System.Drawing.Size(500, 320) };
      exporter.Config(toolObject, form);
      // controls and defValues are parallel arrays; the loop copies each default into its control,
      // and "as string" gives null for a value that isn't a string.
      Control page = (Control)exporter.GetControls(tool, out Control[] controls, out object[] defValues);
      for (int i = 0; i < controls.Length; i++)
      {
        controls[i].Text = defValues[i] as string;
      }

      Button ok = new Button { Text = "OK", Location = new System.Drawing.Point(330, 290) };
      Button cancel = new Button { Text = "Cancel", Location = new System.Drawing.Point(415, 290), DialogResult = DialogResult.Cancel };
      // The OK button has no DialogResult, so the dialog stays open unless validation returns
      // true, which stores the values and then closes the form by setting its DialogResult.
      ok.Click += (sender, e) =>
      {
        if (((IFWizChildControls)page).GetValidatedParams(out object values, out Control invalid, true) == true)
        {
          exporter.SetParameters(tool, values);
          form.DialogResult = DialogResult.OK;
        }
      };
      page.Location = new System.Drawing.Point(10, 10);
      form.CancelButton = cancel;
      form.Controls.AddRange(new Control[] { page, ok, cancel });
      // The tests show that the macro menu and the Arguments button are refreshed when the page
      // turns visible.
      form.Shown += (sender, e) => page.Visible = true;
      // Cancel, Escape or closing the window all give exit code 1, and nothing is exported.
      if (form.ShowDialog() != DialogResult.OK)
      {
        return 1;
      }

      foreach (string line in exporter.GetProperties(tool))
      {
        Console.WriteLine(line);
      }
      exporter.Perform(toolObject, tool);
      return 0;
    }

    /// <summary>
    /// Top-level applications are linked with a null parent under one relation, and exporters under
    /// their application in another; children keep the order in which they are linked.
    /// </summary>
    private static IObjectBase Add(Access access, IObjectBase application, string name, string exportFileName = null)
    {
      IObjectBase obj = access.NewObject();
      access.Link(application == null ? "torneTec_EIF_Application" : "torneTec_EIF_Exporter_Application", application, obj);
      access.DataAspect.GetDataAccessor<string>("Name").SetValue(obj, name);
      access.DataAspect.GetDataAccessor<string>("ExportFileName").SetValue(obj, exportFileName);
      return obj;
    }
  }
}
