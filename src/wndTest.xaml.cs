using System.Windows;

namespace PhotoExifEditor
{
    /// <summary>
    /// wndTest.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class wndTest : Window
    {
        public wndTest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Places the window at the top-left corner of the screen once it has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Left = Top = 0;
        }
    }
}
