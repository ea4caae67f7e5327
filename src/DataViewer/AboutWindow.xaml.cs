/*
 * Builds the about box and shows the running assembly's version number after a "Version" prefix.
 */
using System.Reflection;
using System.Windows;

namespace DataViewer
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            VersionText.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
