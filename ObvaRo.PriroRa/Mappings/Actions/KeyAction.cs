/*
 * Holds one synthesized key press: a key code plus up to three modifier keys, edited in a property
 * grid and sent by DoAction. The three modifier properties share one three-slot array. Each change
 * runs CheckModifiers, which clears repeated modifiers and packs the rest toward slot 0, so an
 * edited value can show up in a different row. DoAction casts the key and all three slots to
 * ushort for the Win32 helper, and the text methods render the same state for lists and traces.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.ComponentModel;

namespace ObvaRo.PriroRa.Mappings.Actions {
    [DisplayName("Key Press")]
    public class KeyAction : Action {
        /// <summary>
        /// Members are cast straight to ushort for SendKeyPress. LEFT_WINDOWS and RIGHT_WINDOWS
        /// share their numbers with the matching VK_CODE members.
        /// </summary>
        public enum Modifier : ushort {
            NONE = 0x00,
            SHIFT = 0xA0,
            CTRL = 0xA2,
            ALT = 0xA4,
            ALT_GR = 0xA5,
            LEFT_WINDOWS = 0x5B,
            RIGHT_WINDOWS = 0x5C
        }

	    public enum VK_CODE : ushort {
            NONE = 0x0,
            BACK = 0x08,
            TAB = 0x09,
            RETURN = 0x0D,
            CAPS_LOCK = 0x14,
            ESCAPE = 0x1B,
            SPACE = 0x20,
            PAGE_UP = 0x21,
            PAGE_DOWN = 0x22,
            END = 0x23,
            HOME = 0x24,
            LEFT = 0x25,
            UP = 0x26,
            RIGHT = 0x27,
            DOWN = 0x28,
            INSERT = 0x2D,
            DELETE = 0x2E,
            HELP = 0x2F,
            NUM_0 = 0x30,
            NUM_1 = 0x31,
            NUM_2 = 0x32,
            NUM_3 = 0x33,
            NUM_4 = 0x34,
            NUM_5 = 0x35,
            NUM_6 = 0x36,
            NUM_7 = 0x37,
            NUM_8 = 0x38,
            NUM_9 = 0x39,
            a = 0x41,
            b = 0x42,
            c = 0x43,
            d = 0x44,
            e = 0x45,
            f = 0x46,
            g = 0x47,
            h = 0x48,
            i = 0x49,
            j = 0x4A,
            k = 0x4B,
            l = 0x4C,
            m = 0x4D,
            n = 0x4E,
            o = 0x4F,
            p = 0x50,
            q = 0x51,
            r = 0x52,
            s = 0x53,
            t = 0x54,
            u = 0x55,
            v = 0x56,
            w = 0x57,
            x = 0x58,
            y = 0x59,
            z = 0x5A,
            LEFT_WINDOWS_KEY = 0x5B,
            RIGHT_WINDOWS_KEY = 0x5C,
            CONTEXT_MENU = 0x5D,
            F1 = 0x70,
            F2 = 0x71,
            F3 = 0x72,
            F4 = 0x73,
            F5 = 0x74,
            F6 = 0x75,
            F7 = 0x76,
            F8 = 0x77,
            F9 = 0x78,
            F10 = 0x79,
            F11 = 0x7A,
            F12 = 0x7B,
            SEMI_COLON = 0xBA,
            EQUALS = 0xBB,
            COMMA = 0xBC,
            MINUS = 0xBD,
            PERIOD = 0xBE,
            FORWARD_SLASH = 0xBF,
            BACKWARD_SLASH = 0xDC,
            SINGLE_QUOTE = 0xC0,
            LEFT_SQUARE_BRACKET = 0xDB,
            RIGHT_SQUARE_BRACKET = 0xDD,
            HASH = 0xDE,
            BACK_SINGLE_QUOTE = 0xDF
        }

        protected Win32 win32;
        /// <summary>
        /// Slots back KeyModifier, KeyModifier_2 and KeyModifier_3 in that order. After any setter
        /// runs, no non-NONE value repeats and no NONE comes before a non-NONE value.
        /// </summary>
        protected Modifier[] modifiers = new Modifier[3];

        [DisplayName("Key")]
        [Description("The key press to be produced.")]
        [Category("Generated Key Press")]
        public VK_CODE Key { get; set; }

        [DisplayName("Key Modifier 1")]
        [Description("How the key press should be modified.")]
        [Category("Generated Key Press")]
        [RefreshPropertiesAttribute(RefreshProperties.Repaint)]
        public Modifier KeyModifier { 
            get {
                return modifiers[0];
            } 
            set {
                if (modifiers[0] == value) return;
                modifiers[0] = value;
                CheckModifiers();
            }
        }

        [DisplayName("Key Modifier 2")]
        [Description("A second key press modifier, e.g. form CNTRL + SHIFT.")]
        [Category("Generated Key Press")]
        [RefreshPropertiesAttribute(RefreshProperties.Repaint)]
        public Modifier KeyModifier_2
        {
            get {
                return modifiers[1];
            } 
            set {
                if (modifiers[1] == value) return;
                modifiers[1] = value;
                CheckModifiers();
            }
        }

        [DisplayName("Key Modifier 3")]
        [Description("A third key press modifier.")]
        [Category("Generated Key Press")]
        [RefreshPropertiesAttribute(RefreshProperties.Repaint)]
        public Modifier KeyModifier_3
        {
            get {
                return modifiers[2];
            }
            set {
                if (modifiers[2] == value) return;
                modifiers[2] = value;
                CheckModifiers();
            }
        }

        public KeyAction() {
            this.Key = VK_CODE.NONE;
            for (int i=0; i < modifiers.Length; i++) modifiers[i] = Modifier.NONE;
            this.win32 = new Win32();
        }

        /// <summary>
        /// Always sends three modifier values, with NONE slots as 0. A fresh action with nothing
        /// set sends key 0.
        /// </summary>
        public override void DoAction() {
            win32.SendKeyPress((ushort)Key, CreateKeyModifiers());
            Trace.WriteLineIf(actionTraceSwitch.TraceInfo, "Sent key: " + this, actionTraceCategory);
        }

        public override string GetActionText() {
            return Key.ToString();
        }

        public override string GetModifierText() {
            return KeyModifierString();
        }

        protected ushort[] CreateKeyModifiers() {
            return new ushort[] { (ushort)modifiers[0], (ushort)modifiers[1], (ushort)modifiers[2] };
        }

        /// <summary>
        /// Clears later duplicates first, then moves values toward slot 0. The repeated ShiftOne(0,
        /// 1) is needed for a value that starts in slot 2: {NONE, NONE, CTRL} becomes {NONE, CTRL,
        /// NONE} after ShiftOne(1, 2) and reaches {CTRL, NONE, NONE} only on that last call.
        /// Likewise {NONE, SHIFT, SHIFT} loses slot 2 to RemoveDuplicate(1, 2) and ends as {SHIFT,
        /// NONE, NONE}.
        /// </summary>
        protected void CheckModifiers() {
            RemoveDuplicate(0, 1);
            RemoveDuplicate(0, 2);
            RemoveDuplicate(1, 2);
            ShiftOne(0, 1);
            ShiftOne(1, 2);
            ShiftOne(0, 1);
        }

        /// <summary>
        /// Keeps the lower slot and clears the higher one. Two NONE slots are left alone, since
        /// they are already empty.
        /// </summary>
        protected void RemoveDuplicate(int dest, int src) {
            if (modifiers[dest] == modifiers[src] && modifiers[src] != Modifier.NONE) modifiers[src] = Modifier.NONE;
        }

        /// <summary>
        /// Moves a value down only into an empty slot and leaves the source NONE. Occupied slots
        /// are never swapped, so the modifiers keep their relative order.
        /// </summary>
        protected void ShiftOne(int dest, int src) {
            if (modifiers[dest] == Modifier.NONE && modifiers[src] != Modifier.NONE) {
                modifiers[dest] = modifiers[src];
                modifiers[src] = Modifier.NONE;
            }
        }

        /// <summary>
        /// Joins the non-NONE modifiers with '+' in slot order, so {CTRL, SHIFT, NONE} gives
        /// "CTRL+SHIFT". The differentiator flag records that something was written, so with
        /// nothing set the result is "NONE" rather than an empty string.
        /// </summary>
        public string KeyModifierString() {
            StringBuilder sb = new StringBuilder();
            bool differentiator = false;
            if (KeyModifier != Modifier.NONE) {
                sb.Append(KeyModifier);
                differentiator = true;
            }
            if (KeyModifier_2 != Modifier.NONE) {
                if (differentiator) sb.Append("+");
                sb.Append(KeyModifier_2);
                differentiator = true;
            }
            if (KeyModifier_3 != Modifier.NONE) {
                if (differentiator) sb.Append("+");
                sb.Append(KeyModifier_3);
                differentiator = true;
            }
            if (!differentiator) return "NONE";
            return sb.ToString();
        }

        public override string ToString() {
            return string.Format("Key: '{0}' ({1})", Key, KeyModifierString());
        }

        /// <summary>
        /// Compares slots by position, so CTRL then SHIFT is not equal to SHIFT then CTRL even
        /// though both hold the same keys. base.Equals must also hold.
        /// </summary>
        public override bool Equals(object obj) {
            KeyAction k = obj as KeyAction;
            if (k == null) return false;
            return base.Equals(obj) &&
                this.Key == k.Key &&
                KeyModifier == k.KeyModifier &&
                KeyModifier_2 == k.KeyModifier_2 &&
                KeyModifier_3 == k.KeyModifier_3;
        }
    }
}
