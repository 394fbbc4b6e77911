namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// The size of a grid column or row: fixed pixels, or a star share of the room the fixed ones
	/// leave.
	/// </summary>
	public struct SimpleGridLength
	{
		internal readonly double Value;
		internal readonly SimpleGridUnitType GridUnitType;

		public SimpleGridLength(double pixels)
			: this(pixels, SimpleGridUnitType.Pixel)
		{
		}

		public SimpleGridLength(double value, SimpleGridUnitType gridUnitType)
		{
			this.Value = value;
			this.GridUnitType = gridUnitType;
		}
	}
}
