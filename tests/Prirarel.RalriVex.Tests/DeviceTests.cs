/*
 * Drives the data logger against a simulated device on a pseudo-terminal and checks what comes
 * back: the version handshake, live force samples with a repetition, a torque peak in Dyno mode,
 * and the refusal of a corrupted packet. Each test calls Connect first, which builds the simulated
 * device and a container with DeviceModule's registrations and points the logger at the device's
 * port. Dispose later uses those two fields to close the port and release the device. Events are
 * collected into concurrent queues or task sources because the logger raises them off the test
 * thread.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Unity;
using Prirarel.RalriVex.DeviceStandIn;
using Prirarel.RalriVex.Win32.USB;
using Prirarel.RalriVex.Win32.USB.Modules;
using Prirarel.RalriVex.Win32.USB.Services;
using Xunit;

namespace Prirarel.RalriVex.Tests
{
    // The data logger, as DeviceModule registers it, against the stand-in device on its pseudo-terminal
    public sealed class DeviceTests : IDisposable
    {
        /// <summary>
        /// Upper bound on waiting for a repetition; WaitAsync throws a TimeoutException if no
        /// repetition event arrives in time.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private StandInDevice device;
        private IDataLogger logger;

        /// <summary>
        /// Must run before anything else in a test, because it fills the device and logger fields
        /// that Dispose relies on.
        /// </summary>
        private IDataLogger Connect(bool forceFrame, string serialNumber = "1234", int attachmentType = 1)
        {
            device = new StandInDevice(forceFrame, serialNumber, attachmentType);
            var container = new UnityContainerExtension();
            new DeviceModule().RegisterTypes(container);
            logger = container.Resolve<IDataLogger>();
            logger.SetComPortNumber(device.PortName);
            return logger;
        }

        public void Dispose()
        {
            // Closes the port through the logger's record of it by name before the simulated
            // device goes away.
            logger?.GetOpenPort(device.PortName).Close();
            device?.Dispose();
        }

        [Theory]
        [InlineData(false, "NORD", "1234", null)]
        [InlineData(true, "GBAR", "5678", 2)]
        public async Task Handshake_reports_the_device_its_serial_number_and_attachment(bool forceFrame, string kind, string serialNumber, int? attachmentType)
        {
            var answers = new ConcurrentQueue<DeviceVersionEventArgs>();
            // The theory passes null as "no attachment expected", but the simulated device is
            // given 0 in that case.
            Connect(forceFrame, serialNumber, attachmentType ?? 0).DeviceVersion += (sender, e) => answers.Enqueue(e);

            Assert.True(await logger.GetVersionAndSerialNoAndDeviceType());
            // Serial number and attachment type can arrive in separate answers, so it waits for
            // each; the attachment is waited for only when one is expected.
            await TestHost.Until(() => answers.Any(a => a.SerialNumber != null) && (attachmentType == null || answers.Any(a => a.AttachmentType != null)));
            Assert.StartsWith(kind, answers.First().Version);
            Assert.Equal(serialNumber, answers.Single(a => a.SerialNumber != null).SerialNumber);
            // For the null row, SingleOrDefault gives null, so the test also requires that no
            // answer carries an attachment type.
            Assert.Equal(attachmentType, answers.SingleOrDefault(a => a.AttachmentType != null)?.AttachmentType);
        }

        [Fact]
        public async Task Started_test_delivers_left_and_right_forces_and_a_repetition()
        {
            var samples = new ConcurrentQueue<NordBordData>();
            var repetition = new TaskCompletionSource<RepsLists>();
            // Each DataReceived event carries a list of samples; every one is queued so the final
            // check can search all of them.
            Connect(false).DataReceived += (sender, e) => ((NordBordData)e).OutputList.ForEach(samples.Enqueue);
            // TrySetResult keeps only the first repetition; later events are ignored.
            logger.RepetitionChanged += (sender, e) => repetition.TrySetResult((RepsLists)e);

            logger.SetSampleRate("100Hz");
            logger.StartLogging(0, NordbordTest.ToEnum("Nordic"), TestSelection.Mode.Manual, 100, AttachmentTypeEnum.BarOnly, "USB");
            // Single asserts that the first repetition event holds exactly one repetition.
            var rep = (await repetition.Task.WaitAsync(Timeout)).RepsList.Single();
            logger.StopLogging("USB");

            Assert.InRange(rep.Left, 290, 300);
            Assert.InRange(rep.Right, 270, 280);
            Assert.Contains(samples, s => s.LeftInner > 0 && s.RightInner > 0 && s.LeftLegTorque > 0);
        }

        [Fact]
        public async Task Dyno_repetition_peak_is_the_torque_of_the_pulling_force()
        {
            var repetition = new TaskCompletionSource<RepsLists>();
            Connect(true).LeftRepetitionChanged += (sender, e) => repetition.TrySetResult((RepsLists)e);

            logger.SetSampleRate("100Hz");
            logger.StartLogging(0, NordbordTest.ToEnum("Dyno"), TestSelection.Mode.Manual, 100, AttachmentTypeEnum.BarOnly, "USB");
            var rep = (await repetition.Task.WaitAsync(Timeout)).RepsList.Single();
            logger.StopLogging("USB");

            // the stand-in ForceFrame pulls 300 N on the left inner channel, 0.2835 m from the knee at distance 0
            Assert.InRange(rep.Left, 82, 85.1);
        }

        [Fact]
        public void Packet_with_a_wrong_checksum_is_refused()
        {
            var packet = DevicePacket.CreateCommandPacket(DeviceCommand.AnsSerialNo, 1, 2);
            // A packet built as a command parses back as a response at offset 0 and yields the
            // same two data bytes.
            Assert.Equal(new byte[] { 1, 2 }, DeviceResponse.FromReponsePacket(packet, 0).Data);

            // Changes one byte after the packet is built, so its contents no longer agree with the
            // checksum computed at creation.
            packet[6]++;
            Assert.Throws<DevicePacketException>(() => DeviceResponse.FromReponsePacket(packet, 0));
        }
    }
}
