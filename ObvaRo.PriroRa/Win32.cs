using System.Linq;

namespace ObvaRo.PriroRa {

    /// <summary>
    /// Holds Win32 message and input constants, the user32 imports, and a per-instance cache
    /// mapping window handles to processes.
    /// </summary>
    public class Win32 {
        public const int WM_KEYDOWN = 0x100;
        public const int WM_KEYUP = 0x101;
        public const int WM_CHAR = 0x102;

        public const int WM_COMMAND = 0x111;
        public const int WM_SYSCOMMAND = 0x112;
        public const int WM_APPCOMMAND = 0x0319;
        public const int SC_CLOSE = 0xF060;
        public const int FAPPCOMMAND_OEM = 0x1000;
        public const int FAPPCOMMAND_MASK = 0xF000;
        public const int APPCOMMAND_VOLUME_MUTE = 8;
        public const int APPCOMMAND_VOLUME_DOWN = 9;
        public const int APPCOMMAND_VOLUME_UP = 10;
        public const int APPCOMMAND_MEDIA_NEXTTRACK = 11;
        public const int APPCOMMAND_MEDIA_PREVIOUSTRACK = 12;
        public const int APPCOMMAND_MEDIA_STOP = 13;
        public const int APPCOMMAND_MEDIA_PLAY_PAUSE = 14;

        public const int INPUT_KEYBOARD = 1;
        public const int KEYEVENTF_KEYUP = 0x0002;
        
        public const int MOUSEEVENTF_MOVE = 0x0001;
        public const int MOUSEEVENTF_LEFTDOWN = 0x0002;
        public const int MOUSEEVENTF_LEFTUP = 0x0004;
        public const int MOUSEEVENTF_RIGHTDOWN = 0x0008;
        public const int MOUSEEVENTF_RIGHTUP = 0x0010;
        public const int MOUSEEVENTF_MIDDLEDOWN = 0x0020;
        public const int MOUSEEVENTF_MIDDLEUP = 0x0040;
        public const int MOUSEEVENTF_WHEEL = 0x0800;
        public const int MOUSEEVENTF_ABSOLUTE = 0x8000;

        public const int GW_OWNER = 4;

