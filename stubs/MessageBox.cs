// Stand-in for WPF's MessageBox, used only by the tests, where WPF cannot load: it writes the
// message to the console instead of showing it. Only the members DataManager calls are here.
using System;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK
    }

    public enum MessageBoxImage
    {
        Hand = 16,
        Error = 16
    }

    public static class MessageBox
    {
        public static void Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.WriteLine($"[{caption}] {messageBoxText}");
        }
    }
}
