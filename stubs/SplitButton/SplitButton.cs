// TEMPORARY compile placeholder: to be replaced by the working stand-in.
using System.Windows.Forms;

namespace wyDay.Controls
{
	public class SplitButton : Button
	{
		public ContextMenuStrip SplitMenuStrip { get; set; }
	}
}
