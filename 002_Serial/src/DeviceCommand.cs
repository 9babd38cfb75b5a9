/*
 * Gives named one-byte codes for device traffic, so every value must fit 0x00 to 0xFF. Most
 * requests are followed by an answer code one higher: ReqVersion 0x00 pairs with AnsVersion 0x01,
 * and GetSerialNo 0x1d with AnsSerialNo 0x1e. A few names are aliases sharing a code with another
 * member.
 */
namespace Prirarel.RalriVex.Win32.USB
{
    public enum DeviceCommand : byte
    {
        ReqVersion = 0x00,
        AnsVersion = 0x01,

        StartMeas = 0x02,
        Stream = 0x03,
        Stop = 0x04,
        Stopped = 0x05,

        ReqADC = 0x06,
        AnsADC = 0x07,
        TriggerStart = 0x08,
        Ack = 0x09,
        Nack = 0x0a,

        CalStream = 0x0b,
        AddCalPoint = 0x0c,
        ClrCalTable = 0x0d, // 13
        /// <summary>
        /// Shares 0x0d with ClrCalTable, so a switch cannot list both names as cases, and ToString
        /// on 0x0d may return either name.
        /// </summary>
        ClearCalibrationTable = ClrCalTable,
        ReqCalTable = 0x0e, // 14
        GetCalibrationTable = ReqCalTable,
        AnsCalTable = 0x0f, // 15
        KeepTestAlive = 0x10,   // 16
        ResendData = 0x11,      // 17
        SetSampFreq = 0x12, // 18
        ZeroCal = 0x13,     // 19
        StartMeasWCounter = 0x14,   // 20
        TriggerStartWCounter = 0x15, // 21
        StreamWCounter = 0x16,      // 22
        StartMeasWNegative = 0x17,  // 23
        AddCalPointDirect = 0x18,   // 24
        StartMeasWCounterNegative = 0x19, // 25
        GetUniqueID = 0x1a, // 26
        AnsUniqueID = 0x1b, // 27
        SetSerialNo = 0x1c, // 28
        GetSerialNo = 0x1d, // 29
        AnsSerialNo = 0x1e, // 30
        GetDeviceType = 0x1F, // 31
        AnsDeviceType = 0x20,// 32
        /// <summary>
        /// No member uses 0x22, so casting 0x22 to this enum still compiles and runs, but
        /// Enum.IsDefined returns false.
        /// </summary>
        StartBootMode = 0x21,// 33

        FlashPwrLED = 0x23,// 35

        ReqPlatformTable = 0x24,// 36
        AnsPlatformTable = 0x25,// 37

        RestartDevice = 0x26, // 38
        GetSingleSample = 0x27, // 39
        AnsSingleSample = 0x28, // 40
        SetSerialBridge = 0x29,//41
        SetSettings = 0x2A,//42
        GetSettings = 0x2B,//43
        AnsSettings = 0x2C,//44
        SetPlateHWDetails = 0x2D,//45
        GetMeasMode = 0x2E,//46
        AnsMeasMode = 0x2F,//47
        StartMeasExt = 0x30,//48
        /// <summary>
        /// Shares 0x30 with StartMeasExt, so a received 0x30 cannot tell the two names apart.
        /// </summary>
        SetMeasModeMainStream = StartMeasExt, // the mode packet starts the main stream
        StreamDataExt = 0x31,
        StreamDataExtDelta = 0x32,
        GetComsStatus = 0x33,
        AnsComsStatus = 0x34,
        // Bootloader Control
        StartFWUpdate = 0x35,
        FWUpdateProgress = 0x36,
        /// <summary>
        /// Codes 0x37 to 0x39 have no member here.
        /// </summary>
        GetPowerStatus = 0x3A,
        AnsPowerStatus = 0x3B,

        FileTransferStart = 0x70,
        FileTransferData = 0x71,
        FileTransferEnd = 0x72,

        ChipID = 0xF0, 
        Upload = 0xF1,
        FirmwareUpgrade = 0xF2,
        BootNew = 0xF3,

        /// <summary>
        /// Any takes 0xFF, the top of the byte range.
        /// </summary>
        Any = 0xFF,
    }
}