        /// <summary>
        /// Keys are window handles as int and values are Process objects. It stays null until the
        /// first lookup misses.
        /// </summary>
        protected System.Collections.Hashtable processList;
        protected bool is64BitMode;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int GetForegroundWindow();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int GetWindow(int hWnd, uint cmd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int SendMessage(int hWnd, uint Msg, int wParam, int lParam);

        [System.Runtime.InteropServices.DllImport("User32.DLL", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, ref INPUT input, int cbSize);

        [System.Runtime.InteropServices.DllImport("User32.DLL", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, ref INPUT64 input, int cbSize);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetMessageExtraInfo();   

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, System.IntPtr dwExtraInfo);

        public Win32() {
            // A pointer size of 8 means a 64-bit process, which needs the wider INPUT64 layout for
            // SendInput.
            this.is64BitMode = System.IntPtr.Size == 8;
        }

        public void SendKeyPress(ushort keyCode, ushort[] modifiers)
        {
            this.SendKeyDown(keyCode, modifiers);
            // Pauses 10 ms between key down and key up.
            System.Threading.Thread.Sleep(10);
            this.SendKeyUp(keyCode, modifiers);
        }

        public void SendKeyDown(ushort keyCode, ushort[] modifiers)
        {
            // Zero entries in modifiers are skipped. Modifiers go down first, with 20 ms between
            // them, then the main key.
            foreach (var modifier in modifiers.Where(t => t != 0)) {
                this.SendCommand(CommandType.KEY_PRESS, modifier);
                System.Threading.Thread.Sleep(20);                
            }
            this.SendCommand(CommandType.KEY_PRESS, keyCode);
        }

        public void SendKeyUp(ushort keyCode, ushort[] modifiers)
        {
            // Release runs in the reverse order of SendKeyDown: the main key first, then the
            // modifiers.
            this.SendCommand(CommandType.KEY_RELEASE, keyCode);
            foreach (var modifier in modifiers.Where(t => t != 0)) {
                this.SendCommand(CommandType.KEY_RELEASE, modifier);
                System.Threading.Thread.Sleep(20);
            }
        }

        public void SendCommand(CommandType cmdType, ushort keyCode) {
            // No flag means a key press.
            KEYBDINPUT kb = new KEYBDINPUT() {
                    wVk = keyCode,
                    wScan = 0,
                    time = 0,
                    dwExtraInfo = (System.IntPtr)GetMessageExtraInfo(),
                    dwFlags = (cmdType == CommandType.KEY_RELEASE) ? (uint)KEYEVENTF_KEYUP : 0U
            };
            // The struct must match the native INPUT size: 28 bytes for 32-bit, 40 for 64-bit,
            // where the union starts at offset 8 after alignment.
            if (is64BitMode)
            {
                INPUT64 input = new INPUT64()
                {
                    type = INPUT_KEYBOARD,
                    ki = kb
                };
                SendInput(1, ref input, System.Runtime.InteropServices.Marshal.SizeOf(input));
            }
            else
            {
                INPUT input = new INPUT()
                {
                    type = INPUT_KEYBOARD,
                    ki = kb
                };
                SendInput(1, ref input, System.Runtime.InteropServices.Marshal.SizeOf(input));
            }
        }            

        public static void MouseMove(int x, int y) {
            // Without MOUSEEVENTF_ABSOLUTE, x and y are relative moves from the current cursor
            // position.
            mouse_event(Win32.MOUSEEVENTF_MOVE, x, y, 0, new System.IntPtr(0) );
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Assert,Flags=System.Security.Permissions.SecurityPermissionFlag.AllFlags)]
        public string GetForegroundProcName() {
            // If the foreground window has an owner, the owner's handle is used, so a dialog maps
            // to the process that owns it.
            int hwnd = GetForegroundWindow();
            int newHWND = GetWindow(hwnd, Win32.GW_OWNER);
            if (newHWND != 0) {
                hwnd = newHWND;
            }
            System.Diagnostics.Process fgProc = null;
            if (processList != null) {
                fgProc= (System.Diagnostics.Process) processList[hwnd];
            }
            // A cache miss rebuilds the whole list, since handles of new or closed windows may
            // have changed.
            if (fgProc == null)  {  // refresh list
                this.processList= new System.Collections.Hashtable();
                System.Diagnostics.Process[] list= System.Diagnostics.Process.GetProcesses();
                for (int id= 0; id< list.Length; ++id){
                    System.IntPtr handle= list[id].MainWindowHandle;
                    // Processes without a main window are left out. They cannot be the foreground
                    // owner.
                    if (list[id].MainWindowHandle != System.IntPtr.Zero) {
                        this.processList.Add(handle.ToInt32(), list[id]);
                    }
                }
                fgProc= (System.Diagnostics.Process) this.processList[hwnd];
                if (fgProc == null)   {
                    // Throws rather than returning null when no process with a main window matches
                    // the handle, even after the refresh.
                    throw new System.Exception("Process with window handle " + hwnd + " not found.");
                }
            }
            // MainModule can throw for processes this one is not allowed to inspect.
            return fgProc.MainModule.FileName;
        }
   
        public static ProcessInfo[] CurrentApps() {
            var listProcs = System.Diagnostics.Process.GetProcesses();
            var procInfo = new System.Collections.ArrayList();
            // Only windowed processes are listed. Those with an empty title or module path are
            // dropped, and so are those this one may not inspect.
            foreach (var item in listProcs.Where(t => t.MainWindowHandle != System.IntPtr.Zero)) { 
                    try {
                        var mod = item.MainModule;
                        if (mod.FileName.Length > 0 && item.MainWindowTitle.Length > 0)
                        {
                            procInfo.Add(new ProcessInfo() { title = item.MainWindowTitle, exe = mod.FileName });
                        }
                    } catch (System.ComponentModel.Win32Exception) {
                    }
            }
            return (ProcessInfo[])procInfo.ToArray(typeof(ProcessInfo));
        }

        public enum CommandType {
            KEY_PRESS = 0,
            KEY_RELEASE = 1
        }

        /// <summary>
        /// Explicit layout overlays ki and mi at offset 4 to mimic the native union. Size 28
        /// matches the 32-bit INPUT.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size = 28)]
        struct INPUT
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public int type;
            [System.Runtime.InteropServices.FieldOffset(4)]
            public KEYBDINPUT ki;
            [System.Runtime.InteropServices.FieldOffset(4)]
            public MOUSEINPUT mi;
        }

        /// <summary>
        /// On 64-bit the union begins at offset 8 and the total size is 40 bytes.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size = 40)]
        struct INPUT64
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public int type;
            [System.Runtime.InteropServices.FieldOffset(8)]
            public KEYBDINPUT ki;
            [System.Runtime.InteropServices.FieldOffset(8)]
            public MOUSEINPUT mi;
        }

        struct KEYBDINPUT
        {
            public ushort wVk;
            public ushort wScan;
            public uint dwFlags;
            public uint time;
            public System.IntPtr dwExtraInfo;
        }
        public struct MOUSEINPUT {
            public int dx;
            public int dy;
            public uint mouseData;
            public uint dwFlags;
            public uint time;
            public System.IntPtr dwExtraInfo;
        }
        public struct ProcessInfo {
            public string title;
            public string exe;
        }
    }
}
