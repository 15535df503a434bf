// Stand-in for Silverlight 5 (System.Windows.Media and .Imaging); not Silverlight. Nothing is rendered.
using System;
using System.IO;

namespace System.Windows.Media
{
	public struct Color
	{
		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }
		public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
		public static bool operator ==(Color x, Color y) => x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B;
		public static bool operator !=(Color x, Color y) => !(x == y);
		public override bool Equals(object o) => o is Color c && this == c;
		public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
	}

	public sealed class Colors
	{
		private Colors() { }
		public static Color Black => Color.FromArgb(0xFF, 0x00, 0x00, 0x00);
		public static Color Blue => Color.FromArgb(0xFF, 0x00, 0x00, 0xFF);
		public static Color Gray => Color.FromArgb(0xFF, 0x80, 0x80, 0x80);
		public static Color Green => Color.FromArgb(0xFF, 0x00, 0x80, 0x00);
		public static Color Orange => Color.FromArgb(0xFF, 0xFF, 0xA5, 0x00);
		public static Color Red => Color.FromArgb(0xFF, 0xFF, 0x00, 0x00);
		public static Color Transparent => Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF);
		public static Color White => Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);
	}

	public abstract class Brush : DependencyObject
	{
	}

	public sealed class SolidColorBrush : Brush
	{
		public SolidColorBrush() { }
		public SolidColorBrush(Color color) { Color = color; }
		public Color Color { get; set; }
	}

	public abstract class ImageSource : DependencyObject
	{
	}

	public enum Stretch { None = 0, Uniform = 2 }

	public sealed class RectangleGeometry : DependencyObject
	{
		public Rect Rect { get; set; }
	}
}

namespace System.Windows.Media.Imaging
{
	public abstract class BitmapSource : ImageSource
	{
		public int PixelWidth { get; internal set; }
		public int PixelHeight { get; internal set; }

		// Reads the size from the PNG header (IHDR chunk); the pixels are not decoded.
		public virtual void SetSource(Stream streamSource)
		{
			if (streamSource == null)
				throw new ArgumentNullException(nameof(streamSource));
			var header = new byte[24];
			int read = 0, n;
			while (read < header.Length && (n = streamSource.Read(header, read, header.Length - read)) > 0)
				read += n;
			if (read < header.Length || header[0] != 0x89 || header[1] != (byte)'P' || header[2] != (byte)'N' || header[3] != (byte)'G'
				|| header[12] != (byte)'I' || header[13] != (byte)'H' || header[14] != (byte)'D' || header[15] != (byte)'R')
				throw new NotSupportedException("The stand-in reads PNG sources only.");
			PixelWidth = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
			PixelHeight = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
		}
	}

	public sealed class BitmapImage : BitmapSource
	{
		/// <summary>
		/// The URI is ignored, so PixelWidth and PixelHeight stay 0, whereas Silverlight loads the
		/// image it names and sets the size once it is decoded.
		/// </summary>
		public BitmapImage(Uri uriSource) { }
	}

	public sealed class WriteableBitmap : BitmapSource
	{
		public WriteableBitmap(int pixelWidth, int pixelHeight)
		{
			if (pixelWidth < 0 || pixelHeight < 0)
				throw new ArgumentOutOfRangeException(pixelWidth < 0 ? nameof(pixelWidth) : nameof(pixelHeight));
			PixelWidth = pixelWidth;
			PixelHeight = pixelHeight;
			Pixels = new int[pixelWidth * pixelHeight];
		}

		public int[] Pixels { get; private set; }

		public override void SetSource(Stream streamSource)
		{
			base.SetSource(streamSource);
			// After a source is set the pixel array is all zeros at the header's size, whereas
			// Silverlight fills it with the decoded image.
			Pixels = new int[PixelWidth * PixelHeight];
		}

		public void Invalidate() { }
	}
}

namespace System.Windows.Media.Animation
{
	// src/ imports this namespace without using its types.
	internal static class NamespaceAnchor { }
}

namespace System.Windows.Ink
{
	// src/ imports this namespace without using its types.
	internal static class NamespaceAnchor { }
}
