using System.Collections.Generic;

namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// Alternating dash and gap lengths, in pen thicknesses, and where along the pattern a line
    /// starts. No dashes draw a solid line.
    /// </summary>
    public class SDashStyle
    {
        public FrugalStructList<double> Dashes { get; } = new FrugalStructList<double>();
        public double Offset { get; set; }

        public SDashStyle(IEnumerable<double> dashes, double offset)
        {
            foreach (double dash in dashes)
                Dashes.Add(dash);
            Offset = offset;
        }
    }
}
