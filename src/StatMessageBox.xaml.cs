/*
 * Shows a text message in a small window whose button closes it; the static Show builds a new
 * window on each call and opens it without waiting for it to close.
 */
using System.Windows;
using System.Windows.Controls;

namespace Voicehandler
{
    /// <summary>
    /// Interaction logic for StatMessageBox.xaml
    /// </summary>
    public partial class StatMessageBox : Window
    {
        public StatMessageBox()
        {
            InitializeComponent();
        }

        private void SetContent(string asContent)
        {
            mText.Content = asContent;
        }

        /// <summary>
        /// Uses Window.Show rather than ShowDialog, so the caller continues at once.
        /// </summary>
        public static void Show(string asContent)
        {
            StatMessageBox loSMB = new StatMessageBox();
            loSMB.SetContent(asContent);
            loSMB.Show();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
