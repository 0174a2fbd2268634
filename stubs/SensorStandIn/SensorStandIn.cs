// Stand-in for the laser displacement sensor, which is not rebuilt here. It plays the sensor at the
// other end of a pseudo-terminal whose terminal end is linked as "COM" + port number in the current
// directory, so the drivers' own SerialPort code opens it unchanged. It answers "M0" and "%01#RMD**"
// from a displacement its caller sets, and takes the shift and laser commands the drivers send.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace DEVICEMANAGER.Stubs
{
    public class SensorStandIn : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc")]
        private static extern int openpty(out int pMaster, out int pSlave, byte[] pName, IntPtr pTermios, IntPtr pWinSize);
        [DllImport("libc")]
        private static extern int poll(ref PollFd pFd, uint pCount, int pTimeout);
        [DllImport("libc")]
        private static extern IntPtr read(int pFd, byte[] pBuf, IntPtr pCount);
        [DllImport("libc")]
        private static extern IntPtr write(int pFd, byte[] pBuf, IntPtr pCount);
        [DllImport("libc")]
        private static extern int close(int pFd);

        private const short POLLIN = 1;

        private readonly object mLock = new object();
        private readonly int mMaster;
        // The terminal end stays open here, so the line outlives a driver's disConnect.
        private readonly int mSlave;
        private readonly string mLink;
        private readonly Thread mThread;
        private volatile bool mIsDisposed = false;
        private double mDisplacement = 0.0;
        private bool mIsLaserOn = true;
        private double mShiftTarget = 0.0;
        private double mOffset = 0.0;

        public SensorStandIn(int pPortNum)
        {
            byte[] name = new byte[256];
            if (openpty(out mMaster, out mSlave, name, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new IOException("openpty failed");
            }
            mLink = "COM" + pPortNum;
            File.Delete(mLink);
            File.CreateSymbolicLink(mLink, Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0)));
            mThread = new Thread(serve);
            mThread.IsBackground = true;
            mThread.Start();
        }

        /// <summary>
        /// The distance the sensor sees, in mm.
        /// </summary>
        public double Displacement
        {
            get { lock (mLock) { return mDisplacement; } }
            set { lock (mLock) { mDisplacement = value; } }
        }

        /// <summary>
        /// Called with each line received, before it is answered.
        /// </summary>
        public Action<string> LineReceived { get; set; }

        public void Send(string pLine)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(pLine);
            write(mMaster, bytes, (IntPtr)bytes.Length);
        }

        public void Dispose()
        {
            mIsDisposed = true;
            mThread.Join();
            close(mMaster);
            close(mSlave);
            File.Delete(mLink);
        }

        private void serve()
        {
            PollFd pollFd = new PollFd { fd = mMaster, events = POLLIN };
            byte[] buffer = new byte[256];
            StringBuilder line = new StringBuilder();
            while (!mIsDisposed)
            {
                if (poll(ref pollFd, 1, 50) <= 0)
                    continue;
                long count = (long)read(mMaster, buffer, (IntPtr)buffer.Length);
                for (int i = 0; i < count; i++)
                {
                    char c = (char)buffer[i];
                    if (c != '\r' && c != '\n')
                    {
                        line.Append(c);
                        continue;
                    }
                    if (line.Length == 0)
                        continue;
                    string received = line.ToString();
                    line.Clear();
                    LineReceived?.Invoke(received);
                    string reply = answer(received);
                    if (reply != null)
                        Send(reply + "\r");
                }
            }
        }

        /// <summary>
        /// Works out the reply to one line from the sensor's state; null where the line gets none.
        /// </summary>
        private string answer(string pLine)
        {
            lock (mLock)
            {
                double reading = mIsLaserOn ? mDisplacement + mOffset : 99.999;
                if (pLine == "M0")
                    return "M0," + reading.ToString("+00.000;-00.000", CultureInfo.InvariantCulture);
                if (pLine == "%01#RMD**")
                    return "%01$RMD" + Math.Round(reading * 10000).ToString("+0000000;-0000000", CultureInfo.InvariantCulture) + "**";

                double target;
                if (pLine.StartsWith("SW,00,067,") &&
                    double.TryParse(pLine.Substring(10), NumberStyles.Float, CultureInfo.InvariantCulture, out target))
                    mShiftTarget = target;
                else if (pLine == "SW,00,001,0" || pLine == "SW,00,001,1")
                    mOffset = mShiftTarget - mDisplacement;
                else if (pLine == "SW,00,100,1" || pLine == "SW,00,100,0")
                    mIsLaserOn = pLine == "SW,00,100,0";
                return null;
            }
        }

        /// <summary>
        /// SensorStandIn port displacement-mm: plays the sensor on COM + port until it is ended.
        /// </summary>
        public static void Main(string[] pArgs)
        {
            ManualResetEventSlim stop = new ManualResetEventSlim();
            Action<PosixSignalContext> end = pContext => { pContext.Cancel = true; stop.Set(); };
            using (SensorStandIn sensor = new SensorStandIn(int.Parse(pArgs[0])))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, end))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, end))
            {
                sensor.Displacement = double.Parse(pArgs[1], CultureInfo.InvariantCulture);
                sensor.LineReceived = Console.WriteLine;
                stop.Wait();
            }
        }
    }
}
