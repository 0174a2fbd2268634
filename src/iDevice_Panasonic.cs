/*
 * Defines the iDevice base class and a Panasonic sensor class built on it. In the base, every
 * virtual method fails by default, and setError records a message and returns false. The Panasonic
 * class forces fixed serial settings in connect, then checks the link with one integer read and
 * closes the port again if that read fails. The integer read sends a fixed query, takes a
 * seven-character field at a fixed position in the reply and converts it. write, read(out string)
 * and read(out double) are not overridden, so they return false from the base. The laser and shift
 * methods send the same command strings as the Keyence class.
 */
using System;
using System.IO.Ports;
using System.Globalization;

namespace DEVICEMANAGER
{
    /// <summary>
    /// Base for the sensor classes. Each virtual method returns false with a zeroed output unless a
    /// subclass overrides it, so an unsupported operation reports failure instead of throwing.
    /// </summary>
    public class iDevice
    {
        // Class variables
        protected bool mIsConnected = false;
        /// <summary>
        /// Holds the last message passed to setError. A later success does not clear it, so it may
        /// describe an earlier failure.
        /// </summary>
        protected string mLastError = "";

        // Sensor API
        public virtual bool connect(SCommInfo pSerial)
        {
            return false;
        }

        public virtual bool disConnect()
        {
            return false;
        }

        /// <summary>
        /// Reflects mIsConnected, which subclasses set in connect and disConnect.
        /// </summary>
        public virtual bool isConnected()
        {
            return mIsConnected;
        }

        public virtual bool write(int pCmd)
        {
            return false;
        }

        public virtual bool read(out string pOut)
        {
            pOut = "";
            return false;
        }

        public virtual bool read(out int pOut)
        {
            pOut = 0;
            return false;
        }

        public virtual bool read(out double pOut)
        {
            pOut = 0.0;
            return false;
        }

        // Common Device interface
        public string getLastError()
        {
            return mLastError;
        }

        /// <summary>
        /// Returning false lets callers write "return setError(...)" to record the reason and fail
        /// in one step.
        /// </summary>
        protected bool setError(string pMsg)
        {
            mLastError = pMsg;
            return false;
        }
    }

    public class CPanasonic_HLG1 : iDevice
    {
        //Data members
        private bool mIsLaserOn = false;
        private string mSensorValue;
        CSerialComm mSerialPort;
        private byte mByteDelimiter = 0x0D;
        public string port;
        public int baudRate;
        public System.IO.Ports.Parity parity;
        public int dataBits;
        public System.IO.Ports.StopBits stopBits;
        public System.IO.Ports.Handshake handShake;
        // public methods
        public CPanasonic_HLG1()
        {
            mIsConnected = false;
            mSensorValue = "";
            mSerialPort = new CSerialComm();
        }

        // Sensor API
        public override bool connect(SCommInfo pSerial)
        {
            //Panasonic_HLG-1을 위한 고정 통신 설정
            //baudrate = 38400, dataBits = 8, parity = none, stopbit = 1
            pSerial.baudRate = 38400;
            pSerial.dataBits = 8;
            pSerial.parity = Parity.None;
            pSerial.stopBits = StopBits.One;

            // SCommInfo is a struct passed by value, so the forced settings reach openPort but not
            // the caller's copy.
            if (!mSerialPort.openPort(pSerial))
            {
                mIsConnected = false;
                return setError("Unable to connect");
            }
            mIsConnected = true;

            //통신 정상연결 확인 위해 테스트 커맨드 송신 
            int getData;
            // If the sensor does not answer the test read, the port is closed again and connect
            // fails.
            if (!read(out getData))
            {
                disConnect();
                return false;
            }

            return true;
        }

        public override bool disConnect()
        {
            mSerialPort.closePort();
            mIsConnected = false;

            return true;
        }

        private bool writeCommand(string pCmd)
        {
            if (!mSerialPort.writeToPort(pCmd))
            {
                return setError(mSerialPort.getLastError());
            }
            return true;
        }

        public override bool read(out int pOut)
        {
            pOut = 0;
            //%01#RMD**\r
            writeCommand("%01#RMD**\x0D");
            // The result of writeCommand is not checked. If the write fails, a failed read below
            // replaces its error message.
            System.Threading.Thread.Sleep(20);

            string strData = " ";
            string convertedStr = " ";
            
            // readPort only drains bytes that are already buffered and does not wait, so the 20 ms
            // pause gives the sensor time to answer; a reply not fully arrived by then fails.
            if(!mSerialPort.readPort(ref strData, mByteDelimiter))
                return setError("Failed to read string data");

            //문자열 길이가 맞지 않으면 변환하지 않는다.
            if (strData.Length != 17)
                return setError("Wrong data length");

            // The reply must be exactly 17 characters, not counting the terminator. The value is
            // the seven characters starting at index 7; for example, "-001250" converts to -1250.
            convertedStr = strData.Substring(7, 7);
            // The raw field is stored before conversion, so getSensorValue() returns it even when
            // conversion fails.
            mSensorValue = convertedStr;

            try
            {
                // Convert.ToInt64 accepts a leading sign and uses the current culture. A
                // non-numeric field throws, which is reported as a conversion error.
                pOut = (int)Convert.ToInt64(convertedStr);
            }
            catch (System.Exception)
            {
                return setError("Fail to convert string to int");
            }

            return true;
        }

