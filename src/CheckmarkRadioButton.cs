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
    /// Tab presses are marked handled here, so focus does not move, and not passed to the base
    /// RadioButton.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (e.Key == Key.Tab)
      {
        e.Handled = true;
        return;
      }

      base.OnKeyDown(e);
    }
  }
}
