/*
 * Checks the FileDecryption API against transport-stream files built in memory from 188-byte
 * packets that carry "$GNSS" text records. DecryptGNSS gets plain packets and must keep only
 * well-formed records on PID 0x300, in file order, each with its byte offset. DecryptFile gets a
 * copy XORed with 0xA5 and must write the plain bytes into a tmp folder beside the test binaries,
 * parsing records only when asked. Each test instance works in its own temporary directory, which
 * Dispose deletes recursively.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EvraDex.Common;
using Xunit;

namespace EvraDex.Tests
{
    public class FileDecryptionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh directory and no
        /// files carry over.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// Each record has 13 scalar fields followed by three groups of five velocity values, 28
        /// fields after the "$GNSS" tag in all.
        /// </summary>
        const string R1 = "$GNSS,A,35.681236,139.767125,12.5,120,118,0000AB12,12,1,0,0,1,0,100,-200,300,-400,500,10,20,30,40,50,4096,4000,4100,4050,4096";
        const string R2 = "$GNSS,V,-33.5,-70.25,0,1,2,D2,7,0,1,1,0,1,1,2,3,4,5,6,7,8,9,10,11,12,13,14,15";

        // One transport packet with the payload start flag set, stuffed with 0xFF.
        static byte[] Packet(int pid, string text, int adaptation = -1)
        {
            var p = Enumerable.Repeat((byte)0xFF, 188).ToArray();
            // Sync byte 0x47, then the payload start bit 0x40 ORed with the PID's top bits; 0x10
            // means payload only, continuity counter 0.
            p[0] = 0x47; p[1] = (byte)(0x40 | pid >> 8); p[2] = (byte)pid; p[3] = 0x10;
            int start = 4;
            // 0x30 adds an adaptation field whose length byte sits at offset 4, so the text starts
            // at 5 + adaptation, e.g. offset 12 for length 7.
            if (adaptation >= 0) { p[3] = 0x30; p[4] = (byte)adaptation; start = 5 + adaptation; }
            Encoding.ASCII.GetBytes(text).CopyTo(p, start);
            return p;
        }

        // The record's fields in file order, to compare with the text written.
        static string Dump(GNSSPacket g) => "$GNSS," + string.Join(",", new object[] {
                g.RMC.Status, g.RMC.Latitude, g.RMC.Longitude, g.RMC.Speed, g.SPCNT.SpcntNum, g.SPCNT.SpcntNum1, g.ID2.id2, g.ID3.id3,
                g.PIN.PinBrake, g.PIN.PinBrake1, g.PIN.PinTurnRight, g.PIN.PinTurnLeft, g.PIN.PinManual }
            .Concat(g.FB.Select(x => (object)x.VeloFB)).Concat(g.LR.Select(x => (object)x.VeloLR)).Concat(g.UD.Select(x => (object)x.VeloUD))
            .Select(o => o is bool b ? (b ? "1" : "0") : Convert.ToString(o, CultureInfo.InvariantCulture)));

        /// <summary>
        /// Returns the full path so the call under test reads the file just written.
        /// </summary>
        string Write(string name, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(dir, name), data);
            return Path.Combine(dir, name);
        }

        [Fact]
        public void DecryptGNSS_ReadsRecordsOnTheGnssPidInFileOrder()
        {
            // A comma decimal culture must not change how numbers are read.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // Only the first and sixth packets are valid; the $GPRMC tag and the non-numeric speed
            // "x" must also be rejected.
            string path = Write("20240501_120000A.ts", new[] {
                Packet(0x300, R1 + "\0,9"),             // ends at 0x00
                Packet(0x100, R2),                      // other PID
                Packet(0x300, "$GNSS,A,1"),             // wrong field count
                Packet(0x300, "$GPRMC" + R1.Substring(5)),
                Packet(0x300, R1.Replace("12.5", "x")),
                Packet(0x300, R2, 7),                   // behind an adaptation field
            }.SelectMany(p => p).ToArray());

            var packets = FileDecryption.DecryptGNSS(path);

            // Dump rebuilds the text in invariant form, so an exact match shows that "12.5", the
            // negatives and the 1/0 flags were parsed correctly and that ",9" after the 0x00 was
            // dropped.
            Assert.Equal(new[] { R1, R2 }, packets.Select(Dump));
            // Position is the packet's byte offset in the file: 0 for the first, 188 * 5 = 940 for
            // the sixth.
            Assert.Equal(new long[] { 0, 188 * 5 }, packets.Select(p => p.Position));
        }

        [Fact]
        public async Task DecryptFile_WritesThePlainCopyIntoTmp()
        {
            string tmp = Path.Combine(AppContext.BaseDirectory, "tmp");
            // Deleting tmp first means the file checked below can only come from this call.
            if (Directory.Exists(tmp)) Directory.Delete(tmp, true);
            byte[] plain = Packet(0x300, R1).Concat(Packet(0x300, R2)).ToArray();
            // Every byte is XORed with 0xA5, and the output must equal plain byte for byte.
            string path = Write("20240501_120000A_SAV1.ts", plain.Select(b => (byte)(b ^ 0xA5)).ToArray());

            var info = await FileDecryption.DecryptFile(path, true);

            Assert.Equal(path, info.InputPath);
            Assert.Equal(Path.Combine(tmp, "20240501_120000A_SAV1.ts"), info.OutputPath);
            Assert.Equal(plain, File.ReadAllBytes(info.OutputPath));
            Assert.Equal(new[] { R1, R2 }, info.Packets.Select(Dump));

            // With false the copy is still written and OutputPath set, but no records are parsed.
            info = await FileDecryption.DecryptFile(path, false);
            Assert.NotNull(info.OutputPath);
            Assert.Empty(info.Packets);
        }

        [Fact]
        public async Task MissingFile_LeavesOutputPathNullAndDecryptGNSSThrows()
        {
            string missing = Path.Combine(dir, "missing.ts");

            // A missing input shows up as a null OutputPath rather than an exception, while
            // DecryptGNSS throws; ThrowsAny also accepts subclasses such as FileNotFoundException.
            Assert.Null((await FileDecryption.DecryptFile(missing, true)).OutputPath);
            Assert.ThrowsAny<IOException>(() => FileDecryption.DecryptGNSS(missing));
        }
    }
}
