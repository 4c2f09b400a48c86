/*
 * Window that builds its XAML-defined layout when constructed and closes itself when its exit
 * handler runs.
 */
using System.Windows;

namespace PhotoBook
{
    public partial class PhotoBookViewer : Window
    {
        public PhotoBookViewer()
        {
            InitializeComponent();
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
