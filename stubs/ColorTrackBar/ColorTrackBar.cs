// Stand-in for GradientControls.ColorTrackBar (a third-party colour track bar control, not served
// here): a Control that paints a bar and a tracker in the colours the designers set, with a value
// between Minimum and Maximum. Only the members the project calls.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GradientControls
{
	public enum Orientations { Horizontal, Vertical }
	public enum CornerStyles { Square, Rounded }
	public enum Poles { Left, Right }

	/// <summary>
	/// While a mouse button is held the tracker follows the pointer; Value takes the tracker's
	/// value when the button is released, after the MouseUp event. So MouseDown and MouseUp
	/// subscribers see the button state first and ValueChanged then reports the one move.
	/// </summary>
	public class ColorTrackBar : Control
	{
		public delegate void ValueChangedEventHandler(object sender, EventArgs e);
		public event ValueChangedEventHandler ValueChanged;

		private int _value;
		private int _minimum;
		private int _maximum = 100;
		private int _trackerSize = 10;
		private int? _dragValue;
		private Color _barBorderColor = Color.Black;
		private Color _barColor = Color.White;
		private Color _trackerBorderColor = Color.Black;
		private Color _trackerColor = Color.Red;
		private Orientations _barOrientation;
		private CornerStyles _controlCornerStyle;
		private Poles _maximumValueSide = Poles.Right;

		public ColorTrackBar()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		/// <summary>
		/// Clamped to Minimum..Maximum; ValueChanged is raised only when it changes.
		/// </summary>
		public int Value
		{
			get { return _value; }
			set
			{
				int v = Math.Max(_minimum, Math.Min(_maximum, value));
				if (v == _value)
					return;
				_value = v;
				Invalidate();
				ValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public int Minimum
		{
			get { return _minimum; }
			set
			{
				_minimum = value;
				if (_maximum < value)
					_maximum = value;
				Value = _value;
				Invalidate();
			}
		}

		public int Maximum
		{
			get { return _maximum; }
			set
			{
				_maximum = value;
				if (_minimum > value)
					_minimum = value;
				Value = _value;
				Invalidate();
			}
		}

		public int TrackerSize { get { return _trackerSize; } set { _trackerSize = Math.Max(1, value); Invalidate(); } }
		public Color BarBorderColor { get { return _barBorderColor; } set { _barBorderColor = value; Invalidate(); } }
		public Color BarColor { get { return _barColor; } set { _barColor = value; Invalidate(); } }
		public Color TrackerBorderColor { get { return _trackerBorderColor; } set { _trackerBorderColor = value; Invalidate(); } }
		public Color TrackerColor { get { return _trackerColor; } set { _trackerColor = value; Invalidate(); } }
		public Orientations BarOrientation { get { return _barOrientation; } set { _barOrientation = value; Invalidate(); } }
		public CornerStyles ControlCornerStyle { get { return _controlCornerStyle; } set { _controlCornerStyle = value; Invalidate(); } }
		/// <summary>
		/// The end the Maximum lies at: Right is the right (or, vertical, the bottom) end.
		/// </summary>
		public Poles MaximumValueSide { get { return _maximumValueSide; } set { _maximumValueSide = value; Invalidate(); } }

		private bool Vertical { get { return _barOrientation == Orientations.Vertical; } }
		private int Travel { get { return Math.Max(1, (Vertical ? Height : Width) - _trackerSize); } }

		/// <summary>
		/// The tracker's offset from the bar's start for a value.
		/// </summary>
		private int OffsetOf(int value)
		{
			int range = _maximum - _minimum;
			int offset = range == 0 ? 0 : (int)((long)(value - _minimum) * Travel / range);
			return _maximumValueSide == Poles.Right ? offset : Travel - offset;
		}

		private int ValueAt(Point p)
		{
			int offset = Math.Max(0, Math.Min(Travel, (Vertical ? p.Y : p.X) - _trackerSize / 2));
			if (_maximumValueSide != Poles.Right)
				offset = Travel - offset;
			return _minimum + (int)Math.Round((double)offset * (_maximum - _minimum) / Travel);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left)
				return;
			Capture = true;
			_dragValue = ValueAt(e.Location);
			Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (_dragValue.HasValue)
			{
				_dragValue = ValueAt(e.Location);
				Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (!_dragValue.HasValue)
				return;
			int v = ValueAt(e.Location);
			_dragValue = null;
			Capture = false;
			Invalidate();
			Value = v;
		}

		/// <summary>
		/// The rectangle, with its short ends rounded to half circles when rounded.
		/// </summary>
		private static GraphicsPath Shape(Rectangle r, bool rounded)
		{
			GraphicsPath path = new GraphicsPath();
			int d = Math.Min(r.Width, r.Height);
			if (!rounded || d < 2)
				path.AddRectangle(r);
			else if (r.Width >= r.Height)
			{
				path.AddArc(r.X, r.Y, d, d, 90, 180);
				path.AddArc(r.Right - d, r.Y, d, d, 270, 180);
			}
			else
			{
				path.AddArc(r.X, r.Y, d, d, 180, 180);
				path.AddArc(r.X, r.Bottom - d, d, d, 0, 180);
			}
			path.CloseFigure();
			return path;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			bool rounded = _controlCornerStyle == CornerStyles.Rounded;
			int offset = OffsetOf(_dragValue ?? _value);
			Rectangle bar = Vertical ? new Rectangle(Width / 4, 0, Math.Max(1, Width / 2), Height - 1) : new Rectangle(0, Height / 4, Width - 1, Math.Max(1, Height / 2));
			Rectangle tracker = Vertical ? new Rectangle(0, offset, Width - 1, _trackerSize - 1) : new Rectangle(offset, 0, _trackerSize - 1, Height - 1);
			using (GraphicsPath path = Shape(bar, rounded))
			using (SolidBrush brush = new SolidBrush(Enabled ? _barColor : SystemColors.Control))
			using (Pen pen = new Pen(_barBorderColor))
			{
				g.FillPath(brush, path);
				g.DrawPath(pen, path);
			}
			using (GraphicsPath path = Shape(tracker, rounded))
			using (SolidBrush brush = new SolidBrush(Enabled ? _trackerColor : SystemColors.ControlDark))
			using (Pen pen = new Pen(_trackerBorderColor))
			{
				g.FillPath(brush, path);
				g.DrawPath(pen, path);
			}
		}
	}
}
