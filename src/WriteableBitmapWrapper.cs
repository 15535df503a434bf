using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	/// <summary>
	/// Holds a bitmap that crops are taken from and that is shown in images.
	/// </summary>
	public class WriteableBitmapWrapper
	{
		private WriteableBitmap _bitmap;

		public WriteableBitmap Bitmap
		{
			get { return _bitmap; }
			set { _bitmap = value; }
		}

		/// <summary>
		/// Copies the pixels of a rectangle given in page units into a new bitmap; the rectangle is
		/// scaled by PixelWidth / pageWidth and clipped to the bitmap.
		/// </summary>
		public WriteableBitmapWrapper CropBitmap( int pageWidth, Rect rectToCrop )
		{
			Assertions.ArgumentValid( pageWidth > 0 );
			Assertions.OperationValid( _bitmap != null );

			int pixelWidth = _bitmap.PixelWidth;
			int pixelHeight = _bitmap.PixelHeight;
			double scale = (double)pixelWidth / pageWidth;
			// Partly covered pixels are kept: the left and top edges round down, the others up.
			int left = clip( Math.Floor( rectToCrop.Left * scale ), pixelWidth );
			int top = clip( Math.Floor( rectToCrop.Top * scale ), pixelHeight );
			int width = clip( Math.Ceiling( rectToCrop.Right * scale ), pixelWidth ) - left;
			int height = clip( Math.Ceiling( rectToCrop.Bottom * scale ), pixelHeight ) - top;

			var croppedBitmap = new WriteableBitmap( width, height );
			int[] sourcePixels = _bitmap.Pixels;
			int[] croppedPixels = croppedBitmap.Pixels;
			for( int row = 0; row < height; row++ )
				Array.Copy( sourcePixels, ( top + row ) * pixelWidth + left, croppedPixels, row * width, width );
			croppedBitmap.Invalidate();

			var croppedWrapper = new WriteableBitmapWrapper();
			croppedWrapper.Bitmap = croppedBitmap;
			return croppedWrapper;
		}

		public void SetAsSourceForImage( Image image )
		{
			Assertions.ArgumentNotNull( image != null );
			image.Source = _bitmap;
		}

		public void Clear()
		{
			_bitmap = null;
		}

		public static void ClearImageSource( Image image )
		{
			Assertions.ArgumentNotNull( image != null );
			image.Source = null;
		}

		private static int clip( double value, int maxValue )
		{
			return (int)Math.Max( 0, Math.Min( maxValue, value ) );
		}
	}
}
