// Stand-in for the "Happytime Video Overlay" DirectShow filter and its IUMVideoOverlay interface:
// numbered text and image slots drawn onto the frames passing through.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	[Guid("9E3DE05D-0DDC-4d85-86F4-E30639C4BABC")]
	public interface IUMVideoOverlay
	{
		int put_Text(int id, int reserved, string text);
		int put_TextPos(int id, int x, int y);
		int put_TextColor(int id, int colorref, int alpha);
		int put_ShowText(int id, bool show);
		int put_TextFont(int id, string font, int size, int style);
		int put_TextAlignment(int id, int align);
		int put_Image(int id, string file);
		int put_ImagePos(int id, int x, int y);
		int put_ImageAlpha(int id, int alpha);
		int put_ImageSize(int id, int width, int height);
		int put_ShowImage(int id, bool show);
	}

	internal sealed class TextSlot
	{
		public string Text = "";
		public int X, Y;
		public Color Color = Color.White;
		public bool Show = true;
		public string FontName = "Arial";
		public int Size = 24;
		public FontStyle Style = FontStyle.Regular;
		/// <summary>1 centre, 2 right, 3 left (the horizontal placement in the frame, offset by X).</summary>
		public int Align = 3;
		public Font Font;
	}

	internal sealed class ImageSlot
	{
		public Bitmap Image;
		public int X, Y;
		public int Alpha = 255;
		public int Width, Height;
		public bool Show = true;
	}

	/// <summary>
	/// Draws its images, then its texts, each in slot order, onto every frame. A text's size is in
	/// pixels; its alignment places it at the left (X from the left edge), centre (X from the centre)
	/// or right (X from the right edge) of the frame, Y from the top.
	/// </summary>
	internal sealed class OverlayFilter : StandInFilter, IUMVideoOverlay
	{
		private readonly object _sync = new object();
		private readonly SortedDictionary<int, TextSlot> _texts = new SortedDictionary<int, TextSlot>();
		private readonly SortedDictionary<int, ImageSlot> _images = new SortedDictionary<int, ImageSlot>();
		private Bitmap _canvas;

		internal OverlayFilter() : base("Happytime Video Overlay")
		{
			AddPin("Input", PinDirection.Input);
			AddPin("Output", PinDirection.Output);
		}

		internal override void Receive(StandInPin input, Frame frame)
		{
			lock (_sync)
			{
				if (_texts.Values.Any(t => t.Show && t.Text.Length > 0) || _images.Values.Any(i => i.Show))
				{
					_canvas = frame.ToBitmap(_canvas);
					using (Graphics g = Graphics.FromImage(_canvas))
						Draw(g);
					frame = frame.FromBitmap(_canvas);
				}
			}
			Deliver(frame);
		}

		private void Draw(Graphics g)
		{
			foreach (ImageSlot image in _images.Values.Where(i => i.Show))
			{
				Rectangle dest = new Rectangle(image.X, image.Y, image.Width > 0 ? image.Width : image.Image.Width, image.Height > 0 ? image.Height : image.Image.Height);
				using (ImageAttributes attributes = new ImageAttributes())
				{
					attributes.SetColorMatrix(new ColorMatrix { Matrix33 = image.Alpha / 255f });
					g.DrawImage(image.Image, dest, 0, 0, image.Image.Width, image.Image.Height, GraphicsUnit.Pixel, attributes);
				}
			}
			g.TextRenderingHint = TextRenderingHint.AntiAlias;
			foreach (TextSlot text in _texts.Values.Where(t => t.Show && t.Text.Length > 0))
			{
				if (text.Font == null)
					text.Font = new Font(text.FontName, Math.Max(1, text.Size), text.Style, GraphicsUnit.Pixel);
				SizeF size = g.MeasureString(text.Text, text.Font);
				float x = text.Align == 1 ? (_canvas.Width - size.Width) / 2 + text.X
					: text.Align == 2 ? _canvas.Width - size.Width - text.X : text.X;
				using (Brush brush = new SolidBrush(text.Color))
					g.DrawString(text.Text, text.Font, brush, x, text.Y);
			}
		}

		private TextSlot Text(int id)
		{
			TextSlot slot;
			if (!_texts.TryGetValue(id, out slot))
				_texts[id] = slot = new TextSlot();
			return slot;
		}

		private int WithImage(int id, Action<ImageSlot> change)
		{
			lock (_sync)
			{
				ImageSlot slot;
				if (!_images.TryGetValue(id, out slot))
					return HResult.E_INVALIDARG;
				change(slot);
			}
			return HResult.S_OK;
		}

		/// <summary>Vmr9Capture.OverlayText sends a run of two spaces as LRM LRM "}}"; it is drawn as those spaces.</summary>
		public int put_Text(int id, int reserved, string text)
		{
			lock (_sync)
				Text(id).Text = (text ?? "").Replace("\u200E\u200E}}", "  ");
			return HResult.S_OK;
		}

		public int put_TextPos(int id, int x, int y)
		{
			lock (_sync)
			{
				TextSlot slot = Text(id);
				slot.X = x;
				slot.Y = y;
			}
			return HResult.S_OK;
		}

		/// <summary>colorref is a Windows COLORREF (red in the low byte); alpha 0 (clear) to 255.</summary>
		public int put_TextColor(int id, int colorref, int alpha)
		{
			Color color = Color.FromArgb(Math.Max(0, Math.Min(255, alpha)), colorref & 0xFF, (colorref >> 8) & 0xFF, (colorref >> 16) & 0xFF);
			lock (_sync)
				Text(id).Color = color;
			return HResult.S_OK;
		}

		public int put_ShowText(int id, bool show)
		{
			lock (_sync)
			{
				if (!_texts.ContainsKey(id))
					return HResult.E_INVALIDARG;
				Text(id).Show = show;
			}
			return HResult.S_OK;
		}

		public int put_TextFont(int id, string font, int size, int style)
		{
			lock (_sync)
			{
				TextSlot slot = Text(id);
				slot.FontName = string.IsNullOrEmpty(font) ? "Arial" : font;
				slot.Size = size;
				slot.Style = (FontStyle)(style & 0xF);
				if (slot.Font != null)
					slot.Font.Dispose();
				slot.Font = null;
			}
			return HResult.S_OK;
		}

		public int put_TextAlignment(int id, int align)
		{
			if (align < 1 || align > 3)
				return HResult.E_INVALIDARG;
			lock (_sync)
				Text(id).Align = align;
			return HResult.S_OK;
		}

		/// <summary>Loads the picture (the file is not kept open); an empty path clears the slot.</summary>
		public int put_Image(int id, string file)
		{
			if (string.IsNullOrEmpty(file))
			{
				lock (_sync)
				{
					ImageSlot old;
					if (_images.TryGetValue(id, out old))
					{
						_images.Remove(id);
						old.Image.Dispose();
					}
				}
				return HResult.S_OK;
			}
			Bitmap picture;
			try
			{
				using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(file)))
				using (Image loaded = Image.FromStream(ms))
					picture = new Bitmap(loaded);
			}
			catch (FileNotFoundException)
			{
				return HResult.FileNotFound;
			}
			catch (Exception)
			{
				return HResult.VFW_E_INVALID_FILE_FORMAT;
			}
			lock (_sync)
			{
				ImageSlot slot;
				if (!_images.TryGetValue(id, out slot))
					_images[id] = slot = new ImageSlot();
				else
					slot.Image.Dispose();
				slot.Image = picture;
			}
			return HResult.S_OK;
		}

		public int put_ImagePos(int id, int x, int y)
		{
			return WithImage(id, s => { s.X = x; s.Y = y; });
		}

		public int put_ImageAlpha(int id, int alpha)
		{
			return WithImage(id, s => s.Alpha = Math.Max(0, Math.Min(255, alpha)));
		}

		public int put_ImageSize(int id, int width, int height)
		{
			return WithImage(id, s => { s.Width = width; s.Height = height; });
		}

		public int put_ShowImage(int id, bool show)
		{
			return WithImage(id, s => s.Show = show);
		}
	}
}
