/*
 * Drives a displacement sensor over a serial port through the iDevice interface. connect opens a
 * CSerialComm, and each read sends the readAll command, then polls the port every 5 ms for up to
 * 2000 ms for a line ending in carriage return. The double read keeps only lines that contain "M0"
 * and no "ER", stores the second comma-separated field in mSensorValue and converts it with
 * getDbl. The int read scales that value by 1000. write maps the CDevManagerConstant codes to the
 * laser on and off commands or to a zero shift target. Every failure records a message through
 * setError and returns false.
 */
using System;
using System.IO.Ports;
using System.Diagnostics;
using System.Globalization;

namespace DEVICEMANAGER
{
    public class CKeyence_RS1A : iDevice
    {
        //Data members
        private bool mIsLaserOn = false;
        /// <summary>
        /// Second comma-separated field of the last accepted reply, kept as text. A reply with no
        /// comma leaves it unchanged, so getSensorValue() can return text from an earlier read.
        /// </summary>
        private string mSensorValue;
        CSerialComm mSerialPort;
        /// <summary>
        /// Carriage return (0x0D) ends each reply, and readPort reports success only once it has
        /// seen this byte.
        /// </summary>
        private byte mByteDelimiter = 0x0D;


        // public methods
        public CKeyence_RS1A()
        {
            mIsConnected = false;
            mSensorValue = "";
            mSerialPort = new CSerialComm();
        }
        // Sensor API
        public override bool connect(SCommInfo pSerial)
        {
            // openPort's own error message is not copied, so getLastError reports only "Unable to
            // connect".
            if (!mSerialPort.openPort(pSerial))
            {
                mIsConnected = false;
                return setError("Unable to connect");
            }
            mIsConnected = true;
            return true;
        }
        public override bool disConnect()
        {
            // The result of closePort is ignored, so disConnect reports success and marks the
            // device disconnected even if Close threw.
            mSerialPort.closePort();
            mIsConnected = false;

            return true;
        }

        public override bool write(int pCmd)
        {
            // Any code other than the three CDevManagerConstant values returns false without
            // setting an error message.
            switch (pCmd)
            {
                case CDevManagerConstant.CMD_RESET_REFERENCE:
                    // Resetting the reference is a shift to zero: it sends "+00.000", then the
                    // reset and set shift commands.
                    return setShiftTargetVal(0);
                case CDevManagerConstant.CMD_ON_LASER:
                    return onLaser();
                case CDevManagerConstant.CMD_OFF_LASER:
                    return offLaser();
                default:
                    return false;
            }
        }
        private bool writeCommand(string pCmd)
        {
            if (!mSerialPort.writeToPort(pCmd))
            {
                // The serial layer's message, such as "Port not open", becomes this device's last
                // error.
                return setError(mSerialPort.getLastError());
            }

            return true;
        }

        public override bool read(out int pOut)
        {
            pOut = 0;

            double doubleData;
            // Reuses the double read, so the same polling, line filtering and 99.99 handling apply
            // here.
            if (!read(out doubleData))
                return false;
 
            //GetPosDec 함수에서 사용되는 값의 단위는 micro meter 
            //read(out double pOut)로 읽히는 숫자는 mm단위 
            //따라서 facor 1000을 곱해줘야 실제 값으로 볼 수 있다.  
            // The value is truncated toward zero. For example, 1.2345 mm gives 1234.5, which
            // becomes 1234 µm.
            pOut = (int)(doubleData * 1000);

            return true;
        }

        public override bool read(out string pOut)
        {
            pOut = "";
            // Total time, in milliseconds, spent polling for a reply after the command is sent.
            int timeLimit = 2000;
            string bufData = "";

            if (!mIsConnected)
                return setError("Displacement sensor not initialized");

            Stopwatch stopWatch = new Stopwatch();

            if (!writeCommand(CLaserSensorCmd.readAll))
            {
                return setError("Failed to write data to displacement sensor");
            }
            // The 20 ms pause gives the sensor time to start answering. The stopwatch is restarted
            // after it, so the pause does not count against the 2000 ms.
            System.Threading.Thread.Sleep(20);
            stopWatch.Restart();
            while (stopWatch.ElapsedMilliseconds < timeLimit)
            {
                // Unlike the double read, any complete line is returned here, including one that
                // carries "ER" or lacks "M0". A partial line stays buffered in CSerialComm and is
                // completed by later calls.
                if (mSerialPort.readPort(ref bufData, mByteDelimiter))
                {
                    pOut = bufData;
                    return true;
                }
                System.Threading.Thread.Sleep(5);
            }
            return setError("Failed to read string data");
        }


