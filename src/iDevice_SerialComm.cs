/*
 * Wraps a System.IO.Ports.SerialPort for the sensor classes. openPort applies the settings from an
 * SCommInfo and opens the port, writeToPort sends data only while the port is open, and readPort
 * collects reply bytes up to a terminator byte. readPort does not wait for data: it drains what
 * has already arrived and keeps an unfinished reply in mReadBuffer across calls. Once the
 * terminator appears, it returns the whole reply as ASCII text. Failures store a message for
 * getLastError. CLaserSensorCmd holds the command strings the sensor classes send.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Text;

namespace DEVICEMANAGER
{
    public class CSerialComm
    {
        SerialPort mSerialPort;

        //Output message
        private string mErrorMessage;
        /// <summary>
        /// Set only after Open succeeds. readPort and writeToPort check this flag rather than the
        /// SerialPort itself.
        /// </summary>
        private bool mIsOpen;
        // Bytes of a reply whose terminator has not arrived yet, kept for the next readPort call.
        private List<byte> mReadBuffer = new List<byte>();

        public CSerialComm()
        {
            mSerialPort = new SerialPort();
        }

        public bool openPort(SCommInfo pSerial)
        {
            try                             //Try serial port setup
            {
                mSerialPort.PortName = pSerial.port;
                mSerialPort.BaudRate = pSerial.baudRate;
                mSerialPort.Parity = pSerial.parity;
                mSerialPort.DataBits = pSerial.dataBits;
                mSerialPort.StopBits = pSerial.stopBits;
                mSerialPort.Handshake = pSerial.handShake;
                // ReadByte can block for up to 50000 ms, but readPort calls it only for bytes
                // already counted in BytesToRead.
                mSerialPort.ReadTimeout = 50000;
                mSerialPort.WriteTimeout = 10000;
            }
            catch (Exception e)
            {
                mErrorMessage = e.Message;
                return false;
            }

            try                             //Try serial connection
            {
                mSerialPort.Open();
            }
            catch (Exception e)
            {
                mErrorMessage = e.Message;
                return false;
            }

            if (!mSerialPort.IsOpen)
            {
                mIsOpen = false;
                return false;
            }

            mIsOpen = true;
            return true;
        }

        public bool closePort()
        {
            if (mIsOpen)
            {
                try
                {
                    mSerialPort.Close();
                }
                catch (Exception e)
                {
                    mErrorMessage = e.Message;
                    return false;
                }
            }
            mIsOpen = false;
            // Clearing here drops a half-received reply so it cannot be joined to data from the
            // next session. If Close throws, this step is skipped and mIsOpen stays true.
            mReadBuffer.Clear();
            return true;
        }

        private bool ReadByte(ref byte resp)
        {
            try
            {
                resp = (byte)mSerialPort.ReadByte();

            }
            catch (Exception e)
            {
                mErrorMessage = "ReadByte" + e.Message;
                return false;
            }


            return true;


        }

        //subsume read string 
        public bool readPort(ref string dataString, byte terminator)
        {
            int count = 0;
            byte res = 0;
            bool errorFlag = true;


            if (mIsOpen)
            {
                // Only bytes already received are read, so the call returns at once. Bytes after
                // the terminator stay in the port for the next call.
                int bytesToRead = mSerialPort.BytesToRead;
                while (count < bytesToRead)
                {
                    if (!ReadByte(ref res))
                        break;

                    // The terminator itself is never stored; reaching it marks success.
                    if (res == terminator)
                    {
                        errorFlag = false;
                        break;
                    }
                    mReadBuffer.Add(res);
                    count++;
                    // Stops after more than 10000 bytes without a terminator and drops them.
                    // errorFlag stays set, so " No Data" then overwrites "OverFlow".
                    if (count > 10000)
                    {
                        mErrorMessage = "OverFlow";
                        mReadBuffer.Clear();
                        break;
                    }
                }
            }

            // A missing terminator, a closed port or a ReadByte error all end here. Apart from the
            // overflow case, bytes read so far stay in mReadBuffer.
            if (errorFlag)
            {
                mErrorMessage = " No Data";
                return false;
            }

            byte[] byteArray = mReadBuffer.ToArray();
            mReadBuffer.Clear();
            string tempString = System.Text.Encoding.ASCII.GetString(byteArray);

            // A terminator with no bytes before it gives an empty string, which is reported as
            // "String Empty".
            if (string.IsNullOrEmpty(tempString))
            {
                mErrorMessage = "String Empty";
                return false;
            }

            dataString = tempString;

            return true;
        }

        /// <summary>
        /// Returns false when the port is closed and nothing is sent. Write exceptions are not
        /// caught here.
        /// </summary>
        public bool writeToPort(byte[] pCmd)
        {
            //send command to byte type
            if (mIsOpen)
            {
                mSerialPort.Write(pCmd, 0, pCmd.Length);
                return true;
            }
            mErrorMessage = "Port not open";
            return false;
        }

        public bool writeToPort(string pCmd)
        {
            if (mIsOpen)
            {
                // SerialPort.Write(string) encodes the text with the port's Encoding, which is
                // ASCII by default.
                mSerialPort.Write(pCmd);
                return true;
            }
            mErrorMessage = "Port not open";
            return false;
        }

        public string getLastError()
        {
            return mErrorMessage;
        }
    }

    /// <summary>
    /// Command strings sent by the sensor classes, each ending in CR LF.
    /// </summary>
    static class CLaserSensorCmd
    {
        public const string readCmd = "SR,00,038\r\n";  //Single peak hold measurement(Displacement)
        public const string readAll = "M0\r\n";         //Read all measurement data(front/rear measurement )    
        public const string resetShiftCmd = "SW,00,001,0\r\n";  //Execute shift adjustment
        public const string setShiftCmd = "SW,00,001,1\r\n";    //Enable shift adjustment function
        public const string offLaser = "SW,00,100,1\r\n";  
        public const string onLaser = "SW,00,100,0\r\n";
    }
}
