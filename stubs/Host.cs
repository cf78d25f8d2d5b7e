// Stand-in for the host framework's object model, messages and GUI interfaces, which can't be had
// outside the host: the host registers its objects by name and prints its messages.
namespace torneTec.EIF.Object
{
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// A host object that offers a set of interfaces.
  /// </summary>
  public class Object
  {
    private static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
    private readonly object[] interfaces;

    public Object(params object[] interfaces)
    {
      this.interfaces = interfaces;
    }

    /// <summary>
    /// Makes CreateObject hand out obj under name, as the host does for its libraries.
    /// </summary>
    public static void Register(string name, Object obj) => registered[name] = obj;

    public static T CreateObject<T>(string name) where T : Object => (T)registered[name];

    public static T GetInterface<T>(Object obj) => obj.interfaces.OfType<T>().FirstOrDefault();
  }
}

namespace torneTec.EIF.Messages.Definitions
{
  public enum MessageType { Info, Warning, Error }
}

namespace torneTec.EIF.Messages.Definitions.Interfaces
{
  using System;
  using System.Collections.Generic;

  public interface IFMessages
  {
    void AddMessage(MessageType type, string module, object source, string format, params object[] args);
  }

  /// <summary>
  /// The host's message list: prints each message on a line of its own and keeps it.
  /// </summary>
  public class ConsoleMessages : IFMessages
  {
    public List<string> Lines { get; } = new List<string>();

    public void AddMessage(MessageType type, string module, object source, string format, params object[] args)
    {
      string line = type + " [" + module + "] " + string.Format(format, args);
      this.Lines.Add(line);
      Console.WriteLine(line);
    }
  }
}

namespace torneTec.EIF.GUI.Definitions.Interfaces
{
  using System.Collections.Generic;
  using System.Windows.Forms;
  using TorneTec.Hbc.Data;

  public interface IFGUILibrary
  {
    object GetManagementAccess();
    string GetProjectFolder();
  }

  public interface IFExport
  {
    void Config(object Tool, Control parent);
    void Perform(object Tool, object exporter);
    List<string> GetProperties(object obj);
  }

  public interface IFExportChildren
  {
    void RemoveAll();
    object GetControls(object obj, out Control[] controls, out object[] defValues);
    string GetStepName(string text);
    void SetParameters(object obj, object valuesDict);
  }

  public interface IFWizChildControls
  {
    void GetControls(out Control[] controls, out object[] defValues);
    string GetStepName(string text);
    bool? GetValidatedParams(out object pageParams, out Control invalidCtrl, bool showMessages);
    string GetHelpID();
  }

  /// <summary>
  /// The host's GUI library: the management access and the folder of the open project.
  /// </summary>
  public class GuiLibrary : IFGUILibrary
  {
    private readonly Access access;
    private readonly string projectFolder;

    public GuiLibrary(Access access, string projectFolder)
    {
      this.access = access;
      this.projectFolder = projectFolder;
    }

    public object GetManagementAccess() => this.access;

    public string GetProjectFolder() => this.projectFolder;
  }
}
