/*
 * Asks whether to save changes, discard them or keep working, and records the choice in Result.
 * The task's reject-button prompt replaces the XAML text when that prompt is non-empty. Each
 * button closes the window with DialogResult true, so only Result tells the choices apart.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public partial class CancelPromptChildWindow : ChildWindow
    {
        public CancelPromptChildWindow()
        {
            InitializeComponent();
            
            if (!string.IsNullOrEmpty(App.CurrentTask.TaskInformation.RejectButtonPrompt))
            {
                PromptTextBlock.Text = App.CurrentTask.TaskInformation.RejectButtonPrompt;
            }
        }

        public CancelPromptResult Result
        {
            get { return _result; }
        }

        private void _yesButton_Click(object sender, RoutedEventArgs e)
        {
            _result = CancelPromptResult.SaveChanges;
            DialogResult = true;
        }

        private void _noButton_Click(object sender, RoutedEventArgs e)
        {
            _result = CancelPromptResult.DoNotSaveChanges;
            DialogResult = true;
        }

        private void _doNotCancelButton_Click(object sender, RoutedEventArgs e)
        {
            _result = CancelPromptResult.DoNotCancel;
            DialogResult = true;
        }

        /// <summary>
        /// Closing the window without pressing a button leaves this default, DoNotCancel.
        /// </summary>
        private CancelPromptResult _result = CancelPromptResult.DoNotCancel;
    }
}
