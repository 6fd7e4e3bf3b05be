/*
 * A modal program-information dialog that closes with a true result on confirm and can open the
 * license dialog on top.
 */
using System.Windows;
using System.Windows.Controls;

namespace PhotoExifEditor.Etc_1
{
    /// <summary>
    /// wndProgram_Info.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class wndProgram_Info : Window
    {
        public wndProgram_Info()
        {
            InitializeComponent();
        }

        private void btConfirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// The license dialog is modal and its result is ignored; this window waits until it
        /// closes.
        /// </summary>
        private void btOpensource_License_Click(object sender, RoutedEventArgs e)
        {
            Etc_1.wndOpensource_License dDlg = new Etc_1.wndOpensource_License();

            dDlg.ShowDialog();
        }
    }
}
