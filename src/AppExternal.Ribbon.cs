using Autodesk.Revit.UI;

namespace AcRVTDWGCoordsSyncRevitClient
{
    partial class AppExternal
    {
        /// <summary>
        /// One ribbon panel with one push button that runs the XML import command.
        /// </summary>
        void AddRibbon()
        {
            RibbonPanel panel = TheAppUI.CreateRibbonPanel("Coords Sync");
            panel.AddItem(new PushButtonData("ACCSXMLImport", "Import Shared Coordinates XML", AssemblyPath, typeof(CmdACCSXMLImport).FullName));
        }
    }
}
