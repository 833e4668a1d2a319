// TEMPORARY compile placeholder: to be replaced by the working stand-in.
namespace ViewlineUtils
{
	public struct TScreenDim
	{
		public int Lines;
		public int Columns;
	}

	public static class RauschInstruments
	{
		public static void GetScreenDim(ref TScreenDim dim) { }
		public static void ClearScreen() { }
		public static void WriteTextXY(int row, int col, string text) { }
	}
}
