using System.Windows.Forms;

namespace ObvaRo.PriroRa {
    /// <summary>
    /// Provides for the creation of a MenuItem that can also hold a LocationInfo
    /// object.
    /// </summary>
    public class ObvaRoMenuItem : MenuItem {
        protected LocationInfo locInfo;
        /// <summary>
        /// Default contructor.
        /// </summary>
        public ObvaRoMenuItem( LocationInfo initLocInfo ) {
            this.locInfo = initLocInfo;
            // Text is copied from the LocationInfo now, so a null argument throws here rather than
            // later.
            this.Text = this.locInfo.ToString();
        }

        /// <summary>
        /// Gets the LocationInfo held by this MenuItem.
        /// </summary>
        public LocationInfo LocationInfo {
            get { return this.locInfo; }
            // Setting the value also refreshes the menu text, keeping the two in step.
            set { this.locInfo= value; this.Text = this.locInfo.ToString(); }
        }
    }
}
