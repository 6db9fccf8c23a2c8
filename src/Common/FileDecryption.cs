using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using log4net;

namespace EvraDex.Common
{
    /// <summary>
    /// Reads the recorder's files: an MPEG transport stream whose A file carries one GNSS record
    /// per second on PID 0x0300. An encrypted recording is the same file with every byte XOR 0xA5.
    /// </summary>
    public static class FileDecryption
    {
        static ILog logger = LogManager.GetLogger("FileDecryption");

        private const int PacketSize = 188;
        private const byte SyncByte = 0x47;
        private const int GnssPid = 0x0300;
        private const byte Key = 0xA5;
        private const string Tag = "$GNSS";
        // Tag, Status, Latitude, Longitude, Speed, SpcntNum, SpcntNum1, ID2, ID3, five pins,
        // and five samples each of FB, LR and UD.
        private const int FieldCount = 29;

        /// <summary>
        /// The GNSS records of a plain recording, in file order. Throws when the file can't be read;
        /// a record that doesn't parse is skipped.
        /// </summary>
        public static List<GNSSPacket> DecryptGNSS(string path)
        {
            var packets = new List<GNSSPacket>();
            var buffer = new byte[PacketSize];
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 65536))
            {
                long position = 0;
                // A short packet at the end of the file is left out.
                while (ReadPacket(stream, buffer))
                {
                    GNSSPacket packet = ParsePacket(buffer, position);
                    if (packet != null)
                    {
                        packets.Add(packet);
                    }
                    position += PacketSize;
                }
            }
            return packets;
        }

        /// <summary>
        /// Writes the decrypted copy to the tmp folder beside the executable, under the same file
        /// name, and reads its GNSS records when readGnss is true. On any failure OutputPath stays
        /// null and Packets empty.
        /// </summary>
        public static Task<VideoInfo> DecryptFile(string path, bool readGnss)
        {
            return Task.Run(() =>
            {
                var info = new VideoInfo { InputPath = path };
                try
                {
                    string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp");
                    Directory.CreateDirectory(folder);
                    string output = Path.Combine(folder, Path.GetFileName(path));

                    using (var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 65536))
                    using (var copy = new FileStream(output, FileMode.Create, FileAccess.Write, FileShare.None, 65536))
                    {
                        var buffer = new byte[65536];
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            for (int i = 0; i < read; i++)
                            {
                                buffer[i] ^= Key;
                            }
                            copy.Write(buffer, 0, read);
                        }
                    }

                    if (readGnss)
                    {
                        info.Packets = DecryptGNSS(output);
                    }
                    info.OutputPath = output;
                }
                catch (Exception ex)
                {
                    logger.Error("DecryptFile:" + path, ex);
                }
                return info;
            });
        }

        private static bool ReadPacket(Stream stream, byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int read = stream.Read(buffer, total, buffer.Length - total);
                if (read == 0)
                {
                    return false;
                }
                total += read;
            }
            return true;
        }

        /// <summary>
        /// The record carried by one transport packet, or null when the packet is not on the GNSS
        /// PID or its record doesn't parse.
        /// </summary>
        private static GNSSPacket ParsePacket(byte[] packet, long position)
        {
            if (packet[0] != SyncByte)
                return null;

            int pid = ((packet[1] & 0x1F) << 8) | packet[2];
            if (pid != GnssPid)
                return null;

            // The payload follows the header, or the adaptation field when byte 3 says one is
            // present; byte 4 is its length.
            int start = 4;
            if ((packet[3] & 0x20) != 0)
            {
                start += 1 + packet[4];
            }

            // The record is ASCII up to the first 0x00 or 0xFF (stuffing).
            int end = start;
            while (end < PacketSize && packet[end] != 0x00 && packet[end] != 0xFF)
            {
                end++;
            }
            if (end <= start)
                return null;

            return ParseRecord(Encoding.ASCII.GetString(packet, start, end - start), position);
        }

        private static GNSSPacket ParseRecord(string text, long position)
        {
            string[] fields = text.Split(',');
            if (fields.Length != FieldCount || fields[0] != Tag)
                return null;

            try
            {
                var item = new GNSSPacket { Position = position };
                item.RMC.Status = fields[1];
                item.RMC.Latitude = double.Parse(fields[2], CultureInfo.InvariantCulture);
                item.RMC.Longitude = double.Parse(fields[3], CultureInfo.InvariantCulture);
                item.RMC.Speed = double.Parse(fields[4], CultureInfo.InvariantCulture);
                item.SPCNT.SpcntNum = uint.Parse(fields[5], CultureInfo.InvariantCulture);
                item.SPCNT.SpcntNum1 = uint.Parse(fields[6], CultureInfo.InvariantCulture);
                item.ID2.id2 = fields[7];
                item.ID3.id3 = uint.Parse(fields[8], CultureInfo.InvariantCulture);
                item.PIN.PinBrake = ParsePin(fields[9]);
                item.PIN.PinBrake1 = ParsePin(fields[10]);
                item.PIN.PinTurnRight = ParsePin(fields[11]);
                item.PIN.PinTurnLeft = ParsePin(fields[12]);
                item.PIN.PinManual = ParsePin(fields[13]);
                for (int i = 0; i < 5; i++)
                {
                    item.FB[i].VeloFB = int.Parse(fields[14 + i], CultureInfo.InvariantCulture);
                    item.LR[i].VeloLR = int.Parse(fields[19 + i], CultureInfo.InvariantCulture);
                    item.UD[i].VeloUD = int.Parse(fields[24 + i], CultureInfo.InvariantCulture);
                }
                return item;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        private static bool ParsePin(string field)
        {
            return int.Parse(field, CultureInfo.InvariantCulture) != 0;
        }
    }
}
