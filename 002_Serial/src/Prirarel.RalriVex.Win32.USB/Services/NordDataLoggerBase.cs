using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Serilog;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Win32.USB.Resources;
using Prirarel.RalriVex.Win32.USB.Utils;

namespace Prirarel.RalriVex.Win32.USB.Services
{
    /// <summary>
    /// NordBord Datalogger class that connects to NordBord via comport
    /// </summary>
    public abstract class NordDataLoggerBase : IDisposable
    {
        private const char STX = '\x02';
        private const char ETX = '\x03';

        /// <summary>
        /// Two-state flag kept per tracked channel: a channel enters InRepetition when its force
        /// crosses RepetitionDetection and returns to NotInRepetition when the force falls back to
        /// half of that threshold.
        /// </summary>
        public enum RepetitionState
        {
            InRepetition,
            NotInRepetition
        }

        /// <summary>
        /// Progress of the version/serial/attachment handshake: the request senders set Version,
        /// Serial or Attachment, reply parsing sets Done or Error, and the polling loop sets
        /// Timeout when it gives up.
        /// </summary>
        private enum VersionStateEnum
        {
            None,
            Version,
            Serial,
            Attachment,
            Error,
            Timeout,
            Done,
        }

        /// <summary>
        /// Derived from the version reply text: GroinBar when it contains "GBAR", NordBord when it
        /// contains "NORD", Unknown for blank or other text; Unknown makes the polling loop return
        /// false at once.
        /// </summary>
        private enum VersionTypeEnum
        {
            None,
            NordBord,
            GroinBar,
            Unknown,
        }

        public delegate void DeviceConnectionUpdatedHandler(bool isConnected);

        internal delegate void SerialDataReceivedEventHandlerDelegate
            (object sender, SerialDataReceivedEventArgs e);

        internal delegate void SerialPinChangedEventHandlerDelegate
            (object sender, SerialPinChangedEventArgs e);

