/*
 * Declares a disposable data logger for a device reached by serial port or BLE. Callers start,
 * pause, resume and stop logging with test settings, and send device commands for zeroing, sample
 * rate, serial number, LED, boot and calibration. Results come back through events for data,
 * repetitions on each side, version, chip ID and calibration.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows.Threading;
using Prirarel.RalriVex.Win32.USB.Events;

namespace Prirarel.RalriVex.Win32.USB.Services
{
    public interface IDataLogger : IDisposable
    {
        void PauseLogging(string deviceType);
        void ResumeLogging(int kneeDistanceInCm, NordbordTest.Mode testMode,
            TestSelection.Mode testSelection, int attachment, string deviceType);
        /// <summary>
        /// Unlike ResumeLogging, starting also takes a repetition value and an isZeroNow flag that
        /// defaults to false.
        /// </summary>
        void StartLogging(int kneeDistanceInCm, NordbordTest.Mode testMode, TestSelection.Mode testSelection,
            int repetitionDection, int attachment, string deviceType, bool isZeroNow = false);
        void KeepTestAlive();

        void StopLogging(string deviceType);
        /// <summary>
        /// Takes the rate as text, defaulting to "50Hz", with device type and BLE id defaulting to
        /// empty strings.
        /// </summary>
        void SetSampleRate(string sampleRateFreq = "50Hz", string deviceType = "", string selectedBLEDeviceId = "");
        void ZeroCal(string deviceType = "");

        /// <summary>
        /// Combines three queries into one awaitable call that yields a single bool.
        /// </summary>
        Task<bool> GetVersionAndSerialNoAndDeviceType();
        void SetSerialNo(string serialNumber, string deviceType = "", string bleDeviceId = "");

        void FlashPwrLEDON(string deviceType = "");
        void FlashPwrLEDOFF(string deviceType = "");
        /// <summary>
        /// Returns a SerialPort for the given port name.
        /// </summary>
        SerialPort GetOpenPort(string port);
        void StartBootMode();
        void GetChipId();
        void Upload();
        void BootNew();
        /// <summary>
        /// Takes the whole firmware image as one byte array and reports the outcome as a bool.
        /// </summary>
        bool UpgradeFirmware(byte[] dataToSend);
        event EventHandler DataReceived;
        event EventHandler LeftRepetitionChanged;
        event EventHandler LeftRepetitionStarted;
        event EventHandler RepetitionChanged;
        event EventHandler RepetitionStarted;
        event EventHandler RightRepetitionChanged;
        event EventHandler RightRepetitionStarted;
        /// <summary>
        /// Only DeviceVersion and CalibrationTableForChannel carry typed arguments; the other
        /// events use plain EventHandler.
        /// </summary>
        event EventHandler<DeviceVersionEventArgs> DeviceVersion;
        event EventHandler ChipID;
        event EventHandler LeftRepetitionSqueezeChanged;
        event EventHandler LeftRepetitionSqueezeStarted;
        event EventHandler RightRepetitionSqueezeChanged;
        event EventHandler RightRepetitionSqueezeStarted;
        event EventHandler CalibrationComplete;
        event EventHandler<CalibrationTable> CalibrationTableForChannel;
        /// <summary>
        /// Port, BLE mode, BLE id and device version are set through separate methods, and the
        /// interface fixes no order for them.
        /// </summary>
        void SetComPortNumber(string port);
        void SetIsBLE(bool isBLE);
        void SetBleDeviceId(string deviceId);
        void SetDeviceVersion(DeviceVersion deviceVersion);
        string GetComPortNumber();
        /// <summary>
        /// Calibration methods take the channel as a byte, but ClearCalibrationTable takes it as an
        /// int.
        /// </summary>
        void AddCalcPointDirect(double calValue, byte channel);
        void CalibrateDevice(int newtons, byte channel, bool isDirect = false);
        void ClearCalibrationTable(int channel, string deviceType = "");
        void GetCalibrationTable(byte channel = 0);
        /// <summary>
        /// Exposes a settable WPF Dispatcher; the interface itself does not say which thread raises
        /// the events.
        /// </summary>
        Dispatcher Dispatcher { get; set; }
    }
}
