using FFmpeg.AutoGen;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;


namespace EvraDex.Helper
{
    // A very simple InputStream implementation that allows us to read files only
    public sealed class FileInputStream : Unosquare.FFME.Common.IMediaInputStream, System.IDisposable
    {
        // synchronizes the read operations
        private readonly object ReadLock = new object();

        // The read buffer in stream bytes. We will let FFmpeg tell us the size of this
        // buffer with every read.
        private readonly byte[] ReadBuffer;

        // Keep an instance of the stream so we can close it at the end
        private readonly FileStream BackingStream;
        // Creates a FileInputStream from a specific path
        /// <summary>
        /// Initializes a new instance of the <see cref="FileInputStream"/> class.
        /// </summary>
        /// <param name="path">The file path.</param>
        public FileInputStream(string path)
        {
            // Convert the given path to a Fully Qualified path
            var fullPath = new FileInfo(path).FullName;

            // Open the file stream reader
            BackingStream = File.OpenRead(fullPath);

            // Create the stream URI. Not needed, but we do so in case some
            // code needs to use it.

            const string replaceText = "file://";
            var uriTemp = new Uri(fullPath);
            var uriDef = uriTemp.ToString().Replace(replaceText, FileInputStream.Scheme);
            StreamUri = new Uri(uriDef);

            // It is ok to make the CanSeek flag constant.
            CanSeek = true;

            // Create the managed buffer
            ReadBuffer = new byte[ReadBufferLength];
        }

        /// <summary>
        /// Gets the URI protocol used to access this stream.
        /// </summary>
        public static string Scheme { get { return "customfile://"; } }

        /// <summary>
        /// Reads the specified buffer length.
        /// </summary>
        /// <param name="opaque">The opaque.</param>
        /// <param name="targetBuffer">The target buffer.</param>
        /// <param name="targetBufferLength">Length of the target buffer.</param>
        public unsafe int Read(void* opaque, byte* targetBuffer, int targetBufferLength)
        {
            // Read and Seek share one lock, so a seek cannot move the file position in the middle
            // of a read.
            lock (ReadLock)
            {
                // We ignore the target buffer, we use our own buffer with every read.
                try
                {
                    // Reads up to ReadBufferLength (16,384 bytes), and never more than the target
                    // can hold.
                    var bytesRead = BackingStream.Read(ReadBuffer, 0, Math.Min(ReadBuffer.Length, targetBufferLength));

                    // Copy the bytes read from the stream managed buffer into the target unmanaged buffer
                    if (bytesRead > 0)
                    {
                        Marshal.Copy(ReadBuffer, 0, (IntPtr)targetBuffer, bytesRead);
                    }

                    // At end of file this returns 0, not AVERROR_EOF.
                    return bytesRead;
                }
                catch (Exception)
                {
                    // Any read failure, including reads after Dispose, is reported as end of
                    // stream.
                    return ffmpeg.AVERROR_EOF;
                }

            }
        }

        /// <summary>
        /// Seeks the specified offset.
        /// </summary>
        /// <param name="opaque">The opaque.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="whence">The whence.</param>
        public unsafe long Seek(void* opaque, long offset, int whence)
        {
            lock (ReadLock)
            {
                // AVSEEK_SIZE asks for the total length without moving. Every other whence value
                // is treated as an absolute offset from the start.
                try
                {
                    // The buffer length request
                    return whence == ffmpeg.AVSEEK_SIZE
                        ? BackingStream.Length
                        : BackingStream.Seek(offset, SeekOrigin.Begin);
                }
                catch
                {
                    // Seek failures are also reported as end of stream.
                    return ffmpeg.AVERROR_EOF;
                }
            }
        }

        /// <summary>
        /// The URL of this stream
        /// </summary>
        public Uri StreamUri { get; }

        /// <summary>
        /// Gets a value indicating whether this stream supports seeking.
        /// </summary>
        public bool CanSeek { get; }

        /// <summary>
        /// Gets the length of the read buffer that FFmpeg needs to use for the data blocks during reads.
        /// </summary>
        public int ReadBufferLength { get => 1024 * 16; }

        /// <summary>
        /// No initialization callbacks are supplied to FFME for this stream.
        /// </summary>
        Unosquare.FFME.Common.InputStreamInitializing Unosquare.FFME.Common.IMediaInputStream.OnInitializing { get => null; }
        Unosquare.FFME.Common.InputStreamInitialized Unosquare.FFME.Common.IMediaInputStream.OnInitialized { get => null; }

        /// <summary>
        /// Disposing closes the file. Later reads and seeks throw inside their try blocks and
        /// return AVERROR_EOF.
        /// </summary>
        public void Dispose()
        {
            BackingStream?.Dispose();
        }
    }
}
