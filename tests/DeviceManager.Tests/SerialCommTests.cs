using System.Diagnostics;
using System.Threading;
using DEVICEMANAGER;
using DEVICEMANAGER.Stubs;
using Xunit;

namespace DeviceManager.Tests
{
    public class SerialCommTests
    {
        [Fact]
        public void WritesToSensorAndReadsReplyUpToTerminator()
        {
            using (SensorStandIn sensor = new SensorStandIn(21))
            {
                sensor.Displacement = 1.25;
                CSerialComm port = new CSerialComm();
                Assert.True(port.openPort(new SCommInfo(21)));
                string reply = "";
                Assert.False(port.readPort(ref reply, 0x0D));
                Assert.Equal(" No Data", port.getLastError());

                Assert.True(port.writeToPort("M0\r\n"));
                Stopwatch stopWatch = Stopwatch.StartNew();
                while (!port.readPort(ref reply, 0x0D) && stopWatch.ElapsedMilliseconds < 2000)
                    Thread.Sleep(5);
                Assert.Equal("M0,+01.250", reply);
                port.closePort();
            }
        }
    }

    public class DeviceTests
    {
        [Fact]
        public void OperationNotOverriddenFails()
        {
            using (SensorStandIn sensor = new SensorStandIn(31))
            {
                CPanasonic_HLG1 device = new CPanasonic_HLG1();
                Assert.True(device.connect(new SCommInfo(31)));
                double mm;
                Assert.False(device.read(out mm));
                Assert.Equal(0.0, mm);
                device.disConnect();
            }
        }
    }
}
