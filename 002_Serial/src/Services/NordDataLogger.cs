/*
 * Maps the IDataLogger calls onto the NordDataLoggerBase methods for a serial device. The
 * deviceType, selectedBLEDeviceId and bleDeviceId arguments are accepted but never read here; only
 * the port the base class knows is used.
 */
using System.Linq;
using System.Threading.Tasks;
using Prirarel.RalriVex.Win32.USB.Resources;

namespace Prirarel.RalriVex.Win32.USB.Services
{
    /// <summary>
    /// The data logger of a NordBord or ForceFrame on its USB serial port (registered by DeviceModule).
    /// </summary>
    public class NordDataLogger : NordDataLoggerBase, IDataLogger
    {
        public void PauseLogging(string deviceType)
        {
            PauseLoggingBase();
        }

        public void ResumeLogging(int kneeDistanceInCm, NordbordTest.Mode testMode, TestSelection.Mode testSelection, int attachment, string deviceType)
        {
            // These values are stored on the inherited fields before ResumeLoggingBase runs,
            // because that call takes only the distance and the selection.
            this.testMode = testMode;
            iAttachment = attachment;
            ResumeLoggingBase(kneeDistanceInCm, testSelection);
        }

        public void StartLogging(int kneeDistanceInCm, NordbordTest.Mode testMode, TestSelection.Mode testSelection,
            int repetitionDection, int attachment, string deviceType, bool isZeroNow = false)
        {
            // When zeroing is asked for, ZeroCalBase runs before StartLoggingBase, so the zero
            // command comes before the start.
            if (isZeroNow)
            {
                ZeroCalBase();
            }

            StartLoggingBase(kneeDistanceInCm, testMode, testSelection, repetitionDection, attachment);
        }

        public void KeepTestAlive()
        {
            KeepTestAliveBase();
        }

        public void StopLogging(string deviceType)
        {
            StopLoggingBase();
        }

        public void SetSampleRate(string sampleRateFreq = "50Hz", string deviceType = "", string selectedBLEDeviceId = "")
        {
            var packet = SetSampleRateBase(sampleRateFreq);

            // If no open port is found for comPortNumber, the packet is dropped without an error.
            GetOpenPort(comPortNumber)?.Write(packet, 0, packet.Length);
        }

        public void ZeroCal(string deviceType = "")
        {
            ZeroCalBase();
        }

        public Task<bool> GetVersionAndSerialNoAndDeviceType()
        {
            return GetVersionAndSerialNoAndDeviceTypeBase();
        }

        public void SetSerialNo(string serialNumber, string deviceType = "", string bleDeviceId = "")
        {
            // One byte per digit, as the device answers it (AnsSerialNo)
            NordBordCommand.SetSerialNo = DevicePacket.CreateCommandPacket(DeviceCommand.SetSerialNo, serialNumber.Select(c => (byte)(c - '0')).ToArray());
            // The static NordBordCommand.SetSerialNo, which every logger shares, now holds the
            // digits: "1234" gives the payload 01 02 03 04 in a ten-byte packet, and it is
            // replaced before this base call.
            SetSerialNoBase();
        }

        public void FlashPwrLEDON(string deviceType = "")
        {
            FlashPwrLEDONBase();
        }

        public void FlashPwrLEDOFF(string deviceType = "")
        {
            FlashPwrLEDOFFBase();
        }

        public void ClearCalibrationTable(int channel, string deviceType = "")
        {
            ClearCalibrationTableBase(channel);
        }
    }
}
