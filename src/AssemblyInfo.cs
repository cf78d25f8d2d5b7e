using System.Reflection;

[assembly: AssemblyTitle("torneTec.EIF.GUI.Exporter.Tool")]
[assembly: AssemblyProduct("torneTec.EIF.GUI.Exporter.Tool")]
[assembly: AssemblyVersion("1.1.0.0")]
