/*
 * Picks a driver from the first argument and a port number from the second, connects it, then runs
 * a fixed sequence of reads and, for the Keyence driver, commands, printing each outcome through
 * show. A bad argument or a failed connect ends with exit code 1; failures after connecting are
 * printed but do not stop the sequence or change the exit code of 0.
 */
using System;

namespace DEVICEMANAGER.Example
{
    /// <summary>
    /// Example &lt;keyence|panasonic&gt; &lt;port number&gt;: connects a driver to "COM" + port number,
    /// reads and switches the sensor, and prints each result.
    /// </summary>
    class Program
    {
        static int Main(string[] pArgs)
        {
            int portNum = 0;
            iDevice device = null;
            // device stays null if there are not exactly two arguments, the port is not an integer
            // or the brand is neither word, so the single check below covers all three cases.
            if (pArgs.Length == 2 && int.TryParse(pArgs[1], out portNum))
            {
                if (pArgs[0] == "keyence")
                    device = new CKeyence_RS1A();
                else if (pArgs[0] == "panasonic")
                    device = new CPanasonic_HLG1();
            }
            if (device == null)
            {
                Console.WriteLine("Usage: Example <keyence|panasonic> <port number>");
                return 1;
            }

            if (!show(device, "connect COM" + portNum, device.connect(new SCommInfo(portNum)), "done"))
                return 1;
            double mm;
            int um;
            string line;
            if (device is CKeyence_RS1A)
            {
                // C# evaluates arguments left to right, so read fills mm before mm is boxed into
                // pValue and printed.
                show(device, "read mm", device.read(out mm), mm);
                show(device, "read µm", device.read(out um), um);
                show(device, "read line", device.read(out line), line);
                string[] names = { "reset reference", "laser off", "laser on" };
                int[] cmds = { CDevManagerConstant.CMD_RESET_REFERENCE, CDevManagerConstant.CMD_OFF_LASER, CDevManagerConstant.CMD_ON_LASER };
                for (int i = 0; i < cmds.Length; i++)
                {
                    show(device, names[i], device.write(cmds[i]), "done");
                    show(device, "read mm", device.read(out mm), mm);
                }
            }
            else
            {
                show(device, "read µm", device.read(out um), um);
                show(device, "read µm", device.read(out um), um);
            }
            device.disConnect();
            return 0;
        }

        static bool show(iDevice pDevice, string pName, bool pResult, object pValue)
        {
            Console.WriteLine(pResult ? pName + ": " + pValue : pName + " failed: " + pDevice.getLastError());
            return pResult;
        }
    }
}
