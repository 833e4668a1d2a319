/*
 * Panel whose window gets extended style 32 (WS_EX_TRANSPARENT) and that paints no background of
 * its own.
 */
using System.Windows.Forms;

namespace selrabex.raldaZo;

public class TransparentPanel : Panel
{
	protected override CreateParams CreateParams
	{
		get
		{
			CreateParams createParams = base.CreateParams;
			createParams.ExStyle |= 32;
			return createParams;
		}
	}

	protected override void OnPaintBackground(PaintEventArgs e)
	{
	}
}
