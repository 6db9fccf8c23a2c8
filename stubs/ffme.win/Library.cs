// Stand-in for the FFME.Windows media player (not served by the package registry here): the
// library settings the application sets at startup. This stand-in does not decode, so it loads
// no FFmpeg binaries.
namespace Unosquare.FFME
{
    public static class Library
    {
        /// <summary>
        /// Folder the real library loads the FFmpeg binaries from.
        /// </summary>
        public static string FFmpegDirectory { get; set; }

        /// <summary>
        /// Whether the real library renders video on its own dispatcher thread.
        /// </summary>
        public static bool EnableWpfMultiThreadedVideo { get; set; }

        /// <summary>
        /// The real library loads the FFmpeg binaries from <see cref="FFmpegDirectory"/> here and
        /// throws when it cannot. The stand-in decodes nothing, so there is nothing to load and it
        /// always succeeds.
        /// </summary>
        public static bool LoadFFmpeg() => true;
    }
}
