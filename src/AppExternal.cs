#region Namespaces
using System;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
#endregion

namespace AcRVTDWGCoordsSyncRevitClient
{
    partial class AppExternal : IExternalApplication
    {
        /// <summary>
        /// Application handles are kept in static properties, assigned once in OnStartup, so any
        /// code in this partial class can reach them without being passed the startup argument.
        /// </summary>
        public static UIControlledApplication TheAppUI { get; private set; }
        public static ControlledApplication TheApp { get; private set; }
        public static AddInId TheAddInId { get; private set; }
        public static string AssemblyPath { get; private set; }


        /// <summary>
        /// All four static properties are assigned before AddRibbon is called, so they are already
        /// set while the ribbon is being built.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            TheAppUI = application;
            TheApp = application.ControlledApplication;
            TheAddInId = application.ActiveAddInId;
            AssemblyPath = Assembly.GetExecutingAssembly().Location;
            AddRibbon();

            return Result.Succeeded;
        }

        /// <summary>
        /// Nothing is registered or held open here, so shutdown has nothing to release and always
        /// reports success.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

    }

    /// <summary>
    /// Manual mode means Revit opens no transaction for this command, so every model change below
    /// must happen inside the command's own Transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    class CmdACCSXMLImport : IExternalCommand
    {
        /// <summary>
        /// These fields are overwritten at the start of every Execute call, so they only describe
        /// the document that is active for the current run.
        /// </summary>
        public UIApplication _appUI;
        public Autodesk.Revit.ApplicationServices.Application _app;
        public UIDocument _docUI;
        public Document _doc;
        Result IExternalCommand.Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            _appUI = commandData.Application;
            _app = _appUI.Application;
            _docUI = commandData.Application.ActiveUIDocument;
            _doc = _docUI.Document;

            try
            {
                ProjectLocation projLoc_active = _doc.ActiveProjectLocation;
                ProjectLocationSet projLocSet = _doc.ProjectLocations;

                XYZ projectPoint = null;
                XYZ projectPoint_plus_Y = null;

                try
                {
                    // PickPoint throws when the user cancels the pick, for example with Esc, and
                    // the catch turns any such exception into a quiet Cancelled result.
                    projectPoint = _docUI.Selection.PickPoint("Select ORIGIN Point to align to");
                }
                catch
                {
                    // abort and return normally
                    return Result.Cancelled;
                }
                try
                {
                    projectPoint_plus_Y = _docUI.Selection.PickPoint("Select a Point on +Y (Up) Direction to align to");
                }
                catch
                {
                    // abort and return normally
                    return Result.Cancelled;
                }

                // Two equal points would give a zero direction vector, which has no angle, so the
                // command stops before the angle is computed.
                if (projectPoint_plus_Y.IsAlmostEqualTo(projectPoint))
                {
                    System.Windows.Forms.MessageBox.Show("ERROR: Same point as Origin selected - aborting command!");
                    return Result.Failed;
                }
                // Both points must share an elevation within 1e-7 internal units, so the direction
                // is horizontal and can be measured about the Z axis.
                if (Math.Abs(projectPoint_plus_Y.Z - projectPoint.Z) > 1e-7)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR: Points have different Elevations - probably a non-horizontal Workplane active!");
                    return Result.Failed;
                }

                XYZ vectY = projectPoint_plus_Y - projectPoint;
                // The angle is measured counterclockwise about +Z from project +Y to the picked
                // direction. For example, a second point picked straight along -X from the origin
                // gives vectY = (-1,0,0) and angleY = π/2.
                Double angleY = XYZ.BasisY.AngleOnPlaneTo(vectY, XYZ.BasisZ);

                // show a file open dialog
                System.Windows.Forms.OpenFileDialog openFileDial = new System.Windows.Forms.OpenFileDialog();
                openFileDial.Filter = "Shared Reference Point XML files (*.xml)|*.xml";
                openFileDial.RestoreDirectory = true;
                if (openFileDial.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    // Abort
                    return Result.Cancelled;
                }
                // The chosen XML file supplies the origin, rotation and units used further down.
                AcRVTDWGDataFormats.CoordSysZup zupSysHeader = AcRVTDWGDataFormats.CoordSysZup.FromXmlFile(openFileDial.FileName);

                // The location name comes from the file name, so "Site.xml" targets shared
                // coordinates named "Site".
                String reqProjName = System.IO.Path.GetFileNameWithoutExtension(openFileDial.FileName);
                ElementId existCoordsId = ElementId.InvalidElementId;
                String confirmMess = String.Format("Are you sure to create the NEW Shared Coordinates '{0}'?", reqProjName);
                // check if projLoc with this name already exists
                foreach (ProjectLocation projLoc in projLocSet)
                {
                    // Names are compared ignoring case, and the loop stops at the first match. If
                    // nothing matches, existCoordsId stays invalid and a new location is created
                    // later.
                    if (projLoc.Name.Equals(reqProjName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        existCoordsId = projLoc.Id;
                        if (existCoordsId == projLoc_active.Id)
                        {
                            confirmMess = String.Format("Are you sure to overwrite the EXISTING (also CURRENT) Shared Coordinates '{0}'?", reqProjName);
                            break;
                        }

                        confirmMess = String.Format("Are you sure to overwrite the EXISTING Shared Coordinates '{0}'?", reqProjName);
                        break;
                    }
                }
                // Answering No leaves the model untouched, because the transaction has not been
                // started yet.
                if (System.Windows.Forms.MessageBox.Show(confirmMess, "User Confirmation", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                {
                    // Abort
                    return Result.Cancelled;
                }

                using Transaction trans = new Transaction(_doc, "Set Shared Coordinates");
                trans.Start();
                ProjectLocation coordsToProcess = null;
                if (existCoordsId == ElementId.InvalidElementId)
                {
                    // A new location is copied from the active one under the requested name. An
                    // existing location with that name is reused instead of being duplicated.
                    coordsToProcess = projLoc_active.Duplicate(reqProjName);
                }
                else
                {
                    coordsToProcess = _doc.GetElement(existCoordsId) as ProjectLocation;
                }

                // convert to feet
                Double unitsConvertFactor = 1.0;
                // Positions must be given in feet, Revit's internal length unit. A unit not listed
                // here keeps a factor of 1.0 and is treated as feet. For example, Meter gives
                // 1/0.3048 ≈ 3.2808, so 10 m becomes about 32.81 ft.
                switch (zupSysHeader.Units)
                {
                    case AcRVTDWGDataFormats.CoordSysUnits.Foot:
                        unitsConvertFactor = 1.0;
                        break;
                    case AcRVTDWGDataFormats.CoordSysUnits.Inch:
                        unitsConvertFactor = 1.0 / 12.0;
                        break;
                    case AcRVTDWGDataFormats.CoordSysUnits.Meter:
                        unitsConvertFactor = 1.0 / 0.3048;
                        break;
                    case AcRVTDWGDataFormats.CoordSysUnits.CentiMeter:
                        unitsConvertFactor = 1.0 / 0.3048 / 100.0;
                        break;
                    case AcRVTDWGDataFormats.CoordSysUnits.MilliMeter:
                        unitsConvertFactor = 1.0 / 0.3048 / 1000.0;
                        break;
                }

                // The angle is the file's rotation minus the picked direction's angle. For
                // example, a rotation of 0.5 with angleY = π/2 gives 0.5 − 1.5708 ≈ −1.0708
                // radians.
                ProjectPosition sharedCoord = _app.Create.NewProjectPosition(
                    unitsConvertFactor * zupSysHeader.OriginX,
                    unitsConvertFactor * zupSysHeader.OriginY,
                    unitsConvertFactor * zupSysHeader.OriginZ,
                    zupSysHeader.RotationInXYPlane - angleY);

                // This step and Duplicate change the model, so this manual-mode command runs them
                // inside its own transaction.
                coordsToProcess.set_ProjectPosition(projectPoint, sharedCoord);
                // The location is only saved here, after both the duplicate and the position
                // change have succeeded.
                trans.Commit();

                System.Windows.Forms.MessageBox.Show(String.Format("Successfully set Shared Coordinates '{0}'", reqProjName));
            }
            catch (Exception ex)
            {
                // Any exception inside the try block ends here. The using-declared transaction is
                // disposed without Commit, so its changes are rolled back.
                System.Windows.Forms.MessageBox.Show(String.Format("ERROR! Exception = {0}", ex.Message));
                return Result.Failed;
            }

            return Result.Succeeded;

        }
    }


}
