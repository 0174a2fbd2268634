/*
 * Checks CPanasonic_HLG1 against SensorStandIn's %01#RMD** answers, whose value is the
 * displacement times 10000 as a signed seven-digit number: readings in µm, rejection of malformed
 * replies, and the shift and laser commands.
 */
using DEVICEMANAGER;
using DEVICEMANAGER.Stubs;
using Xunit;

namespace DeviceManager.Tests
{
    public class PanasonicTests
    {
        [Fact]
        public void ReadsEachQuerysOwnAnswerInMicrometres()
        {
            using (SensorStandIn sensor = new SensorStandIn(41))
            {
                sensor.Displacement = 2.0;
                CPanasonic_HLG1 device = new CPanasonic_HLG1();
                Assert.True(device.connect(new SCommInfo(41)));
                int um;
                Assert.True(device.read(out um));
                Assert.Equal(2000, um);

                // Changing the displacement between reads shows each read takes the answer to its
                // own query, not an earlier one.
                sensor.Displacement = 3.0;
                Assert.True(device.read(out um));
                Assert.Equal(3000, um);
                Assert.Equal("+003000", device.getSensorValue());
                device.disConnect();
            }
        }

        [Theory]
        [InlineData("%01$RMD+002000*", "Wrong data length")]
        [InlineData("%01$RMD+abcdefg**", "Fail to convert string to int")]
        public void ReadRejectsMalformedReply(string pReply, string pError)
        {
            using (SensorStandIn sensor = new SensorStandIn(42))
            {
                CPanasonic_HLG1 device = new CPanasonic_HLG1();
                Assert.True(device.connect(new SCommInfo(42)));
                // The malformed reply is sent before any query, so it is the first line the read
                // finds; one case is short, the other has letters where digits go.
                sensor.Send(pReply + "\r");
                int um;
                Assert.False(device.read(out um));
                Assert.Equal(pError, device.getLastError());
                device.disConnect();
            }
        }

        [Fact]
        public void ShiftsTargetAndSwitchesLaser()
        {
            using (SensorStandIn sensor = new SensorStandIn(43))
            {
                sensor.Displacement = 2.0;
                CPanasonic_HLG1 device = new CPanasonic_HLG1();
                Assert.True(device.connect(new SCommInfo(43)));
                int um;
                Assert.True(device.setShiftTargetVal(1500));
                Assert.True(device.read(out um));
                // SensorStandIn sets its offset to 1.5 - 2.0, so the reading is 1.5 mm, or 1500
                // µm.
                Assert.Equal(1500, um);

                Assert.True(device.offLaser());
                Assert.True(device.read(out um));
                // Unlike the Keyence driver, this one passes the laser-off reading of 99.999 mm
                // through as 99999 µm.
                Assert.Equal(99999, um);
                Assert.True(device.onLaser());
                Assert.True(device.read(out um));
                Assert.Equal(1500, um);
                device.disConnect();
            }
        }
    }
}
