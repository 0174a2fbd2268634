/*
 * Holds the serial settings passed to connect and the command codes passed to write.
 */
using System.IO.Ports;

namespace DEVICEMANAGER
{
    public struct SCommInfo
    {
        public string port;
        public int baudRate;
        public Parity parity;
        public int dataBits;
        public StopBits stopBits;
        public Handshake handShake;

        /// <summary>
        /// Defaults to 19200 baud, 8 data bits, no parity, one stop bit and no handshake. A port
        /// number of 3 gives "COM3".
        /// </summary>
        public SCommInfo(int pPortNum)
        {
            port = string.Format("COM{0}", pPortNum);
            baudRate = 19200;
            parity = Parity.None;
            dataBits = 8;
            stopBits = StopBits.One;
            handShake = Handshake.None;
        }

        /// <summary>
        /// Handshake is set to None here as well.
        /// </summary>
        public SCommInfo(int portNum, int pBaudRate, Parity pParity, int pDataBits, StopBits pStopBits)
        {
            port = string.Format("COM{0}", portNum);
            baudRate = pBaudRate;
            parity = pParity;
            dataBits = pDataBits;
            stopBits = pStopBits;
            handShake = Handshake.None;
        }
    }

    /// <summary>
    /// Codes passed to iDevice.write. The Keyence class maps each to a sensor command, and it
    /// returns false for any other value.
    /// </summary>
    public class CDevManagerConstant
    {
        public const int CMD_RESET_REFERENCE = 0;
        public const int CMD_OFF_LASER = 1;
        public const int CMD_ON_LASER = 2;
    }
}
