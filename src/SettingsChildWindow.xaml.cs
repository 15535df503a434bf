/*
 * Dialog that shows the current page-image and selection settings and lets the user change them.
 * OK or Cancel sets DialogResult, which closes the window, and callers then read the choices
 * through the read-only properties.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification {
    using System.Windows;
    using System.Windows.Controls;

    public partial class SettingsChildWindow : ChildWindow {
        public SettingsChildWindow() {
            InitializeComponent();
            ShowColorPageImagesCheck.IsChecked = App.CurrentTask.PageImages.ShouldUseColorImages;
            // The radio buttons reflect one mode only. Whole-field selection takes priority over
            // first-uncertain-character when both settings are on, and normal mode is checked when
            // neither is.
            if (App.CurrentSettings.SelectWholeFieldText) {
                SelectWholeText.IsChecked = true;
            } else if (App.CurrentSettings.SelectFirstUncertainCharacter) {
                SelectFirstUncertain.IsChecked = true;
            } else {
                NormalMode.IsChecked = true;
            }
        }
        
        public bool ShouldUseColorImages { get { return ShowColorPageImagesCheck.IsChecked.Value; } }

        public bool ShouldSaveSelectionModeForCheckmarks { get { return false; } }

        public bool SelectFirstUncertainCharacter {
            // An unset (null) radio button counts as false.
            get { return SelectFirstUncertain.IsChecked == true; }
        }

        public bool SelectWholeFieldText {
            get { return SelectWholeText.IsChecked == true; }
        }

        private void okButtonClicked(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }

        private void cancelButtonClicked(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }
    }
}
