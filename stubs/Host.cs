// Stand-in for Revit itself, the host program: loads an add-in through its .addin manifest, starts
// it, and presses its ribbon buttons on one open document, named a line at a time on standard input.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

public class Host
{
    public readonly UIControlledApplication UIApp = new UIControlledApplication();
    public readonly UIApplication Session = new UIApplication();
    IExternalApplication _app;

    public Result Start(string manifestPath)
    {
        // Only the first AddIn entry of the manifest is read, whereas Revit loads each entry a
        // manifest holds.
        XElement addIn = XDocument.Load(manifestPath).Root.Element("AddIn");
        string assembly = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifestPath)), (string)addIn.Element("Assembly"));
        UIApp.ActiveAddInId = new AddInId(new Guid((string)addIn.Element("AddInId")));
        _app = (IExternalApplication)Assembly.LoadFrom(assembly).CreateInstance((string)addIn.Element("FullClassName"));
        return _app.OnStartup(UIApp);
    }

    public Result Press(string buttonName, ref string message)
    {
        PushButtonData button = UIApp.Panels.SelectMany(p => p).First(b => b.Name == buttonName);
        IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
        return command.Execute(new ExternalCommandData { Application = Session }, ref message, new ElementSet());
    }

    static void Main(string[] args)
    {
        Host host = new Host();
        Console.WriteLine("OnStartup: {0}", host.Start(args[0]));
        foreach (PushButtonData button in host.UIApp.Panels.SelectMany(p => p))
        {
            Console.WriteLine("Ribbon button {0}: {1}", button.Name, button.Text);
        }
        Console.WriteLine("Name a button to press it; an empty line quits.");
        string line;
        while (!String.IsNullOrEmpty(line = Console.ReadLine()))
        {
            string message = "";
            Console.WriteLine("Result: {0} {1}", host.Press(line, ref message), message);
            foreach (ProjectLocation l in host.Session.ActiveUIDocument.Document.ProjectLocations)
            {
                Console.WriteLine("Location '{0}' at ({1}, {2}, {3}): E/W {4}, N/S {5}, elevation {6}, angle {7}", l.Name, l.Point.X, l.Point.Y, l.Point.Z, l.Position.EastWest, l.Position.NorthSouth, l.Position.Elevation, l.Position.Angle);
            }
        }
        Console.WriteLine("OnShutdown: {0}", host._app.OnShutdown(host.UIApp));
    }
}
