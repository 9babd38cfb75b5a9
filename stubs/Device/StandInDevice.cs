// Stands in for a NordBord or ForceFrame on its USB serial port: answers the data logger's packets
// (framing and stream layout shared with 002: DevicePacket, DeviceResponse, MeasureMode, SampleStreamDecoder)
// over a pseudo-terminal. While started it streams samples whose forces rise and fall once every two seconds.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Prirarel.RalriVex.Win32.USB;

namespace Prirarel.RalriVex.DeviceStandIn
{
    public sealed class StandInDevice : IDisposable
    {
        private const double PullSeconds = 1.0;
        private const double PeriodSeconds = 2.0;
        private const double SensitivityMvv = 2.0;

        private readonly bool forceFrame;
        private readonly int attachmentType;
        private readonly PseudoTerminal terminal = new PseudoTerminal();
        private readonly Dictionary<int, List<(short Acd, short Cal)>> calibrationTables = new Dictionary<int, List<(short, short)>>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Thread reader;
        private volatile bool running = true;
        private byte[] serialDigits;
        private int sampleRate = 50;
        private Thread streamer;
        private volatile bool streaming;

        public StandInDevice(bool forceFrame, string serialNumber, int attachmentType)
        {
            this.forceFrame = forceFrame;
            this.attachmentType = attachmentType;
            serialDigits = serialNumber.Select(c => (byte)(c - '0')).ToArray();

            // One point per channel: 1000 N (in 1/4 N)
            for (int channel = 0; channel < 4; channel++)
            {
                calibrationTables[channel] = new List<(short, short)> { (Acd(1000.0), 4000) };
            }

            reader = new Thread(ReadPackets) { IsBackground = true };
            reader.Start();
        }

        public string PortName => terminal.SlaveName;

        public void Dispose()
        {
            streaming = false;
            running = false;
            streamer?.Join();
            reader.Join();
            terminal.Dispose();
        }

        private void ReadPackets()
        {
            var received = new List<byte>();
            var buffer = new byte[4096];

            while (running)
            {
                received.AddRange(buffer.Take(terminal.Read(buffer, 50)));

                while (received.Count >= 6)
                {
                    if (received[0] != DevicePacket.StartOfPacket || received[1] != DevicePacket.StartOfPacket)
                    {
                        received.RemoveAt(0);
                        continue;
                    }

                    int length = received[3] + 6;

                    if (received.Count < length)
                    {
                        break;
                    }

                    var packet = received.Take(length).ToArray();
                    received.RemoveRange(0, length);

                    try
                    {
                        Answer(DeviceResponse.FromReponsePacket(packet, 0));
                    }
                    catch (DevicePacketException)
                    {
                        Send(DeviceCommand.Nack);
                    }
                }
            }
        }

