using System.Windows;

namespace PhotoBook
{
    public partial class App : Application
    {
    }
}
