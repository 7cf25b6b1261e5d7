namespace ObvaRo.PriroRa.Mappings.Actions
{
    /// <summary>
    /// An action that will show the PriroRa main form.
    /// </summary>
    public class ShowShifterAction : Action
    {
        /// <summary>
        /// The target window or application for the shifter 'show' signal.
        /// </summary>
        public string CommandTargetWindow { get; set; }

        /// <summary>
        /// The designated shifter code used to 'show' the window.
        /// </summary>
        public string ShowShifterCode { get; set; }
        
        /// <summary>
        /// Performs a no-op since the individual settings apply to modes, not mappings sets.
        /// </summary>
        public override void DoAction()
        {
        }

        /// <summary>
        /// Empty get text, since can't be generated via the Action editor.
        /// </summary>
        /// <returns></returns>
        public override string GetActionText()
        {
            // This doesn't have any decent text, since has no user selectable options that
            // can be set.
            return "";
        }

    }
}
