namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// Paints a gradient along the line from StartPoint to EndPoint, by default from the top-left
    /// to the bottom-right corner of the painted area.
    /// </summary>
    public class SLinearGradientBrush : SBrush
    {
        public SPoint StartPoint { get; set; } = new SPoint(0, 0);
        public SPoint EndPoint { get; set; } = new SPoint(1, 1);
        public SBrushMappingMode MappingMode { get; set; } = SBrushMappingMode.RelativeToBoundingBox;
        public SGradientSpreadMethod SpreadMethod { get; set; } = SGradientSpreadMethod.Pad;
        public FrugalStructList<SGradientStop> GradientStops { get; } = new FrugalStructList<SGradientStop>();
    }
}
