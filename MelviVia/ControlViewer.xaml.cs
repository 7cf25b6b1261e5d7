using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;


namespace MelviVia
{
    public partial class ControlViewer : UserControl
    {
        private Storyboard fadeOut;
        private Storyboard fadeIn;
        private string controlName;
        /// <summary>
        /// Pages are cached by full type name, so each page is created once and keeps its state
        /// when revisited.
        /// </summary>
        private Dictionary<string, object> controls = new Dictionary<string, object>();
        private Stack<string> history = new Stack<string>();
        
        public ControlViewer()
        {
            InitializeComponent();
            fadeOut = (Storyboard)FindResource("fadeOut");
            // When the fade-out finishes, setContent(null) keeps the name the ControlName setter
            // already stored, builds or fetches that page and fades it in.
            fadeOut.Completed += (s, ea) => { setContent(null); };
            fadeIn = (Storyboard)FindResource("fadeIn");
            // ControlNamespace defaults to this class's namespace, while ControlAssembly gets no
            // default here and must be set before any page is loaded.
            ControlNamespace = this.GetType().Namespace;
        }

        public string ControlAssembly
        {
            get;
            set;
        }

        public string ControlNamespace
        {
            get;
            set;
        }

        public string ControlName
        {
            set
            {
                // Only the very first page skips the fade-out and is shown at once. Later names
                // are stored now and shown when fadeOut completes.
                if (controlName != null)
                {
                    controlName = value;
                    fadeOut.Begin();
                }
                else
                {
                    setContent(value);
                }
            }

            get
            {
                return controlName;
            }
        }

        /// <summary>
        /// A null or empty name leaves controlName as it is, which is how the fadeOut callback
        /// reuses the pending name.
        /// </summary>
        void setContent(string nextControlName = null)
        {
            if (!string.IsNullOrEmpty(nextControlName))
            {
                controlName = nextControlName;
            }

            // With ControlNamespace "MelviVia" and page "Welcome" this gives "MelviVia.Welcome".
            string controlType = String.Format("{0}.{1}", ControlNamespace, controlName);
            var control = GetOrCreateControl(controlType);

            Content = control;
            fadeIn.Begin();
        }

        object GetOrCreateControl(string controlType)
        {
            object control;
            if (controls.TryGetValue(controlType, out control))
            {
                return control;
            }
            else
            {
                // CreateInstance returns an object handle that Unwrap turns into the page; a type
                // name that cannot be found throws here and nothing is cached.
                control = Activator.CreateInstance(ControlAssembly, controlType).Unwrap();
                controls.Add(controlType, control);
                return control;
            }
        }

        void SetContent(object sender, ExecutedRoutedEventArgs e)
        {
            // The current page is pushed before switching, so Back returns to it; before the
            // first page there is nothing to return to.
            if (ControlName != null)
                history.Push(ControlName);
            // The command parameter is the short page name, for example "Welcome".
            ControlName = (string)e.Parameter;
        }

        private void Back(object sender, ExecutedRoutedEventArgs e)
        {
            if (history.Count > 0)
            {
                // Going back assigns ControlName directly, so the popped page is not pushed again.
                ControlName = history.Pop();
            }
        }

        void OpenDocument(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is handed straight to Process.Start and opened as a document path.
            Process.Start((string)e.Parameter);
        }

        private void NotACommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string curDir = Directory.GetCurrentDirectory();
            // The path depends on the current working directory, not on where the executable
            // lives.
            string installerFolder = curDir + "\\Installers\\";

            try
            {
                // This starts the program.
                using (Process myProcess = Process.Start(installerFolder + "InstallObvaRoDriver.exe"))
                {
                    // Process.Start can return null, and WaitForExit blocks this UI thread until
                    // the installer ends.
                    myProcess?.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // Start failures, such as a missing installer file, are shown to the user instead
                // of being thrown.
                System.Windows.MessageBox.Show(ex.Message, "Driver installer");
            }
        }
    }

}
