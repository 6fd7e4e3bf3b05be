/*
 * Shows the open-source license text as a modal dialog that its confirm button closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace PhotoExifEditor.Etc_1
{
    /// <summary>
    /// wndOpensource_License.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class wndOpensource_License : Window
    {
        public wndOpensource_License()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult on a window shown with ShowDialog closes it, so ShowDialog returns
        /// true.
        /// </summary>
        private void btConfirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
