// Stand-in for the FFME.Windows media player (not served by the package registry here): the
// playback states, event arguments and custom input stream contract of Unosquare.FFME.Common that
// the application uses.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Unosquare.FFME.Common
{
    public enum MediaPlaybackState
    {
        Close,
        Play,
        Pause,
        Stop
    }

    public enum MediaLogMessageType
    {
        Warning,
        Error
    }

    /// <summary>
    /// Options applied to a media source while it opens.
    /// </summary>
    public sealed class MediaOptions
    {
        /// <summary>
        /// FFmpeg filter graph applied to the video frames.
        /// </summary>
        public string VideoFilter { get; set; }

        /// <summary>
        /// When false, seeking shows the intermediate frames while scrubbing.
        /// </summary>
        public bool IsFluidSeekingDisabled { get; set; }
    }

    public sealed class MediaOpeningEventArgs : EventArgs
    {
        internal MediaOpeningEventArgs(MediaOptions options)
        {
            Options = options;
        }

        public MediaOptions Options { get; }
    }

    public sealed class MediaOpenedEventArgs : EventArgs
    {
        internal MediaOpenedEventArgs()
        {
        }
    }

    public sealed class MediaLogMessageEventArgs : EventArgs
    {
        internal MediaLogMessageEventArgs(MediaLogMessageType messageType, string message)
        {
            MessageType = messageType;
            Message = message;
        }

        public MediaLogMessageType MessageType { get; }

        public string Message { get; }
    }

    /// <summary>
    /// Decoder state reported with each rendered video frame.
    /// </summary>
    public interface IMediaEngineState
    {
        bool HasAudio { get; }

        long PacketBufferLength { get; }

        int PacketBufferCount { get; }
    }

    /// <summary>
    /// A 32-bit BGRA frame buffer.
    /// </summary>
    public sealed class BitmapDataBuffer
    {
        internal BitmapDataBuffer(IntPtr scan0, int stride, int pixelWidth, int pixelHeight)
        {
            Scan0 = scan0;
            Stride = stride;
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
        }

        public IntPtr Scan0 { get; }

        public int Stride { get; }

        public int PixelWidth { get; }

        public int PixelHeight { get; }

        /// <summary>
        /// Wraps the buffer in a GDI+ bitmap without copying it, so drawing on the bitmap draws on
        /// the frame.
        /// </summary>
        public Bitmap CreateDrawingBitmap() =>
            new Bitmap(PixelWidth, PixelHeight, Stride, PixelFormat.Format32bppRgb, Scan0);
    }

    public sealed class RenderingVideoEventArgs : EventArgs
    {
        internal RenderingVideoEventArgs(BitmapDataBuffer bitmap, IMediaEngineState engineState,
            TimeSpan startTime, TimeSpan clock, long pictureNumber)
        {
            Bitmap = bitmap;
            EngineState = engineState;
            StartTime = startTime;
            Clock = clock;
            PictureNumber = pictureNumber;
        }

        public BitmapDataBuffer Bitmap { get; }

        public IMediaEngineState EngineState { get; }

        public TimeSpan StartTime { get; }

        public TimeSpan Clock { get; }

        public long PictureNumber { get; }
    }

    /// <summary>
    /// Called before the input context of a custom stream is initialized.
    /// </summary>
    public delegate void InputStreamInitializing(string mediaSource);

    /// <summary>
    /// Called after the input context of a custom stream has been initialized.
    /// </summary>
    public delegate void InputStreamInitialized(string mediaSource);

    /// <summary>
    /// A custom input stream that FFmpeg reads through callbacks.
    /// </summary>
    public unsafe interface IMediaInputStream : IDisposable
    {
        Uri StreamUri { get; }

        bool CanSeek { get; }

        int ReadBufferLength { get; }

        InputStreamInitializing OnInitializing { get; }

        InputStreamInitialized OnInitialized { get; }

        int Read(void* opaque, byte* targetBuffer, int targetBufferLength);

        long Seek(void* opaque, long offset, int whence);
    }
}
