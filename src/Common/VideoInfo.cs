using System.Collections.Generic;

namespace EvraDex.Common
{
    /// <summary>
    /// One loaded recording: the file chosen, the file the player opens (the decrypted copy in
    /// tmp, or the file itself) and the GNSS records read from it.
    /// </summary>
    public class VideoInfo
    {
        public string InputPath { get; set; }

        /// <summary>
        /// Null when decryption failed; LoadVideo then closes the player.
        /// </summary>
        public string OutputPath { get; set; }

        /// <summary>
        /// One record per second of video, in file order. Empty until records are read.
        /// </summary>
        public List<GNSSPacket> Packets { get; set; } = new List<GNSSPacket>();
    }
}
