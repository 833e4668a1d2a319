// Stand-in for wyDay.Controls.SplitButton (the wyDay split button control, not served here): a
// Button whose right-hand split part opens SplitMenuStrip below it; a click anywhere else is a
// normal Click. Only the members the project calls.
using System.Drawing;
using System.Windows.Forms;

namespace wyDay.Controls
{
	public class SplitButton : Button
	{
		private const int SplitWidth = 18;

		private ContextMenuStrip _splitMenuStrip;

		/// <summary>
		/// The menu the split part opens; without one the button is a plain Button. The split part
		/// is kept clear of the text and image through the right padding.
		/// </summary>
		public ContextMenuStrip SplitMenuStrip
		{
			get { return _splitMenuStrip; }
			set
			{
				_splitMenuStrip = value;
				Padding = new Padding(0, 0, value != null ? SplitWidth : 0, 0);
				Invalidate();
			}
		}

		private bool InSplit(Point p)
		{
			return SplitMenuStrip != null && p.X >= Width - SplitWidth;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && InSplit(e.Location))
			{
				SplitMenuStrip.Show(this, new Point(0, Height));
				return;
			}
			base.OnMouseDown(e);
		}

		/// <summary>
		/// A release over the split part opened the menu, so it is not a click.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && InSplit(e.Location))
				return;
			base.OnMouseUp(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (SplitMenuStrip == null)
				return;
			int x = Width - SplitWidth;
			Color c = Enabled ? ForeColor : SystemColors.GrayText;
			using (Pen pen = new Pen(SystemColors.ControlDark))
				e.Graphics.DrawLine(pen, x, 4, x, Height - 5);
			int cx = x + SplitWidth / 2, cy = Height / 2;
			using (SolidBrush brush = new SolidBrush(c))
				e.Graphics.FillPolygon(brush, new[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 2) });
		}
	}
}
