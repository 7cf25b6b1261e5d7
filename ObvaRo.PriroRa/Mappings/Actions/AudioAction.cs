using System;
using System.ComponentModel;
using ObvaRo.AVDeviceMngmt;

namespace ObvaRo.PriroRa.Mappings.Actions
{
    /// <summary>
    /// Sends keys to control volume on the PC/Laptop operating system.
    /// Note that the results may vary depending on the OS.
    /// </summary>
    [DisplayName("Audio Control")]
    public class AudioAction : Action
    {
        #region Private data and declarations

        /// <summary>
        /// Default mute delay before re-enabling all other actions in milliseconds.
        /// </summary>
        public const int DEFAULT_MUTE_DELAY = 500;

        /// <summary>
        /// The maximum volume for Windows Mobile devices.
        /// </summary>
        public const int VOL_MAX = 65536;

        /// <summary>
        /// THe minimum volume for Windows Mobile devices.
        /// </summary>
        public const int VOL_MIN = 0;

        /// <summary>
        /// Audio keys map to fixed key codes.
        /// </summary>
        public enum AudioKeyCodes : byte
        {
            /// <summary>Volume up key.</summary>
            VK_VOLUME_UP = 0xAF,
            /// <summary>Volume down key.</summary>
            VK_VOLUME_DOWN = 0xAE,
            /// <summary>Volume mute key.</summary>
            VK_VOLUME_MUTE = 0xAD
        };

        /// <summary>
        /// The audio operations.
        /// </summary>
        public enum AudioOps
        {
            // DO NOT CHANGE THE ORDER OF THESE VALUES
            NONE,
            /// <summary>
            /// Code compares against these members and they may be stored by number, so reordering
            /// changes what saved settings mean.
            /// </summary>
            VOL_UP,
            VOL_DOWN,
            MUTE
            // DO NOT CHANGE THE ORDER OF THESE VALUES
        }

        /// <summary>
        /// The audio operation to be performed.
        /// </summary>
        protected AudioOps audioOp;

        /// <summary>
        /// Handle to the Win32 interface.
        /// </summary>
        protected Win32 win32;

        /// <summary>
        /// Saved value of the volume delay setting to restore when VOL-UP / VOL-DOWN selected.
        /// </summary>
        protected int savedVolDelay = -1;

        /// <summary>
        /// Saved value of the mute delay when VOL-UP / VOL-DOWN selected.
        /// </summary>
        protected int savedMuteDelay = -1;

        #endregion

        /// <summary>
        /// THe default constructor.
        /// </summary>
        public AudioAction()
        { 
            audioOp = AudioOps.NONE;
        }

        /// <summary>
        /// The volume operational action.
        /// </summary>
        [DisplayName("Audio Control Action"), Description("The audio control action to be produced."), Category("Audio Action"), RefreshProperties(RefreshProperties.Repaint)]
        public AudioOps AudioControlAction
        {
            get { return audioOp; }
            set
            {
                if (audioOp == value) return;
                var oldOp = audioOp;
                audioOp = value;
                
                // autoUpdateDelay comes from the base class; when it is false the delay is left as
                // the user set it.
                if (!autoUpdateDelay) return;
                
                // Adjust the post action delay automatically. This prevents
                // feedback into the signal handling system when muting 
                // since all signals are dropped whilst muted. This
                // prevents any accidental triggering of further mapped actions once
                // the audio is unmuted.
                if (audioOp == AudioOps.MUTE)
                {
                    // Each switch saves the current delay for the mode being left and restores the
                    // one for the mode entered, so values survive moving between mute and volume;
                    // moving between volume up and down keeps the delay.
                    savedVolDelay = PostActionDelay;
                    PostActionDelay = (savedMuteDelay == -1 ? AudioAction.DEFAULT_MUTE_DELAY : savedMuteDelay);
                }
                else if (oldOp == AudioOps.MUTE || oldOp == AudioOps.NONE)
                {
                    if (oldOp == AudioOps.MUTE) savedMuteDelay = PostActionDelay;
                    // With no saved volume delay the default post action delay is used.
                    PostActionDelay = (savedVolDelay == -1 ? DEFAULT_POST_ACTION_DELAY : savedVolDelay);
                }
            }
        }

        /// <summary>
        /// Overridden to do the audio action.
        /// </summary>
        public override void DoAction()
        {
            // Three zero modifiers, so the media key is sent without modifier keys.
            ushort[] modifiers = new ushort[3]; // none so far

            // Get key code.
            AudioKeyCodes keyCode;
            switch (audioOp)
            {
                case AudioOps.VOL_UP:
                    keyCode = AudioKeyCodes.VK_VOLUME_UP;
                    break;
                case AudioOps.VOL_DOWN:
                    keyCode = AudioKeyCodes.VK_VOLUME_DOWN;
                    break;
                case AudioOps.MUTE:
                    keyCode = AudioKeyCodes.VK_VOLUME_MUTE;
                    break;
                // NONE, or any other value, sends nothing.
                default:
                    return;
            }

            // Send key.
            win32 = new Win32();
            win32.SendKeyPress((byte)keyCode, modifiers);
        }

        /// <summary>
        /// Returns a short description of the action suitable for use as the described object.
        /// </summary>
        /// <returns></returns>
        public override string GetActionText() { return this.AudioControlAction.ToString(); }

        /// <summary>
        /// Creates a pretty, user readable string of this action.
        /// </summary>
        /// <returns>A pretty string string of the action.</returns>
        public override string ToString()
        {
            return String.Format("Audio: {0}", AudioControlAction);
        }

        /// <summary>
        /// Overridden Equals method for comparison purposes.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var action = obj as AudioAction;
            if (action == null)
            {
                return false;
            }
            return base.Equals(obj) && AudioControlAction == action.AudioControlAction;
        }
    }
}
