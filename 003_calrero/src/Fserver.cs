/*
 * Starts the tray application's message loop unless another process with the same name is already
 * running, in which case Main returns and the program exits.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Resources;
using System.Diagnostics;


namespace calrero {
    public class Fserver {


        public Fserver() {
        }

        public static bool IsAnyInstanceExist() {
            string n = "fserver";
            Process[] pname = Process.GetProcessesByName(n);
            // The current process is included in the count, so a single match means no other copy
            // exists.
            if (pname.Length < 2) {
                return false;
            }
            return true;
        }
        [STAThread]
        public static void Main() {
            if (!IsAnyInstanceExist()) {
                Application.Run(new Trayserv(false));
            }
        }
    }


}
