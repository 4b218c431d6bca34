// Stand-in for Revit's API, which no registry serves and which does not run here: only the
// members that the add-in and the host's part (Host.cs) call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication { }

    public class Application
    {
        /// <summary>
        /// Revit's Create returns a separate Autodesk.Revit.Creation.Application; here it is the
        /// Application itself.
        /// </summary>
        public Application Create => this;

        public DB.ProjectPosition NewProjectPosition(double eastWest, double northSouth, double elevation, double angle) =>
            new DB.ProjectPosition { EastWest = eastWest, NorthSouth = northSouth, Elevation = elevation, Angle = angle };
    }
}

namespace Autodesk.Revit.DB
{
    public enum Result { Succeeded, Cancelled, Failed }
    public class ElementSet { }

    public class AddInId
    {
        /// <summary>
        /// The GUID is dropped here, while Revit's AddInId keeps it for GetGUID.
        /// </summary>
        public AddInId(Guid id) { }
    }

    // An id stands for its element by identity: each element keeps its own.
    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId();
    }

    public class XYZ
    {
        public static readonly XYZ BasisY = new XYZ(0, 1, 0), BasisZ = new XYZ(0, 0, 1);
        public readonly double X, Y, Z;

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public bool IsAlmostEqualTo(XYZ other) => Math.Abs(X - other.X) + Math.Abs(Y - other.Y) + Math.Abs(Z - other.Z) < 1e-9;

        // Counter-clockwise about the normal, from 0 to 2 pi.
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            double sin = normal.X * (Y * right.Z - Z * right.Y) + normal.Y * (Z * right.X - X * right.Z) + normal.Z * (X * right.Y - Y * right.X);
            double angle = Math.Atan2(sin, X * right.X + Y * right.Y + Z * right.Z);
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
    }

    public class ProjectPosition
    {
        public double EastWest, NorthSouth, Elevation, Angle;
    }

    public class ProjectLocationSet : List<ProjectLocation> { }

    public class ProjectLocation
    {
        readonly Document _doc;
        public readonly ElementId Id = new ElementId();
        public readonly string Name;
        // The position that the location has at the project point Point.
        internal ProjectPosition Position = new ProjectPosition();
        internal XYZ Point = new XYZ(0, 0, 0);

        internal ProjectLocation(Document doc, string name)
        {
            _doc = doc;
            Name = name;
            doc.ProjectLocations.Add(this);
        }

        public ProjectLocation Duplicate(string name)
        {
            _doc.CheckModifiable();
            return new ProjectLocation(_doc, name) { Position = Position, Point = Point };
        }

        public void set_ProjectPosition(XYZ point, ProjectPosition position)
        {
            _doc.CheckModifiable();
            Point = point;
            Position = position;
        }
    }

    // A new document has one project location, "Internal", which is active.
    public class Document
    {
        internal Transaction OpenTransaction;

        public Document()
        {
            ActiveProjectLocation = new ProjectLocation(this, "Internal");
        }

        public ProjectLocation ActiveProjectLocation { get; }
        public ProjectLocationSet ProjectLocations { get; } = new ProjectLocationSet();

        /// <summary>
        /// Only project locations are searched and returned, whereas Revit's GetElement looks
        /// through every element of the document and returns an Element.
        /// </summary>
        public ProjectLocation GetElement(ElementId id) => ProjectLocations.Find(l => l.Id == id);

        internal void CheckModifiable()
        {
            if (OpenTransaction == null)
            {
                throw new InvalidOperationException("The document can't be changed: no transaction is open.");
            }
        }
    }

    // Closing a transaction that was not committed undoes nothing in this stand-in.
    public class Transaction : IDisposable
    {
        readonly Document _doc;

        public Transaction(Document doc, string name) => _doc = doc;
        /// <summary>
        /// Starting while another transaction is open replaces it here; Revit throws instead.
        /// </summary>
        public void Start() => _doc.OpenTransaction = this;
        public void Commit() => _doc.OpenTransaction = null;
        public void Dispose() => Commit();
    }
}

namespace Autodesk.Revit.UI
{
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class PushButtonData
    {
        public readonly string Name, Text, AssemblyName, ClassName;

        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }
    }

    public class RibbonPanel : List<PushButtonData>
    {
        public void AddItem(PushButtonData button) => Add(button);
    }

    public class UIControlledApplication
    {
        internal readonly List<RibbonPanel> Panels = new List<RibbonPanel>();
        public ControlledApplication ControlledApplication { get; } = new ControlledApplication();
        public AddInId ActiveAddInId { get; internal set; }

        public RibbonPanel CreateRibbonPanel(string name)
        {
            // The name is ignored; Revit shows the panel under it on the Add-Ins tab.
            Panels.Add(new RibbonPanel());
            return Panels[Panels.Count - 1];
        }
    }

    // Points come from standard input, "x y z" a line; an empty line or the end of input throws,
    // as Escape does in Revit.
    public class Selection
    {
        public XYZ PickPoint(string prompt)
        {
            Console.WriteLine(prompt);
            string line = Console.ReadLine();
            if (String.IsNullOrWhiteSpace(line))
            {
                // Revit throws Autodesk.Revit.Exceptions.OperationCanceledException here, not the
                // System one thrown by this stub.
                throw new OperationCanceledException("The pick was aborted.");
            }
            double[] xyz = Array.ConvertAll(line.Trim().Split(' '), s => Double.Parse(s, CultureInfo.InvariantCulture));
            return new XYZ(xyz[0], xyz[1], xyz[2]);
        }
    }

    public class UIDocument
    {
        public Document Document { get; } = new Document();
        public Selection Selection { get; } = new Selection();
    }

    public class UIApplication
    {
        public Application Application { get; } = new Application();
        public UIDocument ActiveUIDocument { get; } = new UIDocument();
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; internal set; }
    }
}
