/*
 * Drives CKeyence_RS1A against a SensorStandIn on its own port number per test, checking connect
 * and disconnect, the three read forms and the commands that shift the reference and switch the
 * laser. Each expected value follows from the displacement set on SensorStandIn and how it formats
 * its M0 answer.
 */
using System.Globalization;
using DEVICEMANAGER;
using DEVICEMANAGER.Stubs;
using Xunit;

// The drivers wait fixed times for their replies, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeviceManager.Tests
{
    public class KeyenceTests
    {
        [Fact]
        public void ConnectsAndDisconnects()
        {
            using (SensorStandIn sensor = new SensorStandIn(11))
            {
                CKeyence_RS1A device = new CKeyence_RS1A();
                Assert.True(device.connect(new SCommInfo(11)));
                Assert.True(device.isConnected());
                Assert.True(device.disConnect());
                Assert.False(device.isConnected());
            }

            CKeyence_RS1A missing = new CKeyence_RS1A();
            // No SensorStandIn links COM99 here, so the connect is expected to fail with this
            // message.
            Assert.False(missing.connect(new SCommInfo(99)));
            Assert.Equal("Unable to connect", missing.getLastError());
        }

        [Fact]
        public void ReadsInMmMicrometresAndReplyLine()
        {
            using (SensorStandIn sensor = new SensorStandIn(12))
            {
                sensor.Displacement = 1.25;
                CKeyence_RS1A device = new CKeyence_RS1A();
                double mm;
                Assert.False(device.read(out mm));
                // A read before connect must fail with this message.
                Assert.Equal("Displacement sensor not initialized", device.getLastError());

                Assert.True(device.connect(new SCommInfo(12)));
                Assert.True(device.read(out mm));
                Assert.Equal(1.25, mm);
                // SensorStandIn answers M0,+01.250 for 1.25 mm; the test expects getSensorValue to
                // give the part after the comma and the µm read to give 1250.
                Assert.Equal("+01.250", device.getSensorValue());
                int um;
                Assert.True(device.read(out um));
                Assert.Equal(1250, um);
                string line;
                Assert.True(device.read(out line));
                Assert.Equal("M0,+01.250", line);

                // An unasked error line is put on the wire before the next query; the read must
                // still return the measured 1.25 rather than fail on or return that line.
                sensor.Send("ER,M0,01\r");
                Assert.True(device.read(out mm));
                Assert.Equal(1.25, mm);
                device.disConnect();
            }
        }

        [Fact]
        public void WriteShiftsReferenceAndSwitchesLaser()
        {
            using (SensorStandIn sensor = new SensorStandIn(13))
            {
                sensor.Displacement = 1.25;
                // A comma decimal culture must not change the values sent or read.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                CKeyence_RS1A device = new CKeyence_RS1A();
                Assert.True(device.connect(new SCommInfo(13)));
                double mm;

                Assert.True(device.write(CDevManagerConstant.CMD_RESET_REFERENCE));
                Assert.True(device.read(out mm));
                // SensorStandIn's shift target starts at 0, so the reset sets its offset to 0 -
                // 1.25 and the reading becomes 0.000.
                Assert.Equal(0.0, mm);
                Assert.True(device.setShiftTargetVal(-2500));
                Assert.True(device.read(out mm));
                Assert.Equal(-2.5, mm);

                Assert.True(device.write(CDevManagerConstant.CMD_OFF_LASER));
                // With the laser off SensorStandIn answers 99.999, which this driver is expected
                // to refuse.
                Assert.False(device.read(out mm));
                Assert.Equal("LF not detected by laser sensor", device.getLastError());
                Assert.True(device.write(CDevManagerConstant.CMD_ON_LASER));
                Assert.True(device.read(out mm));
                Assert.Equal(-2.5, mm);

                Assert.False(device.write(99));
                device.disConnect();
            }
        }
    }
}
