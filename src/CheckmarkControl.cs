/*
 * Builds and runs one row of a checkmark group's UI: a cropped image of the checkmark from the
 * page scan, a radio-style toggle button and the checkmark's name, stacked in a panel that is
 * appended to the caller's panel. Clicks on the image, the name or the button, and Space on the
 * button, only raise CheckChanged with a flag telling whether the other checkmarks should be
 * unchecked. The checked state changes only when the IsChecked setter is called, and that setter
 * keeps the model, the button and the bold name in step. The checkmark image comes from a group
 * bitmap the caller passes in, from a page image that is already loaded, or from a load request
 * whose PageImageLoaded event does the crop. ShowToolTip shows the enclosing group area at half
 * size, and HideToolTip closes it.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class CheckmarkControl
    {
        private StackPanel _checkmarkPanel = new StackPanel();
        private Image _checkmarkImage = new Image();
        private TextBlock _checkmarkName = new TextBlock();
        private CheckmarkObject _checkmark;
        private CheckmarkGroupObject _checkmarkGroup;
        /// <summary>
        /// Owned by the caller; the constructor appends this row's panel to its children.
        /// </summary>
        private StackPanel _parentPanel;
        private ToggleButton _checkmarkButton;
        /// <summary>
        /// Non-null only between ShowToolTip opening a tooltip and HideToolTip closing it.
        /// </summary>
        private ToolTip _toolTip;
        private Image _toolTipImage;

        /// <summary>
        /// The event args carry this control and the flag that says whether the other checkmarks of
        /// the group should be unchecked.
        /// </summary>
        public event EventHandler<CheckChangedEventArgs> CheckChanged;

        /// <summary>
        /// index must be a valid position in checkmarkGroup.Checkmarks, because the model checkmark
        /// is read from there.
        /// </summary>
        public CheckmarkControl( CheckmarkGroupObject checkmarkGroup, int index, StackPanel parentPanel )
        {
            Assertions.ArgumentNotNull( checkmarkGroup != null );
            _checkmarkGroup = checkmarkGroup;
            _checkmark = _checkmarkGroup.Checkmarks[index];
            Assertions.ArgumentNotNull( parentPanel != null );
            _parentPanel = parentPanel;

            _checkmarkPanel.Style = App.GetXamlStyle( "CheckmarkStackPanelStyle" );
            _checkmarkImage.Style = App.GetXamlStyle( "CheckmarkImageStyle" );
            _checkmarkImage.MouseLeftButtonDown += checkmarkAreaClicked;

            // Must run before the children are added, because _checkmarkButton stays null until
            // initCheckmarkButton creates it.
            initCheckmarkButton();
            initCheckmarkName();

            // The order in which the children are added is the order they appear in the row:
            // image, button, name.
            _checkmarkPanel.Children.Add( _checkmarkImage );
            _checkmarkPanel.Children.Add( _checkmarkButton );
            _checkmarkPanel.Children.Add( _checkmarkName );

            _parentPanel.Children.Add( _checkmarkPanel );

            // The button takes focus if this checkmark is checked, or if it is the first in the
            // group, so keyboard input lands on a sensible item.
            if ( _checkmark.IsChecked || index == 0 )
                _checkmarkButton.Focus();
        }

        public bool IsChecked
        {
            get
            {
                return _checkmark.IsChecked;
            }
            set
            {
                // Any open tooltip is closed first. Then the model, the button and the name's
                // weight are updated together, so that, for example, setting true makes the name
                // bold.
                HideToolTip();
                _checkmark.IsChecked = value;
                _checkmarkButton.IsChecked = value;
                _checkmarkName.FontWeight = value ? FontWeights.Bold : FontWeights.Normal;
            }
        }

        public string PageId
        {
            get
            {
                return _checkmark.PageId;
            }
        }

        /// <summary>
        /// Crops this checkmark's rectangle out of a page bitmap the caller has already decoded, so
        /// one decode can serve many checkmarks. The caller's bitmap is not cleared here.
        /// </summary>
        public void CreateImageFromGroupImage( PageBitmap checkmarkGroupBitmap )
        {
            Assertions.ArgumentNotNull( checkmarkGroupBitmap != null );
            var bitmap = checkmarkGroupBitmap.CreateCroppedBitmap( _checkmark.Coordinates );
            bitmap.SetAsSourceForImage( _checkmarkImage );
        }

        public void ClearImage()
        {
            WriteableBitmapWrapper.ClearImageSource( _checkmarkImage );
        }

        /// <summary>
        /// If the page image is already cached, it is cropped right away. Otherwise the image
        /// appears only when the request's PageImageLoaded event fires, and each such call starts a
        /// new request.
        /// </summary>
        public void CreateImage()
        {
            var loadedPageImage = App.CurrentTask.PageImages.GetPageImage( _checkmark.PageId );
            if ( loadedPageImage != null ) {
                createImage( loadedPageImage );
                return;
            }
            var loadPageImageRequest = new LoadPageImageRequest( _checkmark.PageId );
            loadPageImageRequest.PageImageLoaded += checkmarkPageImageLoaded;
            loadPageImageRequest.DoRequest();
        }

        public bool HasFocus()
        {
            return _checkmarkButton.IsFocused;
        }

        public void SetFocus()
        {
            _checkmarkButton.Focus();
        }

        /// <summary>
        /// Returns without showing anything if the page image isn't loaded; no load request is
        /// made. The full page bitmap is cleared as soon as the group area has been cropped from
        /// it.
        /// </summary>
        public void ShowToolTip()
        {
            var groupRect = findGroupRectangle();
            var pageImage = App.CurrentTask.PageImages.GetPageImage( groupRect.PageId );
            if ( pageImage == null ) {
                return;
            }
            var bitmap = new PageBitmap( pageImage );
            var groupBitmap = bitmap.CreateCroppedBitmap( groupRect.Coordinates );
            bitmap.Clear();
            _toolTipImage = new Image();
            groupBitmap.SetAsSourceForImage( _toolTipImage );
            // The group crop is shown at half size; for example, a 400×120 group rectangle gives a
            // 200×60 tooltip.
            _toolTipImage.Width = groupRect.Coordinates.Width / 2;
            _toolTipImage.Height = groupRect.Coordinates.Height / 2;
            _toolTip = new ToolTip();
            _toolTip.Style = App.GetXamlStyle( "CheckmarkToolTipStyle" );
            _toolTip.PlacementTarget = _checkmarkName;
            _toolTip.Content = _toolTipImage;
            _toolTip.IsOpen = true;
        }

        /// <summary>
        /// Does nothing when no tooltip is open.
        /// </summary>
        public void HideToolTip()
        {
            if ( _toolTip != null ) {
                if ( _toolTipImage != null )
                    WriteableBitmapWrapper.ClearImageSource( _toolTipImage );
                _toolTip.IsOpen = false;
                _toolTip = null;
            }
        }

        private void initCheckmarkButton()
        {
            _checkmarkButton = new CheckmarkRadioButton();
            _checkmarkButton.Style = App.GetXamlStyle( "CheckmarkRadioStyle" );
            _checkmarkButton.IsChecked = _checkmark.IsChecked;
            // handledEventsToo is true, so key presses and mouse-up events still reach these
            // handlers after the button has marked them handled itself.
            _checkmarkButton.AddHandler( UIElement.KeyDownEvent, new KeyEventHandler( keyPressed ), true );
            _checkmarkButton.AddHandler( UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler( checkmarkAreaClicked ), true );
        }

        private void initCheckmarkName()
        {
            _checkmarkName.Style = App.GetXamlStyle( "CheckmarkNameStyle" );
            _checkmarkName.Text = _checkmark.Name;
            _checkmarkName.FontWeight = _checkmark.IsChecked ? FontWeights.Bold : FontWeights.Normal;
            // The name uses the certain brush when the checkmark itself is verified or when the
            // whole group is confirmed; otherwise it uses the uncertain brush.
            _checkmarkName.Foreground = App.GetXamlBrush( _checkmark.IsVerified || _checkmarkGroup.State == VerificationObjectState.Confirmed ?
                "CertainCheckmarkBrush" : "UncertainCheckmarkBrush" );
            _checkmarkName.MouseLeftButtonDown += checkmarkAreaClicked;
        }

        /// <summary>
        /// Shared by the image and name MouseLeftButtonDown handlers and by the button's
        /// MouseLeftButtonUp handler. The flag is false only when Ctrl alone is held; Ctrl+Shift
        /// still gives true.
        /// </summary>
        private void checkmarkAreaClicked( object sender, MouseButtonEventArgs e )
        {
            _checkmarkButton.Focus();
            fireCheckChanged( Keyboard.Modifiers != ModifierKeys.Control );
            // Marking the event handled stops it from bubbling further up.
            e.Handled = true;
        }

        private void keyPressed( object sender, KeyEventArgs e )
        {
            // Only Space toggles from the keyboard; Ctrl+Space passes false, so the other
            // checkmarks keep their state.
            if ( e.Key == Key.Space )
                fireCheckChanged( Keyboard.Modifiers != ModifierKeys.Control );
        }

        private void fireCheckChanged( bool shouldUncheckTheOthers )
        {
            if ( CheckChanged != null )
                CheckChanged( this, new CheckChangedEventArgs( this, shouldUncheckTheOthers ) );
        }

        private void checkmarkPageImageLoaded( object sender, LoadPageImageEventArgs e )
        {
            createImage( e.PageImage );
        }

        /// <summary>
        /// Decodes the whole page, crops this checkmark's rectangle into the image, and then clears
        /// the page bitmap.
        /// </summary>
        private void createImage( PageImage pageImage )
        {
            var bitmap = new PageBitmap( pageImage );
            var checkmarkBitmap = bitmap.CreateCroppedBitmap( _checkmark.Coordinates );
            checkmarkBitmap.SetAsSourceForImage( _checkmarkImage );
            bitmap.Clear();
        }

        private ObjectRectangle findGroupRectangle()
        {
            // Picks the first context rectangle on the same page that contains all four corners of
            // the checkmark's rectangle. If none matches, it falls back to the first rectangle in
            // the list.
            foreach ( var groupRect in _checkmarkGroup.ContextRectangles )
                if ( _checkmark.PageId == groupRect.PageId )
                    // Check the corners
                    if ( groupRect.Coordinates.Contains( new Point( _checkmark.Coordinates.Left, _checkmark.Coordinates.Top ) ) )
                        if ( groupRect.Coordinates.Contains( new Point( _checkmark.Coordinates.Right, _checkmark.Coordinates.Top ) ) )
                            if ( groupRect.Coordinates.Contains( new Point( _checkmark.Coordinates.Left, _checkmark.Coordinates.Bottom ) ) )
                                if ( groupRect.Coordinates.Contains( new Point( _checkmark.Coordinates.Right, _checkmark.Coordinates.Bottom ) ) )
                                    return groupRect;

            // Return the first one for safety
            return _checkmarkGroup.ContextRectangles[0];
        }
    }
}
