using System.Windows;

namespace MelviViaExample
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Builds the window from its XAML; none of its controls exist before this call.
            InitializeComponent();
        }
    }
}
