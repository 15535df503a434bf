using System;
using System.IO;
using System.Windows;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	/// <summary>
	/// Class to store the page image 
	/// </summary>
  public class PageImage
  {
    private string _pageId;
    private byte[] _pngImage;
    private Size _pageSize = Size.Empty;

    /// <summary>
    /// Constructor
    /// </summary>
    public PageImage(string pageId, Stream stream)
    {
      // The page id must be non-empty and the stream non-null with a positive length, which must
      // fit in an int.
      Assertions.ArgumentValid(!String.IsNullOrEmpty(pageId));
      _pageId = pageId;

      Assertions.ArgumentNotNull(stream != null);
      var streamLength = (int)stream.Length;
      Assertions.ArgumentValid(streamLength >0);
      _pngImage = new byte[streamLength];
      int remainingBytes = streamLength;
      int offset = 0;
      // Read may return fewer bytes than requested, so it loops until the whole length is filled.
      while (remainingBytes > 0)
      {
        int bytesRead = stream.Read(_pngImage, offset, remainingBytes);
        if (bytesRead == 0)
        {
          // If the stream ends early, the remaining bytes of the buffer stay zero and no error is
          // raised.
          return;
        }

        offset += bytesRead;
        remainingBytes -= bytesRead;
      }
    }

    /// <summary>
    /// Page Id
    /// </summary>
    public string Id
    {
      get { return _pageId; }
    }

    /// <summary>
    /// Image as PNG memory block
    /// </summary>
    public byte[] PngImage
    {
      get { return _pngImage; }
    }

    /// <summary>
    /// Source image size increased by DPI
    /// </summary>
    public Size Size
    {
      // Stays Size.Empty until it is assigned by another class.
      get { return _pageSize; }
      set { _pageSize = value; }
    }
  }
}