        //데이터 가공 메서드
        private void getSensorValue(string pMsg)
        {
            // Keeps the second comma-separated field. With no comma, mSensorValue is left
            // unchanged.
            string[] strValArray = pMsg.Split(',');

            if (strValArray.Length > 1)
                mSensorValue = strValArray[1];
        }

        public string getSensorValue()
        {
            return mSensorValue;
        }

        /// <summary>
        /// Drops the first character and applies the sign found in the text, so "+12.5" gives 12.5.
        /// Text with neither sign, or that does not parse, gives 0.0. The parse uses the current
        /// culture's decimal separator.
        /// </summary>
        private double getDbl()
        {
            double val = 0.0;
            string strTemp = mSensorValue;

            if (mSensorValue.Contains("+"))
            {
                strTemp = strTemp.Remove(0, 1);
                if(Double.TryParse(strTemp, out val))
                {
                    return val;
                }
            }
            else if(mSensorValue.Contains("-"))
            {
                strTemp = strTemp.Remove(0, 1);
                if (Double.TryParse(strTemp, out val))
                {
                    return -1 * val;
                }
            }

            return 0.0;
        }

        public bool offLaser()
        {
            if (!writeCommand(CLaserSensorCmd.offLaser))
                return false;
            // The 50 ms pause gives the sensor time to process the command before anything else is
            // sent.
            System.Threading.Thread.Sleep(50);
            mIsLaserOn = false;
            return true;
        }

        public bool onLaser()
        {
            if (!writeCommand(CLaserSensorCmd.onLaser))
                return false;
            System.Threading.Thread.Sleep(50);
            mIsLaserOn = true;
            return true;
        }

        public bool setShiftTargetVal(int pVal)
        {
            int absVal = Math.Abs(pVal);
            // For example, 1250 gives the command "SW,00,067,+01.25", and -12000 gives
            // "SW,00,067,-12.000", each followed by CR LF.
            double mediate = (double)absVal / 1000;
            string decimalString = mediate.ToString(CultureInfo.InvariantCulture);

            string[] splitDecimalString = decimalString.Split('.');
            string checkFilledDecimalPointString = "";
            string checkFilledIntegerString = "";
            if (splitDecimalString.Length < 2 )
            {
                checkFilledDecimalPointString = ".000\x0D\x0A";
                checkFilledIntegerString = decimalString;
            }
            else
            {
                checkFilledIntegerString = splitDecimalString[0];
                checkFilledDecimalPointString = "." + splitDecimalString[1] + "\x0D\x0A";
            }
            //첫번째 자릴 채울 문자열 변수 
            string firstDigitFilledDecimalString = "";

            // Only magnitudes above 0 and below 100 produce a value. Below 10, a "0" is added in
            // front to give two whole digits.
            if (mediate > 0 && mediate < 10)
            {
                //0을 첫번째 자리에 붙여서 XX.XXX 형태로 만들기
                firstDigitFilledDecimalString = "0" + checkFilledIntegerString + checkFilledDecimalPointString;
            }
            else if( mediate >= 10 && mediate < 100)
            {
                firstDigitFilledDecimalString = checkFilledIntegerString + checkFilledDecimalPointString;
            }

            string cmd = "";
            if (pVal > 0)
            {
                cmd = "SW,00,067,+" + firstDigitFilledDecimalString;
            }
            else if (pVal < 0)
            {
                cmd = "SW,00,067,-" + firstDigitFilledDecimalString;
            }
            else
            {
                cmd = "SW,00,067,+00.000\x0D\x0A";
            }
            // The order is: write the target value, then run the reset command, then run the set
            // command, pausing 100 ms after each step. The first write that fails returns false.
            if (!writeCommand(cmd))
                return false;
            System.Threading.Thread.Sleep(100);
            if (!writeCommand(CLaserSensorCmd.resetShiftCmd))
                return false;
            System.Threading.Thread.Sleep(100);
            if (!writeCommand(CLaserSensorCmd.setShiftCmd))
                return false;
            System.Threading.Thread.Sleep(100);

            return true;
        }
    }
}
