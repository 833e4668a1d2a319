/*
 * Font-style flags, alignment codes and MakeCOLORREF, which packs RGB into a COLORREF: (255,128,0)
 * gives 0x0080FF.
 */
namespace raldaZo;

public class VideoOverlayHelper
{
	public enum FontStyle
	{
		FontStyleRegular = 0,
		FontStyleBold = 1,
		FontStyleItalic = 2,
		FontStyleBoldItalic = 3,
		FontStyleUnderline = 4,
		FontStyleStrikeout = 8
	}

	public enum Alignment
	{
		AlignLeft = 3,
		AlignRight = 2,
		AlignCentre = 1
	}

	public static int MakeCOLORREF(byte r, byte g, byte b)
	{
		return r | (g << 8) | (b << 16);
	}
}
