using System.Windows;
using System.Windows.Controls;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public partial class SendToExceptionsChildWindow : ChildWindow
    {
        public SendToExceptionsChildWindow()
        {
            InitializeComponent();
        }

        public SendToExceptionsResult Result
        {
            get { return _result; }
        }

        public string Comment
        {
            get { return CommentTextBox.Text; }
        }

        private void _saveChangesButton_Click(object sender, RoutedEventArgs e)
        {
            send(SendToExceptionsResult.SaveChanges);
        }

        private void _doNotSaveChangesButton_Click(object sender, RoutedEventArgs e)
        {
            send(SendToExceptionsResult.DoNotSaveChanges);
        }

        private void _cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// The task is sent only with a comment, so a send button leaves the window open while the
        /// comment is empty.
        /// </summary>
        private void send(SendToExceptionsResult result)
        {
            if (string.IsNullOrEmpty(Comment))
            {
                CommentTextBox.Focus();
                return;
            }
            _result = result;
            DialogResult = true;
        }

        /// <summary>
        /// Closing the window without a send button leaves the result as Unknown.
        /// </summary>
        private SendToExceptionsResult _result = SendToExceptionsResult.Unknown;
    }
}
