using System.IO;
using System.Xml.Serialization;

namespace AcRVTDWGDataFormats
{
    public enum CoordSysUnits
    {
        Foot,
        Inch,
        Meter,
        CentiMeter,
        MilliMeter
    }

    /// <summary>
    /// A Shared Reference Point XML file: a CoordSysZup element whose children hold the units, the
    /// origin in those units and the rotation about Z in radians.
    /// </summary>
    public class CoordSysZup
    {
        public CoordSysUnits Units { get; set; }
        public double OriginX { get; set; }
        public double OriginY { get; set; }
        public double OriginZ { get; set; }
        public double RotationInXYPlane { get; set; }

        public static CoordSysZup FromXmlFile(string fileName)
        {
            using (StreamReader reader = new StreamReader(fileName))
            {
                return (CoordSysZup)new XmlSerializer(typeof(CoordSysZup)).Deserialize(reader);
            }
        }
    }
}
