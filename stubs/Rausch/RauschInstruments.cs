// Stand-in for the Rausch instrument SDK's screen calls (ViewlineUtils.RauschInstruments, TScreenDim):
// the tablet recorder's character-cell text screen, a device these machines lack. It keeps a screen of
// fixed dimensions in memory (rows and columns counted from 0), clears it and writes text at a row and
// column; text running past the right edge is cut off, a row or column outside the screen throws.
// ScreenLines shows what the screen holds, one string per row.
using System;

namespace ViewlineUtils
{
	public struct TScreenDim
	{
		public int Lines;
		public int Columns;
	}

	public static class RauschInstruments
	{
		private const int Lines = 24;
		private const int Columns = 80;

		private static readonly object _lock = new object();
		private static readonly char[,] _cells = NewScreen();

		private static char[,] NewScreen()
		{
			char[,] cells = new char[Lines, Columns];
			for (int r = 0; r < Lines; r++)
				for (int c = 0; c < Columns; c++)
					cells[r, c] = ' ';
			return cells;
		}

		public static void GetScreenDim(ref TScreenDim dim)
		{
			dim.Lines = Lines;
			dim.Columns = Columns;
		}

		public static void ClearScreen()
		{
			lock (_lock)
				for (int r = 0; r < Lines; r++)
					for (int c = 0; c < Columns; c++)
						_cells[r, c] = ' ';
		}

		public static void WriteTextXY(int row, int col, string text)
		{
			if (row < 0 || row >= Lines)
				throw new ArgumentOutOfRangeException(nameof(row), row, "The screen has rows 0 to " + (Lines - 1) + ".");
			if (col < 0 || col >= Columns)
				throw new ArgumentOutOfRangeException(nameof(col), col, "The screen has columns 0 to " + (Columns - 1) + ".");
			lock (_lock)
				for (int i = 0; i < (text ?? "").Length && col + i < Columns; i++)
					_cells[row, col + i] = text[i];
		}

		/// <summary>What the screen shows now, one string of Columns characters per row.</summary>
		public static string[] ScreenLines
		{
			get
			{
				string[] lines = new string[Lines];
				lock (_lock)
					for (int r = 0; r < Lines; r++)
					{
						char[] row = new char[Columns];
						for (int c = 0; c < Columns; c++)
							row[c] = _cells[r, c];
						lines[r] = new string(row);
					}
				return lines;
			}
		}
	}
}
