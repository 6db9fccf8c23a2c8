namespace EvraDex.Common
{
    /// <summary>
    /// The GNSS record of one second of video. A new packet has every part, all zero, so the
    /// report windows can start from one.
    /// </summary>
    public class GNSSPacket
    {
        /// <summary>
        /// Byte offset of the record's transport packet in the file.
        /// </summary>
        public long Position { get; set; }
        public RMCInfo RMC { get; set; } = new RMCInfo();
        public SPCNTInfo SPCNT { get; set; } = new SPCNTInfo();
        public ID2Info ID2 { get; set; } = new ID2Info();
        public ID3Info ID3 { get; set; } = new ID3Info();
        public PINInfo PIN { get; set; } = new PINInfo();

        /// <summary>
        /// Five acceleration samples each, 0.2 s apart, in 1/4096 g.
        /// </summary>
        public FBInfo[] FB { get; set; } = { new FBInfo(), new FBInfo(), new FBInfo(), new FBInfo(), new FBInfo() };
        public LRInfo[] LR { get; set; } = { new LRInfo(), new LRInfo(), new LRInfo(), new LRInfo(), new LRInfo() };
        public UDInfo[] UD { get; set; } = { new UDInfo(), new UDInfo(), new UDInfo(), new UDInfo(), new UDInfo() };
    }

    public class RMCInfo
    {
        /// <summary>
        /// "A" for a valid fix, "V" for none.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Decimal degrees, south negative.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Decimal degrees, west negative.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Knots, as in NMEA RMC.
        /// </summary>
        public double Speed { get; set; }
    }

    /// <summary>
    /// Speed-pulse counts of the first and second half-second.
    /// </summary>
    public class SPCNTInfo
    {
        public uint SpcntNum { get; set; }
        public uint SpcntNum1 { get; set; }
    }

    /// <summary>
    /// Driver code.
    /// </summary>
    public class ID2Info
    {
        public string id2 { get; set; }
    }

    /// <summary>
    /// Vehicle code, the divisor of the pulse speed formula.
    /// </summary>
    public class ID3Info
    {
        public uint id3 { get; set; }
    }

    /// <summary>
    /// Signal inputs. PinBrake is the first half-second, PinBrake1 the second.
    /// </summary>
    public class PINInfo
    {
        public bool PinBrake { get; set; }
        public bool PinBrake1 { get; set; }
        public bool PinTurnRight { get; set; }
        public bool PinTurnLeft { get; set; }
        public bool PinManual { get; set; }
    }

    public class FBInfo
    {
        public int VeloFB { get; set; }
    }

    public class LRInfo
    {
        public int VeloLR { get; set; }
    }

    public class UDInfo
    {
        public int VeloUD { get; set; }
    }
}
