using System.Windows.Controls;
using System.Windows.Input;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
  /// <summary>
  /// No Tab while using checkmarks
  /// </summary>
  public class CheckmarkRadioButton : RadioButton
  {
    /// <summary>
    /// Tab presses are ignored here and not passed to the base RadioButton.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (e.Key == Key.Tab)
        return;

      base.OnKeyDown(e);
    }
  }
}
