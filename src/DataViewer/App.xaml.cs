using System.Windows;

namespace DataViewer
{
    public partial class App : Application
    {
    }
}
