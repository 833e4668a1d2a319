// TEMPORARY compile placeholder: to be replaced by the working stand-in.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GradientControls
{
	public enum Orientations { Horizontal, Vertical }
	public enum CornerStyles { Square, Rounded }
	public enum Poles { Left, Right }

	public class ColorTrackBar : Control
	{
		public delegate void ValueChangedEventHandler(object sender, EventArgs e);
		public event ValueChangedEventHandler ValueChanged;
		public int Value { get; set; }
		public int Maximum { get; set; }
		public int Minimum { get; set; }
		public int TrackerSize { get; set; }
		public Color BarBorderColor { get; set; }
		public Color BarColor { get; set; }
		public Color TrackerBorderColor { get; set; }
		public Color TrackerColor { get; set; }
		public Orientations BarOrientation { get; set; }
		public CornerStyles ControlCornerStyle { get; set; }
		public Poles MaximumValueSide { get; set; }
	}
}
