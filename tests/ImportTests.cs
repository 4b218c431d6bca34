/*
 * Tests run the add-in end to end through the stub host. Each test starts the add-in from its
 * manifest and feeds picked points on standard input. A timer answers the WinForms dialogs that
 * appear while the command runs. The test then checks the project locations of the active
 * document. XML files are written to the temp folder and reach the open dialog as full paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Xunit;

public class ImportTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with a fresh document whose
    /// only location is "Internal".
    /// </summary>
    readonly Host _host = new Host();

    ProjectLocationSet Locations => _host.Session.ActiveUIDocument.Document.ProjectLocations;

    // Starts the add-in through its manifest and presses its button, with the picks on standard
    // input and each dialog answered in turn: an XML file name (opened), "Cancel", "Yes", "No", "OK".
    Result Run(string picks, params string[] answers)
    {
        Assert.Equal(Result.Succeeded, _host.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AcRVTDWGCoordsSyncRevitClient.addin")));
        Console.SetIn(new StringReader(picks));
        // Mono's file dialog opens on the desktop when the folder it last used is gone, and fails if that is missing too.
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        Queue<string> queue = new Queue<string>(answers);
        Form answered = null;
        // A WinForms timer ticks only while a message loop runs, such as that of a dialog shown
        // during Press, so the answers are given while Press is still blocked.
        using (Timer timer = new Timer { Interval = 300 })
        {
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
                // Answering only a form not yet answered keeps one dialog from being clicked again
                // while it is closing.
                if (form == null || form == answered || queue.Count == 0)
                {
                    return;
                }
                answered = form;
                string answer = queue.Dequeue();
                // A name ending in .xml is typed as a full temp path into the editable combo box
                // of the open dialog, and then its Open button is clicked.
                if (answer.EndsWith(".xml"))
                {
                    Controls(form).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.Combine(Path.GetTempPath(), answer);
                    answer = "Open";
                }
                // Ampersands are stripped because they mark access keys in button texts, as in
                // "&Open".
                Controls(form).OfType<Button>().First(b => b.Text.Replace("&", "") == answer).PerformClick();
            };
            timer.Start();
            string message = "";
            Result result = _host.Press("ACCSXMLImport", ref message);
            // Every answer must have been used, so a dialog that never appeared fails the test.
            Assert.Empty(queue);
            return result;
        }
    }

    static IEnumerable<Control> Controls(Control parent)
    {
        // Depth-first, each control comes before its descendants, so nested combo boxes and
        // buttons are found too.
        return parent.Controls.Cast<Control>().SelectMany(c => Controls(c).Prepend(c));
    }

    /// <summary>
    /// Origin (1, 2, 3) and rotation 0.5 are in the given units; only the file name is returned,
    /// and Run joins it to the temp folder.
    /// </summary>
    static string XmlFile(string name, string units)
    {
        File.WriteAllText(Path.Combine(Path.GetTempPath(), name + ".xml"), String.Format("<CoordSysZup><Units>{0}</Units><OriginX>1</OriginX><OriginY>2</OriginY><OriginZ>3</OriginZ><RotationInXYPlane>0.5</RotationInXYPlane></CoordSysZup>", units));
        return name + ".xml";
    }

    [Fact]
    public void StartAddsButtonThatRunsTheImport()
    {
        // A blank first pick ends the run before any dialog, so no answers are queued.
        Assert.Equal(Result.Cancelled, Run("\n"));
    }

    [Fact]
    public void ImportCreatesLocationNamedAfterFile()
    {
        Assert.Equal(Result.Succeeded, Run("5 5 0\n4 5 0\n", XmlFile("Site", "Meter"), "Yes", "OK"));
        ProjectLocation site = Locations.Single(l => l.Name == "Site");
        // Two locations: "Internal" and the new "Site".
        Assert.Equal(2, Locations.Count);
        Assert.Equal(5, site.Point.X);
        // 1 meter / 0.3048 is about 3.28 feet, compared to 9 decimals.
        Assert.Equal(1 / 0.3048, site.Position.EastWest, 9);
        Assert.Equal(2 / 0.3048, site.Position.NorthSouth, 9);
        Assert.Equal(3 / 0.3048, site.Position.Elevation, 9);
        // With the pick direction from (5, 5, 0) to (4, 5, 0), the expected angle is the file's
        // 0.5 radians less pi/2.
        Assert.Equal(0.5 - Math.PI / 2, site.Position.Angle, 9);
    }

    [Theory]
    [InlineData("Foot", 1.0)]
    [InlineData("Inch", 1.0 / 12)]
    [InlineData("CentiMeter", 1 / 30.48)]
    [InlineData("MilliMeter", 1 / 304.8)]
    public void UnitsAreConvertedToFeet(string units, double feet)
    {
        // The expected East/West is OriginX 1 times the unit's size in feet, for example 1 inch is
        // 1/12 foot.
        Assert.Equal(Result.Succeeded, Run("0 0 0\n0 1 0\n", XmlFile(units, units), "Yes", "OK"));
        Assert.Equal(feet, Locations.Single(l => l.Name == units).Position.EastWest, 9);
    }

    [Fact]
    public void LocationMatchingFileNameButForCaseIsOverwritten()
    {
        // INTERNAL matches "Internal" only when case is ignored, so no location is added and the
        // elevation becomes 3 feet.
        Assert.Equal(Result.Succeeded, Run("0 0 0\n0 1 0\n", XmlFile("INTERNAL", "Foot"), "Yes", "OK"));
        Assert.Equal(3, Locations.Single().Position.Elevation);
    }

    /// <summary>
    /// The cases are a blank second pick, Cancel in the file dialog, No at the question, two
    /// identical picks, picks differing in Z, and a file that is not XML; the failures close one
    /// dialog with OK.
    /// </summary>
    [Theory]
    [InlineData(Result.Cancelled, "0 0 0\n\n")]
    [InlineData(Result.Cancelled, "0 0 0\n0 1 0\n", "Cancel")]
    [InlineData(Result.Cancelled, "0 0 0\n0 1 0\n", "Site.xml", "No")]
    [InlineData(Result.Failed, "1 1 0\n1 1 0\n", "OK")]
    [InlineData(Result.Failed, "0 0 0\n0 1 1\n", "OK")]
    [InlineData(Result.Failed, "0 0 0\n0 1 0\n", "Bad.xml", "OK")]
    public void CancelOrErrorChangesNothing(Result expected, string picks, params string[] answers)
    {
        // Both files are written for every case because any case may name them.
        XmlFile("Site", "Meter");
        File.WriteAllText(Path.Combine(Path.GetTempPath(), "Bad.xml"), "not XML");
        Assert.Equal(expected, Run(picks, answers));
        // One location with elevation 0 shows that nothing was added or moved.
        Assert.Equal(0, Locations.Single().Position.Elevation);
    }
}
