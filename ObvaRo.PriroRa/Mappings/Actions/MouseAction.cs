/*
 * Turns a mapped input into a synthetic mouse move or click. Moves share static state across every
 * MouseAction: the last direction, the current step size and a one-shot timer. Repeated moves in
 * one direction speed up to mouseMaxSpeed, while a change of direction or a pause of accelTimeout
 * ms drops the step back to DEFAULT_STEP_SIZE. Clicks send button-down, wait 25 ms and send
 * button-up. The MouseOperation setter also swaps the inherited post-action delay between separate
 * move and click values.
 */
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;

namespace ObvaRo.PriroRa.Mappings.Actions {

    [DisplayName("Mouse Action")]
    public class MouseAction : Action {

        /// <summary>
        /// Shared by all instances. DoMouseMove sets it, and AccelTimeout clears it to NONE from
        /// the timer's thread-pool thread.
        /// </summary>
        protected static MouseOps lastMove = MouseOps.NONE;
        protected static int stepSize = DEFAULT_STEP_SIZE;
        protected static int accelTimeout = 300;
        protected static double mouseAccelFactor = 1.0;
        protected static int mouseMaxSpeed = DEFAULT_MOUSE_MAX_SPEED;

        protected static TimerCallback timerDelegate;
        protected static Timer accelTimer;

        protected MouseOps mouseOp;
        protected int savedMoveDelay = -1;
        protected int savedClickDelay = -1;
        public const int DEFAULT_STEP_SIZE = 4;
        public const int DEFAULT_MOUSE_CLICK_DELAY = 50;
        public const int DEFAULT_MOUSE_MAX_SPEED = 30;

        static MouseAction() {
            timerDelegate = new TimerCallback(AccelTimeout);
            // A one-shot timer (no period). Each move pushes it back, so lastMove is forgotten
            // only after accelTimeout ms without a move.
            accelTimer = new Timer(timerDelegate, null, accelTimeout, Timeout.Infinite);
        }

        public MouseAction() {
            this.mouseOp = MouseOps.NONE;
        }

        public enum MouseOps
        {
            NONE = 0,
            MOVE_LEFT,
            MOVE_RIGHT,
            MOVE_UP,
            MOVE_DOWN,
            LEFT_CLICK,
            CENTER_CLICK,
            RIGHT_CLICK
        };

        [DisplayName("Mouse Operation")]
        [Description("The mouse action to be produced.")]
        [Category("Mouse Action")]
        [RefreshPropertiesAttribute(RefreshProperties.Repaint)]
        public MouseOps MouseOperation { 
            get {
                return mouseOp; 
            } set 
            {
                // Move and click operations keep separate post-action delays. Switching type saves
                // the current delay and brings back the one stored for the other type; switching
                // within a type keeps the delay. Moves default to 0 and clicks to
                // DEFAULT_MOUSE_CLICK_DELAY the first time.
                if (mouseOp == value) return;
                
                // wasNone forces a swap on the first real choice. For example, a new action set to
                // LEFT_CLICK stores its current delay in savedMoveDelay and takes
                // DEFAULT_MOUSE_CLICK_DELAY. A later change to MOVE_UP then stores 50 in
                // savedClickDelay and gets the saved move delay back.
                bool wasMove = mouseOp >= MouseOps.MOVE_LEFT && mouseOp <= MouseOps.MOVE_DOWN, wasNone = mouseOp == MouseOps.NONE;
                mouseOp = value;
                if (autoUpdateDelay && (wasNone || wasMove != (mouseOp >= MouseOps.MOVE_LEFT && mouseOp <= MouseOps.MOVE_DOWN))) 
                {
                    if (mouseOp == MouseOps.MOVE_LEFT || mouseOp == MouseOps.MOVE_RIGHT || mouseOp == MouseOps.MOVE_UP || mouseOp == MouseOps.MOVE_DOWN)
                    {
                        savedClickDelay = PostActionDelay;
                        PostActionDelay = savedMoveDelay == -1 ? 0 : savedMoveDelay;
                    }
                    else 
                    {
                        savedMoveDelay = PostActionDelay;
                        PostActionDelay = savedClickDelay == -1 ? DEFAULT_MOUSE_CLICK_DELAY : savedClickDelay;
                    }
                }
            }
        }

