using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	/// <summary>
	/// Class to display page images with highlights
	/// </summary>
  public class ScalablePageImageViewer
  {
    private Border _parentBorder;
    private ScrollViewer _parentScroll;
    private Canvas _parentCanvas;
    private Image _pageImage;           // Color page image object
    private RectangleGeometry _context;
    private Border _object;
    private RectangleGeometry _pageExceptContext;   // Highlights

    private Rect _contextRect = Rect.Empty;
    private Rect _objectRect = Rect.Empty;          // Zoomed rects of highlights
    private string _pageId;                         // Page of the latest draw

    public const int ScrollPadding = 30;
    private const int MinObjectRectSize = 20;
    private const int ObjectRectShift = 5;
    
    /// <summary>
    /// GUI components used for displaying and scrolling image fragments
    /// </summary>
    public ScalablePageImageViewer(Border parentBorder, ScrollViewer parentScroll, Canvas parentCanvas, Image pageImage,
              RectangleGeometry context, Border obj, RectangleGeometry pageExceptContext)
    {
      Assertions.ArgumentNotNull(parentBorder != null);
      _parentBorder = parentBorder;

      Assertions.ArgumentNotNull(parentScroll != null);
      _parentScroll = parentScroll;

      Assertions.ArgumentNotNull(parentCanvas != null);
      _parentCanvas = parentCanvas;

      Assertions.ArgumentNotNull(pageImage != null);
      _pageImage = pageImage;

      Assertions.ArgumentNotNull(context != null);
      _context = context;

      Assertions.ArgumentNotNull(pageExceptContext != null);
      _pageExceptContext = pageExceptContext;

      _object = obj;

      _parentScroll.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(parentScrollMouseWheel), true);
      _parentCanvas.SizeChanged += new System.Windows.SizeChangedEventHandler(parentCanvasSizeChanged);
    }

    /// <summary>
    /// Method to display a page image
    /// </summary>
    public void Draw(string pageId, Rect contextRect, Rect objectRect)
    {
      Assertions.ArgumentValid(!String.IsNullOrEmpty(pageId));
      Assertions.ArgumentValid(!contextRect.IsEmpty);
      // The object highlight is optional; when no Border was supplied the object rect is ignored,
      // otherwise it must be non-empty.
      Assertions.ArgumentValid(_object == null || !objectRect.IsEmpty);

      // Zoomed rects are computed before the image is fetched so that both the cached path and the
      // asynchronous load callback draw with the same rects.
      calculateZoomedRects(contextRect, objectRect);
      _pageId = pageId;
      
      PageImage image = App.CurrentTask.PageImages.GetPageImage(pageId);
      if (image != null)
      {
        drawPageAndHighlights(image);
      }
      else
      {
        var request = new LoadPageImageRequest(pageId);
        request.PageImageLoaded += new EventHandler<LoadPageImageEventArgs>(pageImageLoaded);
        request.DoRequest();
      }
    }

    /// <summary>
    /// Method to change page image zoom
    /// </summary>
    public void ChangeZoom(int newZoomPercentage)
    {
      if (App.CurrentSettings.PageImageZoomPercentage != newZoomPercentage)
      {
        App.CurrentSettings.PageImageZoomPercentage = newZoomPercentage;
        // Any value other than a page id makes the next draw rebuild the bitmap at the new zoom,
        // because drawPageAndHighlights compares the Tag with the page id.
        _pageImage.Tag = String.Empty; // in order to update image
      }
    }

    /// <summary>
    /// Calculate Zoomed Page Highlights
    /// </summary>
    private void calculateZoomedRects(Rect contextRect, Rect objectRect)
    {
      double zoom = App.CurrentSettings.PageImageZoomPercentage/100.0d;
      _contextRect = new Rect(zoom*contextRect.Left, zoom*contextRect.Top, zoom*contextRect.Width, zoom*contextRect.Height);
      _objectRect = (_object != null) ? calculateObjectRect(objectRect, zoom) : Rect.Empty;
    }

    /// <summary>
    /// Calculate Zoomed Object Region Rectangle
    /// </summary>
    private Rect calculateObjectRect(Rect objectRect, double zoom)
    {
      // The object frame is widened by ObjectRectShift on each side and clamped to the page
      // origin. Example at 150% zoom with a rect of 10,10,4,4: left 10, top 10, size 20 by 20,
      // since 6+10 falls below MinObjectRectSize.
      double left = Math.Max(zoom*objectRect.Left - ObjectRectShift, 0);
      double top = Math.Max(zoom*objectRect.Top - ObjectRectShift, 0);
      double width = Math.Max(zoom*objectRect.Width + 2*ObjectRectShift, MinObjectRectSize);
      double height = Math.Max(zoom*objectRect.Height + 2*ObjectRectShift, MinObjectRectSize);

      return new Rect(left, top, width, height);
    }

    /// <summary>
    /// EventHandler used to draw a requested page image and its highlights 
    /// </summary>
    private void pageImageLoaded(object sender, LoadPageImageEventArgs e)
    {
      // A page asked for by an earlier draw is not drawn over the latest one.
      if (e.PageImage.Id == _pageId)
        drawPageAndHighlights(e.PageImage);
    }

    /// <summary>
    /// Method to draw a page image with highlights
    /// </summary>
    private void drawPageAndHighlights(PageImage image)
    {
      // The Tag holds the id of the page currently shown; the bitmap is rebuilt only when the page
      // changes or the Tag was cleared.
      if (_pageImage.Tag == null || _pageImage.Tag.ToString() != image.Id)
      {
        drawPage(image);
      }

      // Highlights are repositioned on every draw, even when the page bitmap is reused.
      _context.Rect = _contextRect;

      if (_object != null)
      {
        _object.Width = _objectRect.Width;
        _object.Height = _objectRect.Height;

        _object.SetValue(Canvas.LeftProperty, _objectRect.Left);
        _object.SetValue(Canvas.TopProperty, _objectRect.Top);
      }

      // Scrolling runs after sizes are set; if the canvas was still zero-sized,
      // parentCanvasSizeChanged scrolls again later.
      scrollToObjectOrContext();
    }

    /// <summary>
    /// Method to draw a page image
    /// </summary>
    private void drawPage(PageImage image)
    {
      // The previous bitmap is released before a new one is attached.
      WriteableBitmapWrapper.ClearImageSource(_pageImage);

      var bitmap = new PageBitmap(image);

      double width = bitmap.Size.Width*App.CurrentSettings.PageImageZoomPercentage/100.0d;
      double height = bitmap.Size.Height*App.CurrentSettings.PageImageZoomPercentage/100.0d;

      bitmap.SetAsSourceForImage(_pageImage);

      _pageImage.Tag = bitmap.PageId;
      _pageImage.Width = width;
      _pageImage.Height = height;

      // The scroll viewer never gets narrower than ScrollPadding, even when the border has no
      // layout size yet.
      _parentScroll.Width = Math.Max(_parentBorder.ActualWidth - ScrollPadding, ScrollPadding);

      _parentCanvas.Width = width;
      _parentCanvas.Height = height;

      // Covers the whole zoomed page so the area outside the context rect can be drawn separately.
      _pageExceptContext.Rect = new Rect(0, 0, width, height);
    }

    /// <summary>
    /// Method to scroll to highlighted area
    /// </summary>
    private void scrollToObjectOrContext()
    {
      if (_object == null)
      {
        // Leaves a margin of 50 to the left and 20 above the highlight, since 2*30/3 is integer
        // 20; negative offsets are passed as they stand.
        _parentScroll.ScrollToHorizontalOffset(_contextRect.Left - Constants.HorizontalFieldOnPageOffset);
        _parentScroll.ScrollToVerticalOffset(_contextRect.Top - 2*ScrollPadding/3);
      }
      else
      {
        _parentScroll.ScrollToHorizontalOffset(_objectRect.Left - Constants.HorizontalFieldOnPageOffset);
        _parentScroll.ScrollToVerticalOffset(_objectRect.Top - 2*ScrollPadding/3);
      }
    }

    /// <summary>
    /// EventHandler for reaction of Canvas resizing
    /// Scrolls to the highlighted area when the Canvas gets a non-empty size
    /// </summary>
    private void parentCanvasSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
      // Scrolling on a hidden or zero-sized canvas is skipped.
      if (_parentScroll.Visibility == System.Windows.Visibility.Visible && 
        e.NewSize.Width > 0 && e.NewSize.Height > 0)
      {
        scrollToObjectOrContext();
      }
    }

    /// <summary>
    /// Reaction of mouse wheel action
    /// </summary>
    private void parentScrollMouseWheel(object sender, MouseWheelEventArgs e)
    {
      Tools.MouseWheelScrolling(_parentScroll, e);
    }
    
    /// <summary>
    /// Method required to clear the image content tag
    /// </summary>
    public void ClearImageTag()
    {
      if (_pageImage.Tag != null)
      {
        _pageImage.Tag = null;
      }
    }
  }
}