        public override bool read(out double pOut)
        {
            pOut = 0.0;
            //데이터 읽기 실패시 다시 읽기 시도하기 위해 읽어진 데이터 캐싱용 
            string bufData = "";
            int timeLimit = 2000;
            string strData = "";

            //LF 감지 실패 여부 [ER, LF99.99는 안 읽히는 것으로 처리한다]
            bool bLFdetectionFailed = false;

            if (!mIsConnected)
                return setError("Displacement sensor not initialized");

            Stopwatch stopWatch = new Stopwatch();

            if (!writeCommand(CLaserSensorCmd.readAll))
            {
                return setError("Failed to write date to displacement sensor");
            }
            System.Threading.Thread.Sleep(20);
            stopWatch.Restart();
            while (stopWatch.ElapsedMilliseconds < timeLimit)
            {
                // A line is used only when it is complete, not empty, has no "ER" and contains
                // "M0". Any other line is dropped, and polling goes on until the 2000 ms run out.
                if (mSerialPort.readPort(ref strData, mByteDelimiter) &&
                (strData != "") && !strData.Contains("ER") && strData.Contains("M0"))
                {
                    // For a line such as "M0,+01.2345", the field "+01.2345" becomes mSensorValue,
                    // and getDbl then yields 1.2345.
                    getSensorValue(strData);
                    bufData = strData;

                    // A field containing "99.99" is treated as no reading: the flag is set and
                    // polling continues, so a good line later within the time limit still
                    // succeeds.
                    if (mSensorValue.Contains("99.99"))
                    {
                        bLFdetectionFailed = true;
                        System.Threading.Thread.Sleep(5);
                        continue;
                    }

                    // getDbl returns NaN if the field has no sign or does not parse.
                    double value = getDbl();
                    if (Double.IsNaN(value))
                        return setError("Fail to convert string to double");
                    pOut = value;
                    return true;
                }
                System.Threading.Thread.Sleep(5);

            }

            // This message is used only if at least one 99.99 line arrived before the time ran
            // out.
            if (bLFdetectionFailed)
                return setError("LF not detected by laser sensor");

            return setError("Failed to read displacement data");

        }

        //데이터 가공 메서드
        private void getSensorValue(string pMsg)
        {
            // Only the field between the first and second comma is kept.
            string[] strValArray = pMsg.Split(',');

            if (strValArray.Length > 1)
                mSensorValue = strValArray[1];
        }

        public string getSensorValue()
        {
            return mSensorValue;
        }

        /// <summary>
        /// Only the first character is removed, so the sign is assumed to be at the start. For
        /// example, "-01.250" gives -1.25. A value with no sign, or one that fails to parse, gives
        /// NaN.
        /// </summary>
        private double getDbl()
        {
            double val = 0.0;
            string strTemp = mSensorValue;

            if (mSensorValue.Contains("+"))
            {
                strTemp = strTemp.Remove(0, 1);
                // InvariantCulture makes '.' the decimal separator, whatever the machine's
                // regional settings.
                if(Double.TryParse(strTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                {
                    return val;
                }
            }
            else if(mSensorValue.Contains("-"))
            {
                strTemp = strTemp.Remove(0, 1);
                if (Double.TryParse(strTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                {
                    return -1 * val;
                }
            }

            return Double.NaN;
        }

        public bool offLaser()
        {
            if (!writeCommand(CLaserSensorCmd.offLaser))
                return false;
            // mIsLaserOn changes only after the write succeeds. The 50 ms pause lets the sensor
            // act before the next command.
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
            // Dividing by 1000 gives the value that is sent. For example, 1250 becomes 1.25, and
            // -12000 becomes 12; the sign is added later.
            double mediate = (double)absVal / 1000;
            string decimalString = mediate.ToString(CultureInfo.InvariantCulture);

            // Splitting on '.' separates the whole and fractional digits. A whole number such as
            // 12 has no '.', so ".000" is supplied. The fraction is not padded, so 1.25 gives
            // ".25".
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

            // Magnitudes below 10 get a leading "0" so the whole part has two digits. For example,
            // 1250 gives "01.25" followed by CR LF. Only magnitudes above 0 and below 100 fill
            // this string.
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
            // The sign comes from pVal itself. Zero skips the formatting above and sends a fixed
            // "+00.000". For example, -12000 gives "SW,00,067,-12.000" with CR LF.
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
            // Stops at the first write that fails and returns false.
            if (!writeCommand(cmd))
                return false;
            // The 100 ms pauses separate the three writes so the sensor handles each one before
            // the next arrives.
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