        public override void DoAction()
        {
            // NONE matches no case, so an unset action does nothing.
            switch (mouseOp) {
                case MouseOps.MOVE_LEFT:
                case MouseOps.MOVE_RIGHT:
                case MouseOps.MOVE_UP:
                case MouseOps.MOVE_DOWN:
                    DoMouseMove(mouseOp);
                    break;
                case MouseOps.LEFT_CLICK:
                    DoMouseClick(Win32.MOUSEEVENTF_LEFTDOWN, Win32.MOUSEEVENTF_LEFTUP);
                    Trace.WriteLineIf(actionTraceSwitch.TraceInfo, "Left mouse click.", actionTraceCategory);
                    break;
                case MouseOps.RIGHT_CLICK:
                    DoMouseClick(Win32.MOUSEEVENTF_RIGHTDOWN, Win32.MOUSEEVENTF_RIGHTUP);
                    Trace.WriteLineIf(actionTraceSwitch.TraceInfo, "Right mouse click.", actionTraceCategory);
                    break;
                case MouseOps.CENTER_CLICK:
                    DoMouseClick(Win32.MOUSEEVENTF_MIDDLEDOWN, Win32.MOUSEEVENTF_MIDDLEUP);
                    Trace.WriteLineIf(actionTraceSwitch.TraceInfo, "Centre mouse click.", actionTraceCategory);
                    break;
            }
        }

        public override string GetActionText()
        {
            return MouseOperation.ToString();
        }

        /// <summary>
        /// Each repeat in the same direction multiplies the step by the factor and truncates it to
        /// int. At a factor of 1.5 the steps go 4, 6, 9, 13, 19, 28 and then stop at the default
        /// cap of 30. Because of the truncation, a factor below 1.25 never lifts the step above 4
        /// (4 × 1.2 = 4.8 → 4), and a factor below 1.0 shrinks it instead.
        /// </summary>
        protected static void DoMouseMove(MouseOps direction) {
            int x = 0, y = 0;
            if (direction == lastMove) {
                stepSize = (int)(stepSize * mouseAccelFactor);
                if (stepSize > mouseMaxSpeed) stepSize = mouseMaxSpeed;
            } else {
                stepSize = DEFAULT_STEP_SIZE;
            }
            accelTimer.Change(accelTimeout, Timeout.Infinite);
            switch (direction)
            {
                case MouseOps.MOVE_LEFT:
                    x = -1 * stepSize; y = 0;
                    break;
                case MouseOps.MOVE_RIGHT:
                    x = stepSize; y = 0;
                    break;
                case MouseOps.MOVE_UP:
                    x = 0; y = -1 * stepSize;
                    break;
                case MouseOps.MOVE_DOWN:
                    x = 0; y = stepSize;
                    break;
            }
            Win32.MouseMove(x, y);
            lastMove = direction;
            Trace.WriteLineIf(actionTraceSwitch.TraceInfo, "Mouse move.", actionTraceCategory);
        }

        /// <summary>
        /// Sends the down flag, blocks the calling thread for 25 ms and then sends the up flag,
        /// with zero offsets and zero data.
        /// </summary>
        protected static void DoMouseClick(int mouseDown, int mouseUp) {
            Win32.mouse_event(mouseDown, 0, 0, 0, new System.IntPtr(0));
            Thread.Sleep(25);
            Win32.mouse_event(mouseUp, 0, 0, 0, new System.IntPtr(0));
        }

        /// <summary>
        /// Clearing lastMove makes the next move count as a new direction, which resets the step.
        /// Re-arming the timer keeps it firing every accelTimeout ms while no moves happen.
        /// </summary>
        protected static void AccelTimeout(object state) {
            lastMove = MouseOps.NONE;
            accelTimer.Change(accelTimeout, Timeout.Infinite);
        }

        /// <summary>
        /// Treats newAccel as a percentage added to 1.0: 50 gives 1.5, 0 gives 1.0 (no growth) and
        /// -20 gives 0.8.
        /// </summary>
        public static void SetMouseAccleration(int newAccel) {
            mouseAccelFactor = 1.0 + newAccel / 100.0;
        }

        /// <summary>
        /// Applies on the next repeated move, where stepSize is clamped to this value. A direction
        /// change still resets the step to DEFAULT_STEP_SIZE, even when the cap is set below it.
        /// </summary>
        public static void SetMouseMaxSpeed(int newMaxSpeed) {
            mouseMaxSpeed = newMaxSpeed;
        }

        public override string ToString() {
            return string.Format("Mouse: {0}", mouseOp);
        }

        public override bool Equals(object obj) {
            MouseAction m = obj as MouseAction;
            if (m == null) return false;
            return base.Equals(obj) && this.MouseOperation == m.MouseOperation;
        }
    }
}
