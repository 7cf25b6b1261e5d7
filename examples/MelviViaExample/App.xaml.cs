using System.Windows;

namespace MelviViaExample
{
    public partial class App : Application
    {
    }
}