        private void Answer(DeviceResponse request)
        {
            var data = request.Data;

            // A USB device answers a millisecond or more later: the data logger sets the command that routes the answer just after writing
            Thread.Sleep(2);

            switch (request.DataType)
            {
                case DeviceCommand.ReqVersion:
                    Send(DeviceCommand.AnsVersion, Encoding.ASCII.GetBytes(forceFrame ? "GBAR HW2R0 FW1R1" : "NORDBORD HW2R0 FW1R1"));
                    break;

                case DeviceCommand.GetSerialNo:
                    Send(DeviceCommand.AnsSerialNo, serialDigits);
                    break;

                case DeviceCommand.SetSerialNo:
                    serialDigits = data;
                    Send(DeviceCommand.Ack);
                    break;

                case DeviceCommand.GetDeviceType:
                    Send(DeviceCommand.AnsDeviceType, (byte)attachmentType);
                    break;

                case DeviceCommand.SetSampFreq:
                    sampleRate = data[0] | (data[1] << 8);
                    Send(DeviceCommand.Ack);
                    break;

                case DeviceCommand.ReqCalTable:
                    Send(DeviceCommand.AnsCalTable, calibrationTables[data[0] & 3]
                        .SelectMany(point => BitConverter.GetBytes(point.Acd).Concat(BitConverter.GetBytes(point.Cal))).ToArray());
                    break;

                case DeviceCommand.ClrCalTable:
                    calibrationTables[data[0] & 3].Clear();
                    Send(DeviceCommand.Ack);
                    break;

                case DeviceCommand.AddCalPointDirect:
                    calibrationTables[data[0] & 3].Add((BitConverter.ToInt16(data, 1), BitConverter.ToInt16(data, 3)));
                    Send(DeviceCommand.Ack);
                    break;

                case DeviceCommand.AddCalPoint:
                    calibrationTables[data[0] & 3].Add((Acd(BitConverter.ToInt16(data, 1) / 4.0), BitConverter.ToInt16(data, 1)));
                    Send(DeviceCommand.Ack);
                    break;

                case DeviceCommand.StartMeas:
                case DeviceCommand.TriggerStart:
                case DeviceCommand.StartMeasWNegative:
                    StartStream(DefaultMode(request.DataType), DeviceCommand.Stream);
                    break;

                case DeviceCommand.StartMeasWCounter:
                case DeviceCommand.TriggerStartWCounter:
                case DeviceCommand.StartMeasWCounterNegative:
                    StartStream(DefaultMode(request.DataType), DeviceCommand.StreamWCounter);
                    break;

                case DeviceCommand.StartMeasExt:
                    // data[0] is the stream (0 = main), then the measure mode
                    StartStream(MeasureMode.FromDataPacket(data, 1), DeviceCommand.StreamDataExt);
                    break;

                case DeviceCommand.Stop:
                    StopStream();
                    Send(DeviceCommand.Stopped);
                    break;

                default:
                    Send(DeviceCommand.Ack);
                    break;
            }
        }

        private MeasureMode DefaultMode(DeviceCommand command)
        {
            var mode = MeasureMode.DefaultForCommand(command, DeviceType);
            mode.SampleRate = sampleRate;
            return mode;
        }

        private DeviceType DeviceType => forceFrame ? DeviceType.ForceFrame : DeviceType.KneeBar;

        // The ADC value of a force on the stand-in's load cells (2 mV/V), as NordDataLoggerBase.AddCalcPointDirect reckons it
        private static short Acd(double newtons) => (short)Math.Floor(newtons / 981.0 * (SensitivityMvv / 1000.0) * 64.0 * Math.Pow(2.0, 17.0));

        // The pull of each channel: NordBord left and right legs; ForceFrame outer left, inner left, inner right, outer right,
        // pressed (negative) as the legs squeeze the inner pads (adduction) and push the outer ones away (abduction)
        private double[] Forces(double time)
        {
            double phase = time % PeriodSeconds;
            double pull = phase < PullSeconds ? Math.Sin(Math.PI * phase / PullSeconds) : 0.0;
            var peaks = forceFrame ? new[] { -200.0, -300.0, -280.0, -220.0 } : new[] { 300.0, 280.0, 0.0, 0.0 };

            return peaks.Select(peak => peak * pull).ToArray();
        }

        private void StartStream(MeasureMode mode, DeviceCommand fullSampleCommand)
        {
            StopStream();
            Send(DeviceCommand.Ack);

            var encoder = new SampleStreamDecoder(mode, DeviceType, forceFrame);
            streaming = true;
            streamer = new Thread(() =>
            {
                var started = clock.Elapsed.TotalSeconds;

                for (uint sample = 0; streaming; sample++)
                {
                    double time = sample / (double)mode.SampleRate;

                    while (streaming && clock.Elapsed.TotalSeconds - started < time)
                    {
                        Thread.Sleep(1);
                    }

                    terminal.Write(encoder.ToResponsePacket(fullSampleCommand, Forces(time), sample));
                }
            }) { IsBackground = true };
            streamer.Start();
        }

        private void StopStream()
        {
            streaming = false;
            streamer?.Join();
            streamer = null;
        }

        private void Send(DeviceCommand command, params byte[] data)
        {
            terminal.Write(DevicePacket.CreateCommandPacket(command, data));
        }
    }
}