        /// <summary>
        /// Selects the hip-mode force mapping in ParseNordBordData: 0 averages the two inner
        /// channels, 1 keeps them separate and negates the outer ones, and any other value leaves
        /// every derived force at zero.
        /// </summary>
        public int iAttachment = 0;
        public string bleDeviceId;
        /// <summary>
        /// Sequence numbers stamped onto HIP_ABAD repetitions; each side's counter advances on
        /// every close of that side's pull, outer-pull or squeeze channel and is not reset by
        /// StartLoggingBase, so numbering continues across tests on the same instance.
        /// </summary>
        protected int iLRepSequenceNumber = 0, iRRepSequenceNumber = 0;
        /// <summary>
        /// Cleared by GetChipId and set once a reply longer than 30 bytes has been passed to
        /// GetChipID; while it is false, shorter replies make the receive handler resend the chip
        /// ID request.
        /// </summary>
        protected bool IsChipIdValid;
        public bool isBLE;
        /// <summary>
        /// Read once per instance from application settings; Convert.ToBoolean gives false when the
        /// key is missing (null) but throws for text that is not a boolean, which would fail
        /// construction. When true, logging uses the two-channel layout and the plain start
        /// command.
        /// </summary>
        public bool isOldDevice = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["IsOldDevice"]);
        /// <summary>
        /// Chooses between the two knee-bar start commands (with or without negative readings) in
        /// the private StartLoggingBase; it has no effect on the old-device or force-frame paths.
        /// </summary>
        public bool isNegativeReading = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["IsNegativeReading"]);
        /// <summary>
        /// Time stamp in seconds of the last sample; advanced by timeIncrement for every decoded
        /// sample and reset to zero by StartLoggingBase, StopLoggingBase, ZeroCalBase and by a
        /// failure inside ParseNordBordData.
        /// </summary>
        protected double dataIndex;
        public string samplingFreq = string.Empty;
        /// <summary>
        /// Seconds between samples; SetSampleRateBase sets it from the chosen rate,
        /// ParseNordBordData adds it per sample, and newer force frames receive 1/timeIncrement as
        /// their sample rate. The 0.020 default matches the 50 Hz fallback.
        /// </summary>
        public double timeIncrement = 0.020;
        /// <summary>
        /// Built by the private StartLoggingBase to match the mode it requests and cleared by
        /// StopLoggingBase; while it is null, ResponsesToSamples returns null, so incoming
        /// measurement data is dropped without raising DataReceived.
        /// </summary>
        private SampleStreamDecoder measureSampleDecoder;

        /// <summary>
        /// Each instance gets a fresh GUID string, which GetOpenPort passes to
        /// DeviceHandler.GetCurrentPort together with the port name and the receive callback.
        /// </summary>
        protected NordDataLoggerBase()
        {
            id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Assigning the caller's handler replaces any existing subscribers, then the internal
        /// handler is added after it, so the caller sees each version event before deviceVersion is
        /// updated from it.
        /// </summary>
        protected NordDataLoggerBase(int repetitionDetection, EventHandler<DeviceVersionEventArgs> onDeviceVersion)
            : this()
        {
            RepetitionDetection = repetitionDetection;
            DeviceVersion = onDeviceVersion;
            DeviceVersion += NordDataLoggerBase_DeviceVersion;
        }

        /// <summary>
        /// Only events whose args carry a non-null DeviceVersion update the stored version; the
        /// private StartLoggingBase reads it to decide which force-frame start path to take.
        /// </summary>
        private void NordDataLoggerBase_DeviceVersion(object sender, DeviceVersionEventArgs e)
        {
            if (e.DeviceVersion != null)
                SetDeviceVersion(e.DeviceVersion);
        }

        /// <summary>
        /// Force threshold, in the units of the derived inner and outer forces, that opens a
        /// repetition; integer half of it closes one, and zero or a negative value turns repetition
        /// detection off entirely.
        /// </summary>
        public int RepetitionDetection { get; set; }

        protected string id { get; set; }

        /// <summary>
        /// Null means no port has been assigned; most command methods then return without writing
        /// anything.
        /// </summary>
        protected string comPortNumber { get; set; }

        /// <summary>
        /// Firmware information used to pick the force-frame start sequence; when it is null the
        /// firmware is treated as VersionNumber.Zero.
        /// </summary>
        protected DeviceVersion deviceVersion { get; set; }

        public event EventHandler LeftRepetitionSqueezeChanged;

        public event EventHandler LeftRepetitionSqueezeStarted;

        public event EventHandler RightRepetitionSqueezeChanged;

        public event EventHandler RightRepetitionSqueezeStarted;

        /// <summary>
        /// Raised once per parsed receive buffer, carrying the whole batch of processed samples in
        /// OutputList rather than one event per sample.
        /// </summary>
        public event EventHandler DataReceived;

        public event EventHandler LeftRepetitionChanged;

        public event EventHandler LeftRepetitionStarted;

        public event EventHandler RepetitionChanged;

        public event EventHandler RepetitionStarted;

        public event EventHandler RightRepetitionChanged;

        public event EventHandler RightRepetitionStarted;

        /// <summary>
        /// One event per handshake reply, carrying either the version text, the serial number or
        /// the attachment type together with the port name and BLE device id.
        /// </summary>
        public event EventHandler<DeviceVersionEventArgs> DeviceVersion;

        public event EventHandler ChipID;

        public event EventHandler CalibrationComplete;

        /// <summary>
        /// Raised once per channel after its calibration table reply is parsed;
        /// ParseCalTableResults then requests the next channel up to 3.
        /// </summary>
        public event EventHandler<CalibrationTable> CalibrationTableForChannel;

        public void SetComPortNumber(string port)
        {
            comPortNumber = port;
        }

        public void SetIsBLE(bool isBLE) => this.isBLE = isBLE;

        public void SetBleDeviceId(string deviceId) => bleDeviceId = deviceId;

        public string GetComPortNumber()
        {
            return comPortNumber;
        }

        public void SetDeviceVersion(DeviceVersion deviceVersion)
        {
            this.deviceVersion = deviceVersion;
        }

        /// <summary>
        /// Last command code sent; OnSerialDataReceived picks the parser for whatever bytes arrive
        /// next from this value, so every sender must store a code that the dispatch switch maps to
        /// the right parser, and codes with no case make incoming bytes be read and discarded.
        /// </summary>
        private byte currentCommand { get; set; }

        /// <summary>
        /// Used in the torque factor of ParseNordBordData; torque is computed only while this is 30
        /// or less.
        /// </summary>
        public int kneeDistance { get; set; }

        /// <summary>
        /// Channel whose calibration table is awaited; ParseCalTableResults labels the parsed table
        /// with it and then increments it while it is below 3, so a request starting at channel 0
        /// walks through 0, 1, 2 and 3.
        /// </summary>
        private int ChannelRequestedNumber { get; set; }

        /// <summary>
        /// Written both by the request senders and by reply parsing in the receive callback, and
        /// read by the async polling loop in GetVersionAndSerialNoAndDeviceTypeBase.
        /// </summary>
        private VersionStateEnum VersionState { get; set; }

        private VersionTypeEnum VersionType { get; set; }

        public NordbordTest.Mode testMode { get; set; }

        public TestSelection.Mode testSelection { get; set; }

        /// <summary>
        /// LeftLeg and RightLeg track pulls on the inner forces, the ...1 variants pulls on the
        /// outer forces, the Squeeze variants negative crossings of the same forces, and BothLegs
        /// the combined repetition of the Nordic mode.
        /// </summary>
        protected RepetitionState LeftLeg
        {
            get { return leftLeg; }
            set { leftLeg = value; }
        }

        protected RepetitionState RightLeg
        {
            get { return rightLeg; }
            set { rightLeg = value; }
        }

        protected RepetitionState LeftLeg1
        {
            get { return leftLeg1; }
            set { leftLeg1 = value; }
        }

        protected RepetitionState RightLeg1
        {
            get { return rightLeg1; }
            set { rightLeg1 = value; }
        }

        protected RepetitionState LeftLegSqueeze
        {
            get { return leftLegSqueeze; }
            set { leftLegSqueeze = value; }
        }

        protected RepetitionState RightLegSqueeze
        {
            get { return rightLegSqueeze; }
            set { rightLegSqueeze = value; }
        }

        protected RepetitionState LeftLegSqueeze1
        {
            get { return leftLegSqueeze1; }
            set { leftLegSqueeze1 = value; }
        }

        protected RepetitionState RightLegSqueeze1
        {
            get { return rightLegSqueeze1; }
            set { rightLegSqueeze1 = value; }
        }

        protected RepetitionState BothLegs
        {
            get { return bothLegs; }
            set { bothLegs = value; }
        }

        /// <summary>
        /// Sample buffers for the open repetitions; each is replaced by a new instance when a
        /// repetition starts, and every later sample is appended until the next start, so a close
        /// computes its peak over the samples gathered since its own start.
        /// </summary>
        protected Repetition currentRepetition = new Repetition();
        protected Repetition currentLeftRepetition = new Repetition();
        protected Repetition currentRightRepetition = new Repetition();
        /// <summary>
        /// Completed repetitions per side and kind; the list objects themselves are handed to
        /// subscribers in the changed events, so a subscriber's reference keeps growing until
        /// StartLoggingBase swaps in new lists.
        /// </summary>
        protected List<RepsList> repsList = new List<RepsList>();
        protected List<RepsList> leftRepsList = new List<RepsList>();
        protected List<RepsList> rightRepsList = new List<RepsList>();
        protected List<RepsList> leftRepsSqueezeList = new List<RepsList>();
        protected List<RepsList> rightRepsSqueezeList = new List<RepsList>();
        protected RepetitionState leftLeg = RepetitionState.NotInRepetition;
        protected RepetitionState rightLeg = RepetitionState.NotInRepetition;
        protected RepetitionState leftLeg1 = RepetitionState.NotInRepetition;
        protected RepetitionState rightLeg1 = RepetitionState.NotInRepetition;
        protected RepetitionState leftLegSqueeze = RepetitionState.NotInRepetition;
        protected RepetitionState rightLegSqueeze = RepetitionState.NotInRepetition;
        protected RepetitionState leftLegSqueeze1 = RepetitionState.NotInRepetition;
        protected RepetitionState rightLegSqueeze1 = RepetitionState.NotInRepetition;
        protected RepetitionState bothLegs = RepetitionState.NotInRepetition;
        /// <summary>
        /// When set, the four side-specific changed events are posted with BeginInvoke at DataBind
        /// priority to this dispatcher's thread; the started events, the Nordic changed event and
        /// DataReceived still fire on the calling thread.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Each command looks the port up again through DeviceHandler by name, passing
        /// OnSerialDataReceived and this instance's id; the returned port is what commands write to
        /// and what the receive handler reads from.
        /// </summary>
        public SerialPort GetOpenPort(string portNumber)
        {
            return DeviceHandler.GetCurrentPort(OnSerialDataReceived, portNumber, id);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Function gets fired whenever data received from NordBord via Serial Port
        /// </summary>
        protected virtual void OnDataReceived(NordBordData e)
        {
            // Raised synchronously on the thread that parsed the buffer; no dispatcher marshalling
            // is applied here.
            DataReceived?.Invoke(this, e);
        }

        protected virtual void OnLeftRepetitionChanged(RepsLists e)
        {
            // BeginInvoke returns immediately, so a handler may run after further repetitions have
            // been added, and it reads the shared list as it is at that later moment rather than
            // at the time of the event.
            if (Dispatcher != null)
            {
                Dispatcher.BeginInvoke(new Action(() => LeftRepetitionChanged?.Invoke(this, e)), DispatcherPriority.DataBind);
            }
            else
            {
                LeftRepetitionChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Started events are raised directly even when a Dispatcher is set, so their handlers run
        /// on the parsing thread.
        /// </summary>
        protected virtual void OnLeftRepetitionStarted(Repetitions e)
        {
            LeftRepetitionStarted?.Invoke(this, e);
        }

        protected virtual void OnLeftRepetitionSqueezeChanged(RepsLists e)
        {
            if (Dispatcher != null)
                Dispatcher.BeginInvoke(new Action(() => LeftRepetitionSqueezeChanged?.Invoke(this, e)), DispatcherPriority.DataBind);
            else
                LeftRepetitionSqueezeChanged?.Invoke(this, e);
        }

        protected virtual void OnLeftRepetitionSqueezeStarted(Repetitions e)
        {
            LeftRepetitionSqueezeStarted?.Invoke(this, e);
        }

        protected virtual void OnRightRepetitionSqueezeChanged(RepsLists e)
        {
            if (Dispatcher != null)
                Dispatcher.BeginInvoke(new Action(() => RightRepetitionSqueezeChanged?.Invoke(this, e)), DispatcherPriority.DataBind);
            else
                RightRepetitionSqueezeChanged?.Invoke(this, e);
        }

        protected virtual void OnRightRepetitionSqueezeStarted(Repetitions e)
        {
            RightRepetitionSqueezeStarted?.Invoke(this, e);
        }

        /// <summary>
        /// Used only by the Nordic mode; unlike the left and right variants it is never posted to
        /// the Dispatcher.
        /// </summary>
        protected virtual void OnRepetitionChanged(RepsLists e)
        {
            RepetitionChanged?.Invoke(this, e);
        }

        protected virtual void OnRepetitionStarted(Repetitions e)
        {
            RepetitionStarted?.Invoke(this, e);
        }

        protected virtual void OnRightRepetitionChanged(RepsLists e)
        {
            if (Dispatcher != null)
            {
                Dispatcher.BeginInvoke(new Action(() => RightRepetitionChanged?.Invoke(this, e)), DispatcherPriority.DataBind);
            }
            else
            {
                RightRepetitionChanged?.Invoke(this, e);
            }
        }

        protected virtual void OnRightRepetitionStarted(Repetitions e)
        {
            RightRepetitionStarted?.Invoke(this, e);
        }

        protected virtual void OnDeviceVersion(DeviceVersionEventArgs e)
        {
            DeviceVersion?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the same DeviceVersion event as OnDeviceVersion, so subscribers tell a
        /// serial-number update from a version update only by which properties of the args are
        /// filled.
        /// </summary>
        protected virtual void OnDeviceSerialNo(DeviceVersionEventArgs e)
        {
            DeviceVersion?.Invoke(this, e);
        }

        /// <summary>
        /// The UpgradeFirmware object is passed as the event args of the non-generic ChipID event;
        /// subscribers must cast it to read ChipID.
        /// </summary>
        protected virtual void OnChipID(UpgradeFirmware e)
        {
            ChipID?.Invoke(this, e);
        }

        /// <summary>
        /// Converts each char to one byte; Convert.ToByte(char) throws OverflowException for
        /// characters above 255. Example: "AB" becomes {65, 66}.
        /// </summary>
        protected static byte[] GetBytes(string str)
        {
            return str.ToCharArray().Select(Convert.ToByte).ToArray();
        }

        /// <summary>
        /// Acts only on a port that is still open: pending input and output are discarded before
        /// the port is released, and any exception is rethrown to the caller.
        /// </summary>
        public void PortClose(SerialPort comPort)
        {
            try
            {
                if (comPort != null && comPort.IsOpen)
                {
                    comPort.DiscardInBuffer();
                    comPort.DiscardOutBuffer();
                    comPort.Dispose();
                    comPort.Close();
                    comPort.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads one packet at offset, assuming a 4-byte header whose byte 3 is the payload length,
        /// then the payload, then 2 trailer bytes. It returns null and leaves offset unchanged when
        /// the rest of the buffer cannot hold the whole packet. Example: with a 20-byte buffer,
        /// offset 0 and buffer[3] = 8, the packet length is 14, the response is decoded and offset
        /// becomes 14.
        /// </summary>
        private DeviceResponse ReadPacket(byte[] buffer, ref int offset)
        {
            int length = buffer.Length;

            try
            {
                // At least five bytes must remain from offset, because byte offset+3 is read and
                // the test uses >=; a shorter tail counts as an incomplete packet.
                if (offset + 4 >= length)
                {
                    return null;
                }

                int payloadLength = buffer[offset + 3];

                const int headerLength = 4;
                const int trailerLength = 2;

                int packetLength = headerLength + payloadLength + trailerLength;

                if (offset + packetLength > length)
                {
                    return null;
                }

                // Decoding is delegated to DeviceResponse.FromReponsePacket at the current offset;
                // any exception it throws is handled by the catch below.
                DeviceResponse response = DeviceResponse.FromReponsePacket(buffer, offset);

                offset += packetLength;

                return response;
            }
            catch (Exception ex)
            {
                // Moving offset to the end makes the next ReadPacket call return null, so
                // ReadPackets stops instead of retrying the same broken bytes.
                offset = length;
                Log.Debug(ex, "{Action} swallowed an exception", "NordBordDataLogger.ReadPacket");
                return null;
            }
        }

        /// <summary>
        /// Reads consecutive packets from the start of one receive buffer until a packet is
        /// incomplete; bytes of a packet split across two serial reads are not carried over to the
        /// next buffer. Returns null instead of an empty list when nothing was read, and every
        /// caller tests for that null.
        /// </summary>
        private IList<DeviceResponse> ReadPackets(byte[] buffer)
        {
            try
            {
                int offset = 0;
                List<DeviceResponse> responses = new List<DeviceResponse>();

                // Try to read a packet at the current offset.  Keep going 
                // until we reach the end of the buffer.

                DeviceResponse response = ReadPacket(buffer, ref offset);

                while (response != null)
                {
                    responses.Add(response);

                    response = ReadPacket(buffer, ref offset);
                }

                // Callers treat null as "no packets", so an empty list is never returned.
                return responses.Count == 0 ? null : responses;
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "{Action} swallowed an exception", "NordBordDataLogger.ReadPackets");
                return null;
            }
        }

        /// <summary>
        /// Returns null for a missing decoder or response, for ACK packets and for decoder
        /// failures, so one bad packet does not abort the whole batch.
        /// </summary>
        private DeviceSample DecodeSample(SampleStreamDecoder decoder, DeviceResponse response)
        {
            try
            {
                if (decoder == null || response == null)
                {
                    return null;
                }

                // Ignore anything that is not data - for example, at the 
                // start of a download there may be an ACK packet in the 
                // buffer which the decoder does not understand.

                if (response.DataType == DeviceCommand.Ack)
                {
                    return null;
                }

                return decoder.DeviceResponseToSample(response);
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "{Action} swallowed an exception", "NordBordDataLogger.DecodeSample");
                return null;
            }
        }

        /// <summary>
        /// Uses the decoder read once into a local, so a batch already in progress keeps decoding
        /// with it even if StopLoggingBase clears the field meanwhile. Returns null when there is
        /// no decoder or no packet decodes to a sample.
        /// </summary>
        private DeviceSample[] ResponsesToSamples(IEnumerable<DeviceResponse> responses)
        {
            try
            {
                if (responses == null)
                {
                    return null;
                }

                // Captured once so every packet in the batch is decoded by the same decoder
                // instance.
                var decoder = measureSampleDecoder;

                if (decoder == null)
                {
                    return null;
                }

                var samples = responses
                    .Select(response => DecodeSample(decoder, response))
                    .Where(s => s != null)
                    .ToArray();

                return samples.Length == 0 ? null : samples;
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "{Action} swallowed an exception", "NordBordDataLogger.ResponsesToSamples");
                return null;
            }
        }

        /// <summary>
        /// Turns one receive buffer into one DataReceived event: each decoded sample gets a time
        /// stamp, is mapped to inner and outer forces by device layout and test mode, optionally
        /// gets torque, passes through CalculateRepDetection, and is added to the batch.
        /// </summary>
        protected void ParseNordBordData(byte[] inputData)
        {
            var packets = ReadPackets(inputData);

            if (packets == null)
            {
                return;
            }

            DeviceSample[] samples = ResponsesToSamples(packets);

            if (samples == null)
            {
                return;
            }

            var outputList = new List<NordBordData>();

            try
            {
                // DYNO uses the same four-channel layout as HIP_ABAD but gets its own inner-force
                // and torque rules further down.
                bool dynoMode = testMode == NordbordTest.Mode.DYNO;
                bool hipMode = testMode == NordbordTest.Mode.HIP_ABAD || dynoMode;

                foreach (var sample in samples)
                {
                    // Time advances before the sample is stamped, so at 50 Hz the first sample
                    // after a start gets Time 0.020, not 0.
                    dataIndex += timeIncrement;

                    double kneeL = 0.0;
                    double kneeR = 0.0;

                    double hipLOuter = 0.0;
                    double hipROuter = 0.0;

                    // Old devices report two channels; the same two values fill both the knee and
                    // hip variables, and the hip ones are only used in hip mode with attachment 1.
                    if (isOldDevice)
                    {
                        kneeL = sample.Force[0];
                        kneeR = sample.Force[1];
                        hipLOuter = kneeL;
                        hipROuter = kneeR;
                    }
                    else if (hipMode)
                    {
                        // Four-channel layout: channels 0 and 3 are the outer forces, channels 1
                        // and 2 the inner ones.
                        hipLOuter = sample.Force[0];
                        kneeL = sample.Force[1];
                        kneeR = sample.Force[2];
                        hipROuter = sample.Force[3];
                    }
                    else /* kneeMode */
                    {
                        kneeL = sample.Force[0];
                        kneeR = sample.Force[1];
                    }

                    NordBordData nordBordData = new NordBordData
                    {
                        Time = dataIndex
                    };

                    double kneeLInner = 0.0;
                    double kneeRInner = 0.0;

                    double hipLInner = 0.0;
                    double hipRInner = 0.0;

                    // Only negative readings count in DYNO, sign-flipped: kneeL of -120 gives a
                    // left inner force of 120, while kneeL of 50 gives 0.
                    if (dynoMode)
                    {
                        if (kneeL < 0.0)
                        {
                            kneeLInner = 0.0 - kneeL;
                        }

                        if (kneeR < 0.0)
                        {
                            kneeRInner = 0.0 - kneeR;
                        }
                    }
                    else if (hipMode)
                    {
                        // Both inner outputs get the mean of the two inner channels, for example
                        // 100 and 60 give 80 each; the outer outputs stay zero.
                        if (iAttachment == 0) // Hip_Abd
                        {
                            kneeLInner = (kneeL + kneeR) / 2.0;
                            kneeRInner = (kneeL + kneeR) / 2.0;
                        }
                        else if (iAttachment == 1) // Hip ADD
                        {
                            // Inner forces pass through unchanged and the outer forces are
                            // negated, so an outer reading of -40 becomes 40.
                            kneeLInner = kneeL;
                            kneeRInner = kneeR;
                            hipLInner = 0.0 - hipLOuter;
                            hipRInner = 0.0 - hipROuter;
                        }
                    }
                    else /* kneeMode */
                    {
                        kneeLInner = kneeL;
                        kneeRInner = kneeR;
                    }

                    nordBordData.LeftInner = kneeLInner;
                    nordBordData.RightInner = kneeRInner;

                    // The Outer fields take the derived hip values, which are non-zero only in hip
                    // mode with attachment 1.
                    nordBordData.LeftOuter = hipLInner;
                    nordBordData.RightOuter = hipRInner;

                    // Torque is computed for knee modes and DYNO only, from the per-side inner
                    // force before DYNO averaging; HIP_ABAD leaves it at its default. Example:
                    // kneeDistance 20 and inner force 300 give 300 × ((0.20 + 0.315) × 0.9) = 300
                    // × 0.4635 = 139.05. Distances above 30 leave torque at its default as well.
                    if ((!hipMode || dynoMode) && kneeDistance <= 30)
                    {
                        nordBordData.LeftLegTorque = kneeLInner * ((Convert.ToDouble(kneeDistance) / Convert.ToDouble(100) + 0.315) * 0.9);
                        nordBordData.RightLegTorque = kneeRInner * ((Convert.ToDouble(kneeDistance) / Convert.ToDouble(100) + 0.315) * 0.9);
                    }

                    // CalculateRepDetection returns the same object; in DYNO both inner values
                    // come back replaced by their average, and when detection is enabled its
                    // RepetitionNumber has been set from the open repetition.
                    var repInfo = CalculateRepDetection(nordBordData);

                    repInfo.RepetitionNumber = nordBordData.RepetitionNumber;

                    outputList.Add(repInfo);
                }
            }
            catch (Exception ex)
            {
                // Samples already added to the batch are kept; a blank NordBordData is appended
                // and the clock restarts at zero, so subscribers see Time jump back.
                Log.Debug(ex, "{Action} swallowed an exception", "NordBordDataLogger.ParseNordBordData");

                dataIndex = 0.0;

                outputList.Add(new NordBordData());
            }

            // The event args wrap the batch in OutputList; the other fields of this outer object
            // keep their defaults.
            OnDataReceived(new NordBordData
            {
                OutputList = outputList
            });
        }

        /// <summary>
        /// Succeeds if any packet in the buffer is an ACK; a missing ACK or an unparsable buffer is
        /// logged as an error and swallowed, so the caller gets no result either way.
        /// </summary>
        protected void ParseAck(byte[] inputData)
        {
            try
            {
                var responses = ReadPackets(inputData);

                var ack = responses?.FirstOrDefault(r => r.DataType == DeviceCommand.Ack);

                if (ack == null)
                {
                    throw new DevicePacketException("Ack not received");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Action} failed.", "NordDataLoggerBase.ParseAck");
            }
        }

        /// <summary>
        /// To fetch the Chipid of device
        /// </summary>
        /// <param name="inputData">Byte response</param>
        protected void GetChipID(byte[] inputData)
        {
            // Replies of 30 bytes or fewer are ignored; longer ones are decoded whole as ASCII,
            // where bytes above 127 become '?', and the text is published through the ChipID
            // event. Exceptions are rethrown to the receive handler, which logs them.
            try
            {
                if (inputData.Length > 30)
                {
                    var chipIdVersion = new UpgradeFirmware()
                    {
                        ChipID = Encoding.ASCII.GetString(inputData.ToArray())
                    };

                    OnChipID(chipIdVersion);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// One's complement of the 8-bit wrapping sum of all bytes. Example: {0x10, 0xF5} sums to
        /// 0x105, wraps to 0x05, and gives 0xFA.
        /// </summary>
        protected byte CheckSumValue(byte[] values)
        {
            try
            {
                byte sum = 0;

                foreach (byte val in values)
                {
                    sum += val;
                }

                return (byte)~sum;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Action} failed.", "NordDataLoggerBase.CheckSumValue");

                return 0x00;
            }
        }

        /// <summary>
        /// Maps the exact label to a command byte sequence and the sample spacing; any other text,
        /// including a different letter case such as "50hz", falls back to 50 Hz and 0.020 s. The
        /// bytes are returned, not written, and the stored code 18 has no case in the receive
        /// dispatch, so replies arriving before the next command are discarded.
        /// </summary>
        protected byte[] SetSampleRateBase(string sampleRateFreq)
        {
            currentCommand = 18;
            var response = NordBordCommand.SampleFreq50Hz;
            samplingFreq = sampleRateFreq;
            switch (samplingFreq)
            {
                case "50Hz":
                    timeIncrement = 0.020;
                    response = NordBordCommand.SampleFreq50Hz;
                    break;

                case "100Hz":
                    timeIncrement = 0.010;
                    response = NordBordCommand.SampleFreq100Hz;
                    break;

                case "200Hz":
                    timeIncrement = 0.005;
                    response = NordBordCommand.SampleFreq200Hz;
                    break;

                case "400Hz":
                    timeIncrement = 0.0025;
                    response = NordBordCommand.SampleFreq400Hz;
                    break;

                default:
                    timeIncrement = 0.020;
                    response = NordBordCommand.SampleFreq50Hz;
                    break;
            }

            return response;
        }

        /// <summary>
        /// The test parameters are stored before the start command because the private
        /// StartLoggingBase reads testMode to choose device type and decoder. Repetition state and
        /// lists are reset only when the start command was written, that is when a port number is
        /// set; write failures are rethrown.
        /// </summary>
        protected void StartLoggingBase(int kneePositionDistance, NordbordTest.Mode nordBordTestMode,
            TestSelection.Mode nordBordTestSelection, int repDetection, int attachment = 0)
        {
            RepetitionDetection = repDetection;
            iAttachment = attachment;
            testMode = nordBordTestMode;

            try
            {
                // The time index is reset even if no port is set and nothing is started.
                dataIndex = 0.0;

                if (StartLoggingBase())
                {
                    currentRepetition = new Repetition();
                    currentLeftRepetition = new Repetition();
                    currentRightRepetition = new Repetition();
                    repsList = new List<RepsList>();
                    leftRepsList = new List<RepsList>();
                    rightRepsList = new List<RepsList>();
                    leftRepsSqueezeList = new List<RepsList>();
                    rightRepsSqueezeList = new List<RepsList>();
                    LeftLeg = RepetitionState.NotInRepetition;
                    RightLeg = RepetitionState.NotInRepetition;
                    LeftLeg1 = RepetitionState.NotInRepetition;
                    RightLeg1 = RepetitionState.NotInRepetition;
                    LeftLegSqueeze = RepetitionState.NotInRepetition;
                    RightLegSqueeze = RepetitionState.NotInRepetition;
                    LeftLegSqueeze1 = RepetitionState.NotInRepetition;
                    RightLegSqueeze1 = RepetitionState.NotInRepetition;
                    BothLegs = RepetitionState.NotInRepetition;
                    // kneeDistance and testSelection change only on a successful start, so without
                    // a port the previous values stay in effect.
                    kneeDistance = kneePositionDistance;
                    testMode = nordBordTestMode;
                    testSelection = nordBordTestSelection;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the stop bytes like StopLoggingBase but keeps the decoder and the time index, so
        /// ResumeLoggingBase continues the time line. Code 4 has no dispatch case, so data still
        /// arriving while paused is read and discarded.
        /// </summary>
        protected void PauseLoggingBase()
        {
            if (comPortNumber != null)
            {
                SerialPort comPort = GetOpenPort(comPortNumber);

                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                currentCommand = 4;
                comPort.Write(NordBordCommand.Stop, 0, 6);
            }
        }

        /// <summary>
        /// Chooses one of three start sequences: old devices, force frames (HIP_ABAD or DYNO) and
        /// knee bars. Each creates a decoder matching the mode it requests and sets currentCommand
        /// so the data that follows reaches ParseNordBordData. Returns false only when no port
        /// number is set; write errors propagate as exceptions.
        /// </summary>
        private bool StartLoggingBase()
        {
            if (comPortNumber == null)
                return false;

            SerialPort comPort = GetOpenPort(comPortNumber);

            // Discarding both buffers first keeps leftover replies to earlier commands from being
            // parsed as measurement data.
            comPort.DiscardInBuffer();
            comPort.DiscardOutBuffer();

            var deviceType = (testMode == NordbordTest.Mode.HIP_ABAD || testMode == NordbordTest.Mode.DYNO)
                ? DeviceType.ForceFrame : DeviceType.KneeBar;

            if (isOldDevice)
            {
                var command = DeviceCommand.TriggerStart;

                var mode = MeasureMode.DefaultForCommand(command, deviceType);

                measureSampleDecoder = new SampleStreamDecoder(mode, deviceType, false);

                // Code 8 is one of the data codes in OnSerialDataReceived, so the samples that
                // follow go to ParseNordBordData.
                currentCommand = 8;

                comPort.Write(NordBordCommand.Start, 0, 6);
            }
            else if (deviceType == DeviceType.ForceFrame)
            {
                var command = DeviceCommand.StartMeasWNegative;

                var mode = MeasureMode.DefaultForCommand(command, deviceType);

                // Firmware FW1R0 or newer gets a configurable measurement mode sent as a packet; a
                // missing deviceVersion compares as VersionNumber.Zero and takes the fixed-command
                // path.
                if ((deviceVersion?.FirmwareVersion ?? VersionNumber.Zero) >= VersionNumber.Parse("FW1R0"))
                {
                    // Set the sample rate in the mode definition.

                    if (timeIncrement > 0.0)
                    {
                        // The rate is the truncated reciprocal of the spacing: 0.005 gives 200 and
                        // 0.0025 gives 400, while a spacing such as 0.003 gives 333.
                        mode.SampleRate = (int)(1.0 / timeIncrement);
                    }

                    // Configure the device use the sample-sized delta format.

                    mode.SampleFormat = SampleFormat.SampleSizeDelta;

                    // Create a suitable decoder for samples in this mode.

                    measureSampleDecoder = new SampleStreamDecoder(mode, deviceType, true);

                    // The mode definition, including the sample rate and delta format set above,
                    // is serialised into the command packet so the device and the decoder agree on
                    // the sample format.
                    var packet = DevicePacket.CreateCommandPacket(DeviceCommand.SetMeasModeMainStream, 0, mode.ToDataPacket());

                    // Use the main stream for logging data.

                    currentCommand = 0x30;

                    // currentCommand is set to 0x30 just before this write, a data code in
                    // OnSerialDataReceived, so samples on this path reach ParseNordBordData.
                    comPort.Write(packet, 0, packet.Length);
                }
                else
                {
                    // Create a suitable decoder for samples in this mode.

                    measureSampleDecoder = new SampleStreamDecoder(mode, deviceType, true);

                    // The command cast to a byte must be one of the data codes in
                    // OnSerialDataReceived, or the samples on this path are read and discarded.
                    currentCommand = (byte)command;

                    comPort.Write(NordBordCommand.StartWNegative, 0, 6);
                }
            }
            else
            {
                // Knee-bar path: isNegativeReading selects both the command used to build the
                // decoder and the matching start bytes, so the two stay consistent.
                var command = isNegativeReading ? DeviceCommand.StartMeasWCounterNegative : DeviceCommand.TriggerStartWCounter;

                var mode = MeasureMode.DefaultForCommand(command, deviceType);

                measureSampleDecoder = new SampleStreamDecoder(mode, deviceType, false);

                currentCommand = (byte)command;

                comPort.Write(isNegativeReading ? NordBordCommand.StartWCounterNegative : NordBordCommand.StartWCounter, 0, 6);
            }

            return true;
        }

        /// <summary>
        /// Restarts measurement with the stored testMode, repetition state, lists and time index;
        /// only the knee distance and test selection are updated, and only when a port number is
        /// set.
        /// </summary>
        protected void ResumeLoggingBase(int kneePositionDistance, TestSelection.Mode nordBordTestSelection)
        {
            if (StartLoggingBase())
            {
                kneeDistance = kneePositionDistance;
                testSelection = nordBordTestSelection;
            }
        }

        /// <summary>
        /// Leaves currentCommand unchanged, so data arriving during a test keeps going to the same
        /// parser. Nothing is written when no port number is set or DeviceHandler returns no port.
        /// </summary>
        protected void KeepTestAliveBase()
        {
            if (comPortNumber == null)
                return;

            SerialPort comPort = GetOpenPort(comPortNumber);

            if (comPort == null)
                return;

            comPort.Write(NordBordCommand.KeepTestAlive, 0, 6);
        }

        /// <summary>
        /// The decoder is cleared before anything else, even without a port number, so any
        /// measurement bytes still arriving decode to nothing.
        /// </summary>
        protected void StopLoggingBase()
        {
            measureSampleDecoder = null;

            if (comPortNumber != null)
            {
                SerialPort comPort = GetOpenPort(comPortNumber);

                dataIndex = 0.0;

                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                currentCommand = 4;
                comPort.Write(NordBordCommand.Stop, 0, 6);
            }
        }

        /// <summary>
        /// Writes four 7-byte commands back to back after clearing the buffers; code 19 has no
        /// dispatch case, so replies to them are read and discarded.
        /// </summary>
        protected void ZeroCalBase()
        {
            if (comPortNumber != null)
            {
                SerialPort comPort = GetOpenPort(comPortNumber);

                dataIndex = 0.0;

                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                currentCommand = 19;
                comPort.Write(NordBordCommand.ZeroCalLeft, 0, 7);
                comPort.Write(NordBordCommand.ZeroCalRight, 0, 7);
                comPort.Write(NordBordCommand.ZeroCalLeft1, 0, 7);
                comPort.Write(NordBordCommand.ZeroCalRight1, 0, 7);
            }
        }

        /// <summary>
        /// Builds a 5-byte payload: the channel, a 16-bit count low byte first, and the fixed
        /// 16-bit value 4000 low byte first, sent as a framed packet. Example: mvv 2.0 gives
        /// 1000/981 × 0.002 × 64 × 131072 ≈ 17102.15, floored to 17102 = 0x42CE, so bytes 0xCE then
        /// 0x42; 4000 = 0x0FA0 gives 0xA0 then 0x0F.
        /// </summary>
        public void AddCalcPointDirect(double mvv, byte channel)
        {
            double voltMax = 1000.0;
            double newton_conversion = 4.0;
            double max_newtons = voltMax * newton_conversion;
            double acd_conversion = (voltMax / 981.0) * (mvv / 1000.0) * 64.0 * System.Math.Pow(2.0, 17.0);

            byte[] packet = new byte[5];

            // Convert.ToInt16 throws OverflowException once the floored value exceeds 32767, which
            // happens for mvv above roughly 3.83.
            short acdvalue = Convert.ToInt16(System.Math.Floor(acd_conversion));
            packet[0] = channel;
            packet[1] = Convert.ToByte(acdvalue & 0xff);
            packet[2] = Convert.ToByte((acdvalue & 0xff00) >> 8);
            packet[3] = Convert.ToByte(Convert.ToInt16(max_newtons) & 0xff);
            packet[4] = Convert.ToByte((Convert.ToInt16(max_newtons) & 0xff00) >> 8);

            SendPacket(DeviceCommand.AddCalPointDirect, packet, 5, false);
        }

        /// <summary>
        /// The force is multiplied by 4 and split into a low and a high byte, so only the low 16
        /// bits are sent and values above 16383 N lose their upper bits. Example: 250 N gives 1000
        /// = 0x03E8, low byte 0xE8 and high byte 0x03.
        /// </summary>
        public void CalibrateDevice(int newtons, byte channel, bool isDirect = false)
        {
            int dval = newtons * 4;
            int lowdec = dval & 0x00FF;
            int highDec = (dval >> 8) & 0x00FF;

            byte[] dataToSend;

            DeviceCommand deviceCommand;

            if (!isDirect)
            {
                // Same frame layout SendPacket builds: two 0x02 lead bytes, a command byte, the
                // payload length (3 here: channel, low, high), the payload, a checksum slot and a
                // trailing 0x03; the 0xFF bytes are placeholders overwritten below.
                dataToSend = new byte[] { 0x02, 0x02, 0x0C, 0x03, 0xFF, 0xFF, 0xFF, 0xFF, 0x03 };
                dataToSend[4] = channel;
                dataToSend[5] = (byte)lowdec;
                dataToSend[6] = (byte)highDec;
                // The checksum covers indices 2 to 6 (command, length and the three payload bytes)
                // and is written into index 7, the slot CreateCRC excludes.
                dataToSend[7] = CreateCRC(dataToSend);
                deviceCommand = DeviceCommand.AddCalPoint;
            }
            else
            {
                // Five-byte payload: channel, two zero bytes, then the low and high bytes of the
                // scaled force; the checksum goes into index 9.
                dataToSend = new byte[] { 0x02, 0x02, 0x18, 0x05, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x03 };
                dataToSend[4] = channel;
                dataToSend[5] = 0x0;
                dataToSend[6] = 0x0;
                dataToSend[7] = (byte)lowdec;
                dataToSend[8] = (byte)highDec;
                dataToSend[9] = CreateCRC(dataToSend);
                deviceCommand = DeviceCommand.AddCalPointDirect;
            }

            // The raw-frame overload writes the bytes as built and stores the command code only if
            // the write did not throw.
            SendPacket(dataToSend, deviceCommand);
        }

        /// <summary>
        /// Starts a chain: ParseCalTableResults publishes each table and requests the next channel
        /// until channel 3 has been read.
        /// </summary>
        public void GetCalibrationTable(byte channel = 0x00)
        {
            ChannelRequestedNumber = channel;
            RequestCalTableForCurrentChannel();
        }

        /// <summary>
        /// Sent as a framed one-byte packet; on success SendPacket stores the command code, and
        /// OnSerialDataReceived routes codes 0x0E and 0x0F to ParseCalTableResults.
        /// </summary>
        private void RequestCalTableForCurrentChannel()
        {
            byte[] dataToSend = { (byte)ChannelRequestedNumber };

            SendPacket(DeviceCommand.GetCalibrationTable, dataToSend, 1, false);
        }

        /// <summary>
        /// Starts the handshake and polls VersionState every 50 ms. The counter restarts whenever
        /// the state changes, so each step gets up to 100 polls (about 5 s) without progress.
        /// Returns true when the chain is Done or when it stops at the Attachment step, either
        /// because the device is a NordBord or because the attachment reply timed out; Unknown
        /// type, Error or a timeout at any other step return false.
        /// </summary>
        protected async Task<bool> GetVersionAndSerialNoAndDeviceTypeBase()
        {
            VersionType = VersionTypeEnum.None;
            VersionState = VersionStateEnum.None;

            GetVersionBase();

            // GetVersionBase sets Version only after a successful write; anything else leaves
            // Error.
            if (VersionState != VersionStateEnum.Version)
            {
                Log.Error("{Action} failed to send version request", "NordDataLoggerBase.GetVersionAndSerialNoAndDeviceTypeBase");

                return false;
            }

            VersionStateEnum lastVersionState = VersionState;

            // The loop has no increment clause: i grows only on polls without progress and drops
            // back to zero when the state moves on.
            for (var i = 0; i < 100;)
            {
                if (VersionType == VersionTypeEnum.Unknown)
                {
                    return false;
                }

                if (VersionState == VersionStateEnum.Error)
                {
                    return false;
                }

                if (VersionState == VersionStateEnum.Done)
                {
                    return true;
                }

                // A NordBord reaches Done straight after its serial reply, so this case only
                // matters if the state is Attachment while the type is NordBord.
                if (VersionState == VersionStateEnum.Attachment && VersionType == VersionTypeEnum.NordBord)
                {
                    // No attachment type on a NordBord

                    return true;
                }

                // ConfigureAwait(false) lets the rest of the loop run on a thread-pool thread
                // rather than the caller's context.
                await Task.Delay(50).ConfigureAwait(false);

                // If we have made progress, start the timeout again

                if (lastVersionState != VersionState)
                {
                    lastVersionState = VersionState;
                    i = 0;
                }
                else
                {
                    i++;
                }
            }

            Log.Error("{Action} no {State} response received", "NordDataLoggerBase.GetVersionAndSerialNoAndDeviceTypeBase", VersionState);

            // If this is an older Groin Bar, we cannot detect the attachment type.
            // Assume it is a default KneeBar without further ado.

            if (VersionState == VersionStateEnum.Attachment)
            {
                // A timeout while waiting for the attachment reply still counts as success, with
                // no attachment type reported.
                return true;
            }

            VersionState = VersionStateEnum.Timeout; // force exit
            return false;
        }

        /// <summary>
        /// On success sets the state to Version and currentCommand to 0x00, which the dispatch
        /// routes to the handshake parser. An IOException additionally closes the port; any
        /// failure, or a missing port number, ends in Error.
        /// </summary>
        private void GetVersionBase()
        {
            try
            {
                if (comPortNumber != null)
                {
                    SerialPort comPort = GetOpenPort(comPortNumber);

                    comPort.DiscardInBuffer();
                    comPort.DiscardOutBuffer();

                    // State and command code are set before the write so a reply arriving
                    // immediately is routed and accepted.
                    VersionState = VersionStateEnum.Version;
                    currentCommand = 0x00;
                    comPort.Write(NordBordCommand.Version, 0, 6);

                    return;
                }
            }
            catch (System.IO.IOException ex)
            {
                Log.Error(ex, "{Action} failed.", "NordDataLoggerBase.GetVersionBase");

                // The port is looked up again here, and nothing is closed if DeviceHandler returns
                // null.
                GetOpenPort(comPortNumber)?.Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Action} failed.", "NordDataLoggerBase.GetVersionBase");
            }

            VersionState = VersionStateEnum.Error;
        }

        /// <summary>
        /// Called from reply parsing after a version reply; code 0x1D routes the serial reply back
        /// to the same parser. A missing port number or any exception leaves Error.
        /// </summary>
        private void GetSerialNoBase()
        {
            try
            {
                if (comPortNumber != null)
                {
                    SerialPort comPort = GetOpenPort(comPortNumber);

                    comPort.DiscardInBuffer();
                    comPort.DiscardOutBuffer();

                    VersionState = VersionStateEnum.Serial;
                    currentCommand = 0x1d;
                    comPort.Write(NordBordCommand.GetSerialNo, 0, 6);

                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Action} failed.", "NordDataLoggerBase.GetSerialNoBase");
            }

            VersionState = VersionStateEnum.Error;
        }

        /// <summary>
        /// Does not change currentCommand, so any reply is handled by whichever parser the previous
        /// command selected.
        /// </summary>
        protected void SetSerialNoBase()
        {
            if (comPortNumber != null)
            {
                SerialPort comPort = GetOpenPort(comPortNumber);
                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                comPort.Write(NordBordCommand.SetSerialNo, 0, NordBordCommand.SetSerialNo.Length);
            }
        }

        /// <summary>
        /// Only requested for GroinBar devices; code 0x1F routes the reply to the handshake parser,
        /// and a missing port number or any exception leaves Error.
        /// </summary>
        public void GetAttachmentTypeBase()
        {
            try
            {
                if (comPortNumber != null)
                {
                    SerialPort comPort = GetOpenPort(comPortNumber);

                    comPort.DiscardInBuffer();
                    comPort.DiscardOutBuffer();

                    VersionState = VersionStateEnum.Attachment;
                    currentCommand = 0x1f;

                    comPort.Write(NordBordCommand.GetDeviceType, 0, 6);

                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Action} failed.", "NordDataLoggerBase.GetAttachmentTypeBase");
            }

            VersionState = VersionStateEnum.Error;
        }

        /// <summary>
        /// The channel is truncated to one byte; the 0x0d set here is replaced by the
        /// ClearCalibrationTable code once SendPacket's write succeeds.
        /// </summary>
        protected void ClearCalibrationTableBase(int channel)
        {
            if (comPortNumber != null)
            {
                SerialPort comPort = GetOpenPort(comPortNumber);

                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();

                currentCommand = 0x0d;

                byte[] dataToSend = { (byte)channel };

                SendPacket(DeviceCommand.ClearCalibrationTable, dataToSend, 1, false);
            }
        }

        /// <summary>
        /// Code 0x23 has no dispatch case, so any reply is read and discarded.
        /// </summary>
        protected void FlashPwrLEDONBase()
        {
            if (comPortNumber != null)
            {
                SerialPort comPort = GetOpenPort(comPortNumber);
                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                currentCommand = 0x23;
                comPort.Write(NordBordCommand.FlashPwrLEDON, 0, NordBordCommand.FlashPwrLEDON.Length);
            }
        }

        protected void FlashPwrLEDOFFBase()
        {
            if (comPortNumber != null)
            {
                SerialPort comPort = GetOpenPort(comPortNumber);
                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                currentCommand = 0x23;
                comPort.Write(NordBordCommand.FlashPwrLEDOFF, 0, NordBordCommand.FlashPwrLEDOFF.Length);
            }
        }

        /// <summary>
        /// Unlike most commands, buffers are not discarded first; code 0x21 routes the reply to
        /// ParseAck, and exceptions are rethrown.
        /// </summary>
        public void StartBootMode()
        {
            try
            {
                if (comPortNumber != null)
                {
                    SerialPort comPort = GetOpenPort(comPortNumber);

                    currentCommand = 0x21;
                    comPort.Write(NordBordCommand.StartBootMode, 0, NordBordCommand.StartBootMode.Length);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Clears the validity flag and sets 0xF0 so the receive handler keeps resending the
        /// request until a reply longer than 30 bytes arrives.
        /// </summary>
        public void GetChipId()
        {
            IsChipIdValid = false;
            if (comPortNumber != null)
            {
                SerialPort comPort = GetOpenPort(comPortNumber);

                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                currentCommand = 0xF0;
                SendChipIDCommand();
            }
        }

        /// <summary>
        /// Also used by the receive handler for retries, so it neither discards buffers nor changes
        /// currentCommand.
        /// </summary>
        protected void SendChipIDCommand()
        {
            byte[] array = new byte[NordBordCommand.CHIPID.Length + 1];
            NordBordCommand.CHIPID.CopyTo(array, 0);
            // The command bytes are followed by byte 13, the ASCII carriage return.
            array[array.Length - 1] = 13;

            if (!string.IsNullOrEmpty(comPortNumber))
            {
                SerialPort comPort = GetOpenPort(comPortNumber);
                comPort.Write(array, 0, array.Length);
            }
        }

        /// <summary>
        /// Code 0xf1 has no dispatch case, so replies to the upload command are read and discarded.
        /// </summary>
        public void Upload()
        {
            if (comPortNumber != null)
            {
                SerialPort comPort = GetOpenPort(comPortNumber);
                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                currentCommand = 0xf1;
                SendUploadCommand();
            }
        }

        protected void SendUploadCommand()
        {
            byte[] array = new byte[NordBordCommand.UPLOAD.Length + 1];
            NordBordCommand.UPLOAD.CopyTo(array, 0);
            array[array.Length - 1] = 13;

            if (!string.IsNullOrEmpty(comPortNumber))
            {
                SerialPort comPort = GetOpenPort(comPortNumber);
                comPort.Write(array, 0, array.Length);
            }
        }

        /// <summary>
        /// Code 0xf3 has no dispatch case; the command bytes are followed by a carriage return as
        /// in the chip ID and upload commands.
        /// </summary>
        public void BootNew()
        {
            if (comPortNumber != null)
            {
                SerialPort comPort = GetOpenPort(comPortNumber);
                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();

                currentCommand = 0xf3;
                byte[] array = new byte[NordBordCommand.BOOTNEW.Length + 1];
                NordBordCommand.BOOTNEW.CopyTo(array, 0);
                array[array.Length - 1] = 13;
                comPort.Write(array, 0, array.Length);
            }
        }

        /// <summary>
        /// The transfer is done by XModemSender using the port name; returns false without sending
        /// when no port number is set.
        /// </summary>
        public bool UpgradeFirmware(byte[] dataToSend)
        {
            bool isSuccess = false;
            if (comPortNumber != null)
            {
                currentCommand = 0xf2;

                isSuccess = XModemSender.SendData(comPortNumber, dataToSend);
            }
            return isSuccess;
        }

        /// <summary>
        /// Handles handshake replies: each one publishes a DeviceVersionEventArgs and, if the state
        /// shows that reply was awaited, sends the next request, giving version, then serial, then
        /// attachment (GroinBar only), then Done. A buffer without a complete packet, or any
        /// exception, sets Error, which ends the polling loop.
        /// </summary>
        protected void GetVersionAndSerialNoAndDeviceType(byte[] inputData)
        {
            try
            {
                var responses = ReadPackets(inputData);

                if (responses == null)
                {
                    throw new DevicePacketException("No decoded responses");
                }

                foreach (var response in responses)
                {
                    switch (response.DataType)
                    {
                        case DeviceCommand.AnsVersion:
                            {
                                var version = Encoding.ASCII.GetString(response.Data);

                                // "GBAR" is tested before "NORD", so text containing both counts
                                // as GroinBar.
                                VersionType = string.IsNullOrWhiteSpace(version) ? VersionTypeEnum.Unknown
                                    : version.Contains("GBAR") ? VersionTypeEnum.GroinBar
                                    : version.Contains("NORD") ? VersionTypeEnum.NordBord : VersionTypeEnum.Unknown;

                                OnDeviceVersion(new DeviceVersionEventArgs
                                {
                                    Version = version,
                                    COMPort = comPortNumber,
                                    BLEDeviceId = bleDeviceId
                                });

                                // The state check keeps a version reply that arrives outside the
                                // handshake from restarting the chain.
                                if (VersionState == VersionStateEnum.Version)
                                {
                                    GetSerialNoBase();
                                }

                                break;
                            }

                        case DeviceCommand.AnsSerialNo:
                            {
                                // Each data byte becomes the character '0' plus its value, so {1,
                                // 2, 3} gives "123" and bytes above 9 give non-digit characters;
                                // null Data gives an empty string.
                                var serial = new string(response.Data?.Select(c => (char)('0' + c))?.ToArray());

                                OnDeviceVersion(new DeviceVersionEventArgs
                                {
                                    SerialNumber = serial,
                                    COMPort = comPortNumber,
                                    BLEDeviceId = bleDeviceId
                                });

                                if (VersionState == VersionStateEnum.Serial)
                                {
                                    // Only GroinBar devices are asked for an attachment type;
                                    // every other type finishes the chain here.
                                    if (VersionType == VersionTypeEnum.GroinBar)
                                    {
                                        GetAttachmentTypeBase();
                                    }
                                    else
                                    {
                                        VersionState = VersionStateEnum.Done;
                                    }
                                }

                                break;
                            }

                        case DeviceCommand.AnsDeviceType:
                            {
                                // The first data byte is read as an integer, so values 4 to 255
                                // are reported as 3; an empty Data array throws and sets Error.
                                int deviceType = Convert.ToInt32(response.Data[0].ToString());
                                OnDeviceVersion(new DeviceVersionEventArgs
                                {
                                    AttachmentType = deviceType < 0 || deviceType > 3 ? 3 : deviceType,
                                    COMPort = comPortNumber,
                                    BLEDeviceId = bleDeviceId
                                });

                                if (VersionState == VersionStateEnum.Attachment)
                                {
                                    VersionState = VersionStateEnum.Done;
                                }

                                break;
                            }

                        default:
                            {
                                // Other packet types are logged but do not change VersionState, so
                                // the loop keeps waiting.
                                Log.Error("{Action} received unexpected response {DataType}", "NordDataLoggerBase.GetVersionAndSerialNoAndDeviceType", response.DataType);
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                VersionState = VersionStateEnum.Error;
                Log.Error(ex, "{Action} failed.", "NordDataLoggerBase.GetVersionAndSerialNoAndDeviceType");
            }
        }

        /// <summary>
        /// Per-sample state machine for the current test mode. With threshold T, a pull opens at a
        /// force of T or more and closes at T/2 or less; in HIP_ABAD a squeeze opens at -T or less
        /// and closes at -T/2 or more. Example T = 50: opens at 50 and closes at 25. Each sample is
        /// appended after the checks, so the opening sample belongs to the repetition and the
        /// closing one does not.
        /// </summary>
        protected NordBordData CalculateRepDetection(NordBordData currentNordbordData)
        {
            #region Repetition detection

            int repDetection = RepetitionDetection;
            // Integer division: a threshold of 45 gives a termination level of 22.
            int repTermination = repDetection > 0 ? repDetection / 2 : 0;

            // With detection off the sample is returned untouched and its RepetitionNumber is not
            // set.
            if (repDetection <= 0)
                return currentNordbordData;

            try
            {
                switch (testMode)
                {
                    case NordbordTest.Mode.Nordic:

                        // Nordic needs both inner forces at or above the threshold to open and
                        // both at or below half of it to close; currentRepetition is the buffer
                        // used here.
                        if (BothLegs == RepetitionState.NotInRepetition && currentNordbordData.LeftInner >= repDetection && currentNordbordData.RightInner >= repDetection)
                        {
                            currentRepetition = new Repetition { RepetitionNumber = repsList.Count + 1 };
                            OnRepetitionStarted(new Repetitions { RepetitionNumber = repsList.Count + 1 });
                            BothLegs = RepetitionState.InRepetition;
                        }

                        if (BothLegs == RepetitionState.InRepetition && currentNordbordData.LeftInner <= repTermination && currentNordbordData.RightInner <= repTermination)
                        {
                            // The buffer holds at least the opening sample, because it is appended
                            // at the end of the call and no value can both reach T and fall to T/2
                            // when T is positive, so Max has data.
                            var leftInnerMax = currentRepetition.RepetitionData.OutputList.Max(l => l.LeftInner);
                            var leftInnerMaxTorque = currentRepetition.RepetitionData.OutputList.Max(l => l.LeftLegTorque);
                            var rightInnerMax = currentRepetition.RepetitionData.OutputList.Max(l => l.RightInner);
                            var rightInnerMaxTorque = currentRepetition.RepetitionData.OutputList.Max(l => l.RightLegTorque);
                            var repetitionData = currentRepetition.RepetitionData.OutputList?.MaxObject(l => l.LeftInner);
                            var repetitionData2 = currentRepetition.RepetitionData.OutputList?.MaxObject(l => l.RightInner);
                            var newRep = new RepsList
                            {
                                Id = currentRepetition.RepetitionNumber,
                                Left = leftInnerMax,
                                LeftTorque = leftInnerMaxTorque,
                                Right = rightInnerMax,
                                RightTorque = rightInnerMaxTorque,
                                EnableCheckBox = true,
                                RepetitionData = repetitionData,
                                RepetitionData2 = repetitionData2
                            };
                            repsList.Add(newRep);
                            OnRepetitionChanged(new RepsLists { RepsList = repsList });
                            BothLegs = RepetitionState.NotInRepetition;
                        }

                        break;

                    // ISO tracks left and right independently, each with its own buffer and list;
                    // currentRepetition is replaced by whichever side opened last.
                    case NordbordTest.Mode.ISO:
                        {
                            #region Repetition detecton for NordbordTest.Mode.ISO

                            //  Left leg ... Right leg

                            if (LeftLeg == RepetitionState.NotInRepetition && currentNordbordData.LeftInner >= repDetection)
                            {
                                currentRepetition = new Repetition
                                { RepetitionNumber = leftRepsList.Count + 1 };
                                currentLeftRepetition = new Repetition
                                { RepetitionNumber = leftRepsList.Count + 1 };
                                OnLeftRepetitionStarted(new Repetitions
                                { RepetitionNumber = leftRepsList.Count + 1 });
                                LeftLeg = RepetitionState.InRepetition;
                            }

                            if (RightLeg == RepetitionState.NotInRepetition && currentNordbordData.RightInner >= repDetection)
                            {
                                currentRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Count + 1 };
                                currentRightRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Count + 1 };
                                OnRightRepetitionStarted(new Repetitions
                                { RepetitionNumber = rightRepsList.Count + 1 });
                                RightLeg = RepetitionState.InRepetition;
                            }

                            if (LeftLeg == RepetitionState.InRepetition && currentNordbordData.LeftInner <= repTermination)
                            {
                                var repetitionData = currentLeftRepetition.RepetitionData.OutputList?.MaxObject(l => l.LeftInner);
                                var max = currentLeftRepetition.RepetitionData.OutputList.Max(l => l.LeftInner);
                                var maxt = currentLeftRepetition.RepetitionData.OutputList.Max(l => l.LeftLegTorque);
                                var newRep = new RepsList
                                {
                                    Id = currentLeftRepetition.RepetitionNumber,
                                    Left = max,
                                    LeftTorque = maxt,
                                    EnableCheckBox = true,
                                    RepetitionData = repetitionData
                                };
                                leftRepsList.Add(newRep);
                                OnLeftRepetitionChanged(new RepsLists { RepsList = leftRepsList });
                                LeftLeg = RepetitionState.NotInRepetition;
                            }

                            if (RightLeg == RepetitionState.InRepetition && currentNordbordData.RightInner <= repTermination)
                            {
                                var repetitionData = currentRightRepetition.RepetitionData.OutputList?.MaxObject(l => l.RightInner);
                                var max = currentRightRepetition.RepetitionData.OutputList.Max(l => l.RightInner);
                                var maxt = currentRightRepetition.RepetitionData.OutputList.Max(l => l.RightLegTorque);
                                var newRep = new RepsList
                                {
                                    Id = currentRightRepetition.RepetitionNumber,
                                    Right = max,
                                    RightTorque = maxt,
                                    EnableCheckBox = true,
                                    RepetitionData = repetitionData
                                };
                                rightRepsList.Add(newRep);
                                OnRightRepetitionChanged(new RepsLists() { RepsList = rightRepsList });
                                RightLeg = RepetitionState.NotInRepetition;
                            }

                            // Nordbord reading

                            var newValueLeft = currentNordbordData;
                            // newValueLeft and newValueRight refer to the same object as
                            // currentNordbordData, so this RepetitionNumber is overwritten at the
                            // end of the method by currentRepetition's number, and one sample
                            // object sits in the left, right and current buffers.
                            newValueLeft.RepetitionNumber = currentLeftRepetition.RepetitionNumber;
                            currentLeftRepetition.RepetitionData.RepetitionNumber = currentLeftRepetition.RepetitionNumber;
                            currentLeftRepetition.RepetitionData.OutputList.Add(newValueLeft);

                            var newValueRight = currentNordbordData;
                            newValueRight.RepetitionNumber = currentRightRepetition.RepetitionNumber;
                            currentRightRepetition.RepetitionData.RepetitionNumber = currentRightRepetition.RepetitionNumber;
                            currentRightRepetition.RepetitionData.OutputList.Add(newValueRight);

                            #endregion Repetition detecton for NordbordTest.Mode.ISO

                            break;
                        }

                    // Eight channels: pulls on inner and outer forces above T, and squeezes on the
                    // same forces below -T. All four left channels share currentLeftRepetition
                    // (and the right ones currentRightRepetition), so any new opening on a side
                    // replaces the buffer the other channels of that side were filling.
                    case NordbordTest.Mode.HIP_ABAD:
                        {
                            #region Repetition detecton for NordbordTest.Mode.HIP_ABAD

                            //  Left leg ... Right leg

                            if (LeftLeg == RepetitionState.NotInRepetition && currentNordbordData.LeftInner >= repDetection)
                            {
                                // The repetition number comes from the union of the pull and
                                // squeeze lists plus one, while the started event numbers from the
                                // pull list alone.
                                currentRepetition = new Repetition
                                { RepetitionNumber = leftRepsList.Union(leftRepsSqueezeList).ToList().Count + 1 };
                                currentLeftRepetition = new Repetition
                                { RepetitionNumber = leftRepsList.Union(leftRepsSqueezeList).ToList().Count + 1 };
                                OnLeftRepetitionStarted(new Repetitions
                                { RepetitionNumber = leftRepsList.Count + 1 });
                                LeftLeg = RepetitionState.InRepetition;
                            }

                            if (RightLeg == RepetitionState.NotInRepetition && currentNordbordData.RightInner >= repDetection)
                            {
                                currentRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Union(rightRepsSqueezeList).ToList().Count + 1 };
                                currentRightRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Union(rightRepsSqueezeList).ToList().Count + 1 };
                                OnRightRepetitionStarted(new Repetitions
                                { RepetitionNumber = rightRepsList.Count + 1 });
                                RightLeg = RepetitionState.InRepetition;
                            }

                            // combine  Left leg and Right leg

                            if (LeftLeg1 == RepetitionState.NotInRepetition && currentNordbordData.LeftOuter >= repDetection)
                            {
                                currentRepetition = new Repetition
                                { RepetitionNumber = leftRepsList.Union(leftRepsSqueezeList).ToList().Count + 1 };
                                currentLeftRepetition = new Repetition
                                { RepetitionNumber = leftRepsList.Union(leftRepsSqueezeList).ToList().Count + 1 };
                                OnLeftRepetitionStarted(new Repetitions
                                { RepetitionNumber = leftRepsList.Count + 1 });
                                LeftLeg1 = RepetitionState.InRepetition;
                            }

                            if (RightLeg1 == RepetitionState.NotInRepetition && currentNordbordData.RightOuter >= repDetection)
                            {
                                currentRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Union(rightRepsSqueezeList).ToList().Count + 1 };
                                currentRightRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Union(rightRepsSqueezeList).ToList().Count + 1 };
                                OnRightRepetitionStarted(new Repetitions
                                { RepetitionNumber = rightRepsList.Count + 1 });
                                RightLeg1 = RepetitionState.InRepetition;
                            }

                            // Left & Right Squeeze
                            if (LeftLegSqueeze == RepetitionState.NotInRepetition && currentNordbordData.LeftInner <= repDetection * -1)
                            {
                                currentRepetition = new Repetition
                                { RepetitionNumber = leftRepsList.Union(leftRepsSqueezeList).ToList().Count + 1 };
                                currentLeftRepetition = new Repetition
                                { RepetitionNumber = leftRepsList.Union(leftRepsSqueezeList).ToList().Count + 1 };
                                OnLeftRepetitionSqueezeStarted(new Repetitions
                                { RepetitionNumber = leftRepsSqueezeList.Count + 1 });
                                LeftLegSqueeze = RepetitionState.InRepetition;
                            }

                            if (RightLegSqueeze == RepetitionState.NotInRepetition && currentNordbordData.RightInner <= repDetection * -1)
                            {
                                currentRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Union(rightRepsSqueezeList).ToList().Count + 1 };
                                currentRightRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Union(rightRepsSqueezeList).ToList().Count + 1 };
                                OnRightRepetitionSqueezeStarted(new Repetitions
                                { RepetitionNumber = rightRepsSqueezeList.Count + 1 });
                                RightLegSqueeze = RepetitionState.InRepetition;
                            }

                            // combine  Left Squeeze and Right Squeeze

                            if (LeftLegSqueeze1 == RepetitionState.NotInRepetition && currentNordbordData.LeftOuter <= repDetection * -1)
                            {
                                currentRepetition = new Repetition
                                { RepetitionNumber = leftRepsList.Union(leftRepsSqueezeList).ToList().Count + 1 };
                                currentLeftRepetition = new Repetition
                                { RepetitionNumber = leftRepsList.Union(leftRepsSqueezeList).ToList().Count + 1 };
                                OnLeftRepetitionSqueezeStarted(new Repetitions
                                { RepetitionNumber = leftRepsSqueezeList.Count + 1 });
                                LeftLegSqueeze1 = RepetitionState.InRepetition;
                            }

                            if (RightLegSqueeze1 == RepetitionState.NotInRepetition && currentNordbordData.RightOuter <= repDetection * -1)
                            {
                                currentRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Union(rightRepsSqueezeList).ToList().Count + 1 };
                                currentRightRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Union(rightRepsSqueezeList).ToList().Count + 1 };
                                OnRightRepetitionSqueezeStarted(new Repetitions
                                { RepetitionNumber = rightRepsSqueezeList.Count + 1 });
                                RightLegSqueeze1 = RepetitionState.InRepetition;
                            }

                            // Left ...

                            if (LeftLeg == RepetitionState.InRepetition && currentNordbordData.LeftInner <= repTermination && currentLeftRepetition.RepetitionData.OutputList.Count > 0)
                            {
                                // Closing also needs a non-empty buffer; the side's sequence
                                // counter advances before use, so the first close on an instance
                                // carries SequenceNumber 1.
                                iLRepSequenceNumber++;
                                double max = 0.0;
                                double maxt = 0.0;
                                if (currentLeftRepetition.RepetitionData.OutputList != null && currentLeftRepetition.RepetitionData.OutputList.Any())
                                {
                                    max = currentLeftRepetition.RepetitionData.OutputList.Max(l => l.LeftInner);
                                    maxt = currentLeftRepetition.RepetitionData.OutputList.Max(l => l.LeftLegTorque);
                                }
                                var repetitionData = currentLeftRepetition.RepetitionData.OutputList?.MaxObject(l => l.LeftInner);
                                var newRep = new RepsList
                                {
                                    Id = currentLeftRepetition.RepetitionNumber,
                                    Left = max,
                                    LeftTorque = maxt,
                                    EnableCheckBox = true,
                                    SequenceNumber = iLRepSequenceNumber,
                                    RepType = Reps.Type.Pull,
                                    RepetitionData = repetitionData
                                };
                                leftRepsList.Add(newRep);
                                OnLeftRepetitionChanged(new RepsLists { RepsList = leftRepsList });
                                LeftLeg = RepetitionState.NotInRepetition;
                            }

                            if (RightLeg == RepetitionState.InRepetition && currentNordbordData.RightInner <= repTermination && currentRightRepetition.RepetitionData.OutputList.Count > 0)
                            {
                                iRRepSequenceNumber++;
                                // For right pulls only the peak force is stored; RightTorque keeps
                                // its default.
                                double max = currentRightRepetition.RepetitionData.OutputList != null && currentRightRepetition.RepetitionData.OutputList.Any() ? currentRightRepetition.RepetitionData.OutputList.Max(l => l.RightInner) : 0.0;
                                var repetitionData = currentRightRepetition.RepetitionData.OutputList?.MaxObject(l => l.RightInner);
                                var newRep = new RepsList
                                {
                                    Id = currentRightRepetition.RepetitionNumber,
                                    Right = max,
                                    EnableCheckBox = true,
                                    SequenceNumber = iRRepSequenceNumber,
                                    RepType = Reps.Type.Pull,
                                    RepetitionData = repetitionData
                                };
                                rightRepsList.Add(newRep);
                                OnRightRepetitionChanged(new RepsLists() { RepsList = rightRepsList });
                                RightLeg = RepetitionState.NotInRepetition;
                            }

                            // combine  Left Rep and Right Rep

                            if (LeftLeg1 == RepetitionState.InRepetition && currentNordbordData.LeftOuter <= repTermination && currentLeftRepetition.RepetitionData.OutputList.Count > 0)
                            {
                                // Outer-pull closes record an Id one above the buffer's repetition
                                // number and take the peak of the outer force.
                                iLRepSequenceNumber++;
                                double max = currentLeftRepetition.RepetitionData.OutputList != null && currentLeftRepetition.RepetitionData.OutputList.Any() ? currentLeftRepetition.RepetitionData.OutputList.Max(l => l.LeftOuter) : 0.0;
                                var repetitionData = currentLeftRepetition.RepetitionData.OutputList?.MaxObject(l => l.LeftOuter);
                                var newRep = new RepsList
                                {
                                    Id = currentLeftRepetition.RepetitionNumber + 1,
                                    Left = max,
                                    EnableCheckBox = true,
                                    SequenceNumber = iLRepSequenceNumber,
                                    RepType = Reps.Type.Pull,
                                    RepetitionData = repetitionData
                                };
                                leftRepsList.Add(newRep);
                                OnLeftRepetitionChanged(new RepsLists { RepsList = leftRepsList });
                                LeftLeg1 = RepetitionState.NotInRepetition;
                            }

                            if (RightLeg1 == RepetitionState.InRepetition && currentNordbordData.RightOuter <= repTermination && currentRightRepetition.RepetitionData.OutputList.Count > 0)
                            {
                                iRRepSequenceNumber++;
                                double max = currentRightRepetition.RepetitionData.OutputList != null && currentRightRepetition.RepetitionData.OutputList.Any() ? currentRightRepetition.RepetitionData.OutputList.Max(l => l.RightOuter) : 0.0;
                                var repetitionData = currentRightRepetition.RepetitionData.OutputList?.MaxObject(l => l.RightOuter);
                                var newRep = new RepsList
                                {
                                    Id = currentRightRepetition.RepetitionNumber + 1,
                                    Right = max,
                                    EnableCheckBox = true,
                                    SequenceNumber = iRRepSequenceNumber,
                                    RepType = Reps.Type.Pull,
                                    RepetitionData = repetitionData
                                };
                                rightRepsList.Add(newRep);
                                OnRightRepetitionChanged(new RepsLists { RepsList = rightRepsList });
                                RightLeg1 = RepetitionState.NotInRepetition;
                            }

                            // Left Squeeze
                            if (LeftLegSqueeze == RepetitionState.InRepetition && currentNordbordData.LeftInner >= repTermination * -1 && currentLeftRepetition.RepetitionData.OutputList.Count > 0)
                            {
                                // Squeezes store the minimum, i.e. the most negative force; with T
                                // = 50 this close fires once the force climbs back to -25 or
                                // higher.
                                iLRepSequenceNumber++;
                                double min = currentLeftRepetition.RepetitionData.OutputList != null && currentLeftRepetition.RepetitionData.OutputList.Any() ? currentLeftRepetition.RepetitionData.OutputList.Min(l => l.LeftInner) : 0.0;
                                var repetitionData = currentLeftRepetition.RepetitionData.OutputList?.MinObject(l => l.LeftInner);
                                var newRep = new RepsList
                                {
                                    Id = currentLeftRepetition.RepetitionNumber,
                                    Left = min,
                                    EnableCheckBox = true,
                                    SequenceNumber = iLRepSequenceNumber,
                                    RepType = Reps.Type.Squeeze,
                                    RepetitionData = repetitionData
                                };

                                leftRepsSqueezeList.Add(newRep);
                                OnLeftRepetitionSqueezeChanged(new RepsLists { RepsList = leftRepsSqueezeList });
                                LeftLegSqueeze = RepetitionState.NotInRepetition;
                            }

                            if (RightLegSqueeze == RepetitionState.InRepetition && currentNordbordData.RightInner >= repTermination * -1 && currentRightRepetition.RepetitionData.OutputList.Count > 0)
                            {
                                iRRepSequenceNumber++;
                                double min = currentRightRepetition.RepetitionData.OutputList != null && currentRightRepetition.RepetitionData.OutputList.Any() ? currentRightRepetition.RepetitionData.OutputList.Min(l => l.RightInner) : 0.0;
                                var repetitionData = currentRightRepetition.RepetitionData.OutputList?.MinObject(l => l.RightInner);
                                var newRep = new RepsList
                                {
                                    Id = currentRightRepetition.RepetitionNumber,
                                    Right = min,
                                    EnableCheckBox = true,
                                    SequenceNumber = iRRepSequenceNumber,
                                    RepType = Reps.Type.Squeeze,
                                    RepetitionData = repetitionData
                                };

                                rightRepsSqueezeList.Add(newRep);
                                OnRightRepetitionSqueezeChanged(new RepsLists { RepsList = rightRepsSqueezeList });
                                RightLegSqueeze = RepetitionState.NotInRepetition;
                            }

                            // combine Left Squeeze and Right Squeeze

                            if (LeftLegSqueeze1 == RepetitionState.InRepetition && currentNordbordData.LeftOuter >= repTermination * -1 && currentLeftRepetition.RepetitionData.OutputList.Count > 0)
                            {
                                iLRepSequenceNumber++;
                                double min = currentLeftRepetition.RepetitionData.OutputList != null && currentLeftRepetition.RepetitionData.OutputList.Any() ? currentLeftRepetition.RepetitionData.OutputList.Min(l => l.LeftOuter) : 0.0;
                                var repetitionData = currentLeftRepetition.RepetitionData.OutputList?.MinObject(l => l.LeftOuter);
                                var newRep = new RepsList
                                {
                                    Id = currentLeftRepetition.RepetitionNumber + 1,
                                    Left = min,
                                    EnableCheckBox = true,
                                    SequenceNumber = iLRepSequenceNumber,
                                    RepType = Reps.Type.Squeeze,
                                    RepetitionData = repetitionData
                                };

                                leftRepsSqueezeList.Add(newRep);
                                OnLeftRepetitionSqueezeChanged(new RepsLists { RepsList = leftRepsSqueezeList });
                                LeftLegSqueeze1 = RepetitionState.NotInRepetition;
                            }

                            if (RightLegSqueeze1 == RepetitionState.InRepetition && currentNordbordData.RightOuter >= repTermination * -1 && currentRightRepetition.RepetitionData.OutputList.Count > 0)
                            {
                                iRRepSequenceNumber++;
                                double min = currentRightRepetition.RepetitionData.OutputList != null && currentRightRepetition.RepetitionData.OutputList.Any() ? currentRightRepetition.RepetitionData.OutputList.Min(l => l.RightOuter) : 0.0;
                                var repetitionData = currentRightRepetition.RepetitionData.OutputList?.MinObject(l => l.RightOuter);
                                var newRep = new RepsList
                                {
                                    Id = currentRightRepetition.RepetitionNumber + 1,
                                    Right = min,
                                    EnableCheckBox = true,
                                    SequenceNumber = iRRepSequenceNumber,
                                    RepType = Reps.Type.Squeeze,
                                    RepetitionData = repetitionData
                                };

                                rightRepsSqueezeList.Add(newRep);
                                OnRightRepetitionSqueezeChanged(new RepsLists { RepsList = rightRepsSqueezeList });
                                RightLegSqueeze1 = RepetitionState.NotInRepetition;
                            }

                            // Nordbord reading
                            var newValueLeft = currentNordbordData;
                            newValueLeft.RepetitionNumber = currentLeftRepetition.RepetitionNumber;
                            currentLeftRepetition.RepetitionData.RepetitionNumber = currentLeftRepetition.RepetitionNumber;
                            currentLeftRepetition.RepetitionData.OutputList.Add(newValueLeft);

                            var newValueRight = currentNordbordData;
                            newValueRight.RepetitionNumber = currentRightRepetition.RepetitionNumber;
                            currentRightRepetition.RepetitionData.RepetitionNumber = currentRightRepetition.RepetitionNumber;
                            currentRightRepetition.RepetitionData.OutputList.Add(newValueRight);

                            #endregion Repetition detecton for NordbordTest.Mode.HIP_ABAD

                            break;
                        }

                    // Both inner values are replaced by their mean on the caller's object, for
                    // example 120 and 80 become 100 each. Only the right state opens and closes,
                    // and it opens and closes both sides together, so the left and right lists
                    // grow in step.
                    case NordbordTest.Mode.DYNO:
                        {
                            #region Repetition detecton for NordbordTest.Mode.DYNO

                            double averageInner = (currentNordbordData.LeftInner + currentNordbordData.RightInner) * 0.5;
                            currentNordbordData.LeftInner = averageInner;
                            currentNordbordData.RightInner = averageInner;

                            // The left state is set alongside the right one but is never tested in
                            // DYNO; the right inner force, equal to the mean, drives both sides.
                            if (RightLeg == RepetitionState.NotInRepetition && currentNordbordData.RightInner >= repDetection)
                            {
                                currentRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Count + 1 };
                                currentLeftRepetition = new Repetition
                                { RepetitionNumber = leftRepsList.Count + 1 };
                                currentRightRepetition = new Repetition
                                { RepetitionNumber = rightRepsList.Count + 1 };
                                OnLeftRepetitionStarted(new Repetitions
                                { RepetitionNumber = leftRepsList.Count + 1 });
                                OnRightRepetitionStarted(new Repetitions
                                { RepetitionNumber = rightRepsList.Count + 1 });
                                LeftLeg = RepetitionState.InRepetition;
                                RightLeg = RepetitionState.InRepetition;
                            }

                            if (RightLeg == RepetitionState.InRepetition && currentNordbordData.RightInner <= repTermination)
                            {
                                // The peak uses force when testSelection is FTARGET_PEAK and
                                // torque otherwise; torque still reflects each side's own reading
                                // because it was computed before averaging.
                                var newRepLeft = new RepsList
                                {
                                    Id = currentLeftRepetition.RepetitionNumber,
                                    Left = currentLeftRepetition.RepetitionData.OutputList.Max(l => testSelection == TestSelection.Mode.FTARGET_PEAK ? l.LeftInner : l.LeftLegTorque),
                                    EnableCheckBox = true,
                                    RepetitionData = currentLeftRepetition.RepetitionData.OutputList?.MaxObject(l => testSelection == TestSelection.Mode.FTARGET_PEAK ? l.LeftInner : l.LeftLegTorque)
                                };
                                leftRepsList.Add(newRepLeft);
                                OnLeftRepetitionChanged(new RepsLists { RepsList = leftRepsList });

                                var newRepRight = new RepsList
                                {
                                    Id = currentRightRepetition.RepetitionNumber,
                                    Right = currentRightRepetition.RepetitionData.OutputList.Max(l => testSelection == TestSelection.Mode.FTARGET_PEAK ? l.RightInner : l.RightLegTorque),
                                    EnableCheckBox = true,
                                    RepetitionData = currentRightRepetition.RepetitionData.OutputList?.MaxObject(l => testSelection == TestSelection.Mode.FTARGET_PEAK ? l.RightInner : l.RightLegTorque)
                                };
                                rightRepsList.Add(newRepRight);
                                OnRightRepetitionChanged(new RepsLists { RepsList = rightRepsList });

                                LeftLeg = RepetitionState.NotInRepetition;
                                RightLeg = RepetitionState.NotInRepetition;
                            }

                            // Nordbord reading
                            var newValueLeft = currentNordbordData;
                            newValueLeft.RepetitionNumber = currentLeftRepetition.RepetitionNumber;
                            currentLeftRepetition.RepetitionData.RepetitionNumber = currentLeftRepetition.RepetitionNumber;
                            currentLeftRepetition.RepetitionData.OutputList.Add(newValueLeft);

                            // Nordbord reading
                            var newValueRight = currentNordbordData;
                            newValueRight.RepetitionNumber = currentRightRepetition.RepetitionNumber;
                            currentRightRepetition.RepetitionData.RepetitionNumber = currentRightRepetition.RepetitionNumber;
                            currentRightRepetition.RepetitionData.OutputList.Add(newValueRight);

                            #endregion Repetition detecton for NordbordTest.Mode.DYNO

                            break;
                        }
                }
                // Every mode ends by stamping the sample with currentRepetition's number and
                // appending it there; in the side-specific modes that is whichever side opened
                // most recently.
                currentNordbordData.RepetitionNumber = currentRepetition.RepetitionNumber;
                currentRepetition.RepetitionData.RepetitionNumber = currentRepetition.RepetitionNumber;
                currentRepetition.RepetitionData.OutputList.Add(currentNordbordData);
            }
            catch (Exception ex)
            {
                // Rethrown to ParseNordBordData, whose catch resets the time index and appends a
                // blank record.
                throw ex;
            }

            return currentNordbordData;

            #endregion Repetition detection
        }

        /// <summary>
        /// Function to gets fired whenever data received from NordBord via Serial Port
        /// </summary>
        protected void OnSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads whatever bytes are available at this moment and routes them by currentCommand;
            // codes without a case drop the bytes. Every exception, including those from the
            // parsers, is logged and swallowed so nothing escapes the receive callback.
            try
            {
                var newPort = (SerialPort)sender;

                if (!string.IsNullOrEmpty(newPort.PortName))
                {
                    SerialPort comPort = GetOpenPort(newPort.PortName);

                    // Bytes are read from the port DeviceHandler returns for the sender's name,
                    // not from the sender object itself.
                    int totalBytes = comPort.BytesToRead;

                    if (totalBytes == 0)
                    {
                        return;
                    }

                    byte[] bytes = new byte[totalBytes];

                    comPort.Read(bytes, 0, totalBytes);

                    switch (currentCommand)
                    {
                        // 0x08 and 0x30 are set by the private StartLoggingBase; the other data
                        // codes must cover the command bytes it stores on the remaining start
                        // paths for their samples to be parsed.
                        case 0x08:
                        case 0x15:
                        case 0x17:
                        case 0x19:
                        case 0x30:
                            ParseNordBordData(bytes);
                            break;

                        // Codes set by GetVersionBase, GetSerialNoBase and GetAttachmentTypeBase
                        // respectively, all handled by the same reply parser.
                        case 0x00:
                        case 0x1D:
                        case 0x1F:
                            GetVersionAndSerialNoAndDeviceType(bytes);
                            break;

                        // Code set by StartBootMode; the reply is only checked for an ACK packet.
                        case 0x21:
                            ParseAck(bytes);
                            break;

                        case 0x0E:
                            ParseCalTableResults(bytes);
                            break;

                        case 0x0F:
                            ParseCalTableResults(bytes);
                            break;

                        case 0x1C:
                            ParseAck(bytes);
                            break;

                        // Any bytes at all raise CalibrationComplete with null args; their
                        // contents are not inspected.
                        case 0x18:
                            CalibrationComplete?.Invoke(this, null);
                            break;

                        case 0xF0:
                            // Short replies trigger a resend; since each read is handled on its
                            // own, a reply delivered in chunks of 30 bytes or fewer keeps being
                            // requested until a single read exceeds 30 bytes.
                            if (!IsChipIdValid)
                            {
                                if (bytes.Length > 30)
                                {
                                    GetChipID(bytes);
                                    IsChipIdValid = true;
                                }
                                else
                                {
                                    SendChipIDCommand();
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged at fatal level, but processing continues with the next receive event.
                Log.Fatal(ex, "{Action} swallowed an exception", "NordDataLoggerBase.OnSerialDataReceived");
            }
        }

        // Calibration table response data:
        // byte [0] - 0x02 (packet lead char), byte [1] is length of data, byte [2] is command, byte [3] is packet lead char
        // When requesting 0C - byte [6] is channel ID (4 to 7)
        // When requesting 0E - byte [6] is channel ID (0 to 3)
        // When requested 0F - byte [6] is channel ID (0 to 25) and upper 3 bits of byte[6] is attachment determined
        //
        // Byte [4] is a one byte paramter (ALways 0 in this file)
        // Byte [5] always zero
        // byte [7] is length of data payload

        // byte [0] and [1] of output are MVV/10,000 expressed as an integer
        // byte[2] and [3]
        //
        // The subsequent bytes are 4 bytes each

        private void ParseCalTableResults(byte[] data)
        {
            // The table is labelled with the channel that was requested, not with anything read
            // from the reply.
            var calTable = new CalibrationTable
            {
                Channel = ChannelRequestedNumber,
                Calibrations = new List<CalibrationTableItem>()
            };

            // Entries are read in 4-byte steps from byte 4, each as two int16 values in the
            // machine's byte order. Example: a 16-byte reply yields entries from bytes 4–7 and
            // 8–11, and bytes 12–15 are not read.
            for (int index = 4; index < data.Length - 4; index += 4)
            {
                var item = new CalibrationTableItem
                {
                    AcdValue = BitConverter.ToInt16(data, index),
                    CalValue = BitConverter.ToInt16(data, index + 2)
                };
                item.SetMVV();
                calTable.Calibrations.Add(item);
            }
            CalibrationTableForChannel?.Invoke(this, calTable);

            // Requests the next channel from within the receive callback: starting at channel 2
            // reads channels 2 and 3, and starting at 3 or above stops after one table.
            if (ChannelRequestedNumber < 3)
            {
                ChannelRequestedNumber++;
                RequestCalTableForCurrentChannel();
            }
        }

        /// <summary>
        /// Builds a frame of 0x02, 0x02, command, length, payload, checksum, 0x03, so the count is
        /// len + 6; in raw mode data is sent as is with count len. Example: command 0x0E with one
        /// payload byte 0x01 sums 0x0E + 0x01 + 0x01 = 0x10, checksum 0xEF, frame 02 02 0E 01 01 EF
        /// 03.
        /// </summary>
        private void SendPacket(DeviceCommand cmd, byte[] data, byte len, bool raw)
        {
            Console.WriteLine("SendPacket");
            int count = raw ? len : 6 + len;
            byte[] packet = new byte[count];
            int sum = 0;

            bool ok = true;

            if (raw)
            {
                // The count still comes from len, so len must not exceed the length of data.
                packet = data;
            }
            else
            {
                uint i = 0;

                packet[0] = 0x02;
                packet[1] = 0x02;
                packet[2] = (byte)cmd;
                packet[3] = len;

                for (i = 0; i < len; i++)
                {
                    packet[i + 4] = data[i];
                }

                for (i = 2; i < 4 + len; i++)
                {
                    sum = sum + packet[i];
                }

                // The checksum is the one's complement of the sum of command, length and payload
                // bytes, truncated to one byte.
                packet[4 + len] = (byte)~sum;
                packet[5 + len] = 0x03;
            }

            try
            {
                SerialPort comPort = GetOpenPort(comPortNumber);

                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();

                comPort.Write(packet, 0, count);
            }
            catch (InvalidOperationException ex)
            {
                Log.Error(ex, "{Action} failed.", "NordDataLoggerBase.SendPacket");
                ok = false;
            }
            catch (System.IO.IOException ex)
            {
                Log.Error(ex, "{Action} failed.", "NordDataLoggerBase.SendPacket");
                ok = false;
            }

            // The command code changes only after a successful write; other exception types
            // propagate and leave the previous code in place.
            if (ok)
            {
                currentCommand = (byte)cmd;
            }
        }

        /// <summary>
        /// This function sends commands to the device
        /// </summary>
        /// <param name="packet">Array of commands to be sent to the device</param>
        /// <param name="cmd">Command type to be sent across the port</param>
        private bool SendPacket(byte[] packet, DeviceCommand cmd)
        {
            // Same write and command-code rules as the framed overload, but the caller supplies
            // the finished frame and gets the success flag back.
            bool ok = true;
            Console.WriteLine("SendPacket");
            try
            {
                SerialPort comPort = GetOpenPort(comPortNumber);

                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();

                comPort.Write(packet, 0, packet.Length);
            }
            catch (InvalidOperationException ex)
            {
                Log.Error(ex, "{Action} failed.", "NordDataLoggerBase.SendPacket");
                ok = false;
            }
            catch (System.IO.IOException ex)
            {
                Log.Error(ex, "{Action} failed.", "NordDataLoggerBase.SendPacket");
                ok = false;
            }

            if (ok)
            {
                currentCommand = (byte)cmd;
            }

            return ok;
        }

        /// <summary>
        /// Sums the bytes from index 2 up to but not including the last two (checksum slot and
        /// trailer), wrapping at 8 bits, and returns the complement, matching SendPacket's
        /// checksum. Example: bytes 0x0C, 0x03, 0x00, 0xE8, 0x03 sum to 0xFA, giving 0x05.
        /// </summary>
        private byte CreateCRC(byte[] bytes)
        {
            byte crc = 0;

            for (int i = 2; i < bytes.Length - 2; i++)
            {
                crc += bytes[i];
            }

            return (byte)~crc;
        }
    }
}
