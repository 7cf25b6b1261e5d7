using System.Windows.Controls;

namespace MelviViaExample
{
    /// <summary>
    /// The two pages the viewer shows by name; each is made once and kept.
    /// </summary>
    public class Welcome : UserControl
    {
        public Welcome()
        {
            Content = new TextBlock { Text = "Welcome. Choose Details, then Back." };
        }
    }

    public class Details : UserControl
    {
        public Details()
        {
            Content = new TextBox { Text = "Details: type here, go back and return; the text stays." };
        }
    }
}
