/*
 * Exercises CSerialComm directly and then the two drivers side by side. The serial tests write to
 * SensorStandIn and read back up to a carriage return, including a reply split over two sends, and
 * check that a rejected port setting is reported through getLastError; the device tests check a
 * read overload the Panasonic driver does not serve and that two drivers on two ports keep their
 * readings apart.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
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
                // Nothing has been sent yet, so a read is expected to fail with this message.
                Assert.False(port.readPort(ref reply, 0x0D));
                Assert.Equal(" No Data", port.getLastError());

                // SensorStandIn ends lines on CR or LF and skips empty ones, so the LF after the
                // CR gets no second answer.
                Assert.True(port.writeToPort("M0\r\n"));
                Stopwatch stopWatch = Stopwatch.StartNew();
                // The reply arrives after an unknown delay, so the read is retried every 5 ms for
                // up to 2 s.
                while (!port.readPort(ref reply, 0x0D) && stopWatch.ElapsedMilliseconds < 2000)
                    Thread.Sleep(5);
                Assert.Equal("M0,+01.250", reply);

                sensor.Send("M0,+01");
                Thread.Sleep(100);
                // Without the terminator the read must fail; the test then expects the fragment to
                // be joined with the rest once the CR comes.
                Assert.False(port.readPort(ref reply, 0x0D));
                sensor.Send(".500\r");
                Thread.Sleep(100);
                Assert.True(port.readPort(ref reply, 0x0D));
                Assert.Equal("M0,+01.500", reply);
                port.closePort();
            }
        }

        [Fact]
        public void OpenPortKeepsSettingsError()
        {
            // The expected text comes from SerialPort itself, which rejects a baud rate of 0, so
            // the assertion holds whatever the runtime's wording.
            string expected = Assert.Throws<ArgumentOutOfRangeException>(() => new SerialPort().BaudRate = 0).Message;
            CSerialComm port = new CSerialComm();
            Assert.False(port.openPort(new SCommInfo(9, 0, Parity.None, 8, StopBits.One)));
            Assert.Equal(expected, port.getLastError());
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

        [Fact]
        public void EachDriverReadsItsOwnSensor()
        {
            using (SensorStandIn first = new SensorStandIn(32))
            using (SensorStandIn second = new SensorStandIn(33))
            {
                first.Displacement = 1.0;
                // Different displacements on the two ports make a reading from the wrong sensor
                // show up as a wrong value.
                second.Displacement = 2.0;
                CKeyence_RS1A keyence = new CKeyence_RS1A();
                Assert.True(keyence.connect(new SCommInfo(32)));
                CPanasonic_HLG1 panasonic = new CPanasonic_HLG1();
                Assert.True(panasonic.connect(new SCommInfo(33)));

                double mm;
                Assert.True(keyence.read(out mm));
                Assert.Equal(1.0, mm);
                int um;
                Assert.True(panasonic.read(out um));
                Assert.Equal(2000, um);
                keyence.disConnect();
                panasonic.disConnect();
            }
        }
    }
}
