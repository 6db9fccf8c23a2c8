// Stand-in for the FFME.Windows media player (not served by the package registry here): the
// MediaElement control with the members the application uses. It decodes and renders nothing (a
// black area); it keeps the player's state (source, playback state, position, duration, speed,
// volume) the way the real control reports it, so the code driving the three players runs its
// normal paths. While playing, a dispatcher timer moves the position by the elapsed time times
// SpeedRatio; at the end it stops there and raises MediaEnded.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Unosquare.FFME.Common;

namespace Unosquare.FFME
{
    public class MediaElement : UserControl
    {
        /// <summary>
        /// Without a decoder the real length of a clip is unknown, so an open source reports the
        /// recorder's one-minute clip length.
        /// </summary>
        private static readonly TimeSpan NominalDuration = TimeSpan.FromMinutes(1);

        /// <summary>
        /// One frame at 30 frames per second, the distance a frame step moves.
        /// </summary>
        private static readonly TimeSpan FrameStep = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 30);

        private readonly DispatcherTimer _clock = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(40) };

        private DateTime _lastTick;

        /// <summary>
        /// The background lets WPF route clicks to the control.
        /// </summary>
        public MediaElement()
        {
            Background = Brushes.Black;
            _clock.Tick += OnClockTick;
        }

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source), typeof(Uri), typeof(MediaElement),
            new FrameworkPropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(TimeSpan), typeof(MediaElement),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                null, CoercePosition));

        private static readonly DependencyPropertyKey NaturalDurationPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(NaturalDuration), typeof(TimeSpan?), typeof(MediaElement),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty NaturalDurationProperty = NaturalDurationPropertyKey.DependencyProperty;

        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register(
            nameof(Volume), typeof(double), typeof(MediaElement),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SpeedRatioProperty = DependencyProperty.Register(
            nameof(SpeedRatio), typeof(double), typeof(MediaElement),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsMutedProperty = DependencyProperty.Register(
            nameof(IsMuted), typeof(bool), typeof(MediaElement),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ScrubbingEnabledProperty = DependencyProperty.Register(
            nameof(ScrubbingEnabled), typeof(bool), typeof(MediaElement),
            new FrameworkPropertyMetadata(true));

        private static readonly DependencyPropertyKey MediaStatePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(MediaState), typeof(MediaPlaybackState), typeof(MediaElement),
            new FrameworkPropertyMetadata(MediaPlaybackState.Close, OnMediaStateChanged));

        public static readonly DependencyProperty MediaStateProperty = MediaStatePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsPlayingPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsPlaying), typeof(bool), typeof(MediaElement),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsPlayingProperty = IsPlayingPropertyKey.DependencyProperty;

        public event EventHandler<MediaOpeningEventArgs> MediaOpening;

        public event EventHandler<MediaOpenedEventArgs> MediaOpened;

        public event EventHandler MediaStateChanged;

        /// <summary>
        /// Raised when playback reaches the end.
        /// </summary>
        public event EventHandler MediaEnded;

        // The events below belong to decoding, which this stand-in does not do; they exist so the
        // application's handlers attach as they do to the real player.
#pragma warning disable CS0067
        /// <summary>
        /// Raised by the real player when a source cannot be opened or decoded. The stand-in
        /// decodes nothing, so this is never raised.
        /// </summary>
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        /// <summary>
        /// Raised by the real player for each log message of its decoder. The stand-in has no
        /// decoder, so this is never raised.
        /// </summary>
        public event EventHandler<MediaLogMessageEventArgs> MessageLogged;

        /// <summary>
        /// Raised by the real player before each decoded frame is shown. The stand-in decodes no
        /// frames, so this is never raised.
        /// </summary>
        public event EventHandler<RenderingVideoEventArgs> RenderingVideo;
#pragma warning restore CS0067

        /// <summary>
        /// Setting a URI opens it; setting null closes the media.
        /// </summary>
        public Uri Source
        {
            get => (Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Kept between zero and <see cref="NaturalDuration"/>; zero while nothing is open.
        /// </summary>
        public TimeSpan Position
        {
            get => (TimeSpan)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>
        /// The frame shown at <see cref="Position"/>.
        /// </summary>
        public TimeSpan FramePosition => Position;

        /// <summary>
        /// Has a value while a source is open, null otherwise.
        /// </summary>
        public TimeSpan? NaturalDuration => (TimeSpan?)GetValue(NaturalDurationProperty);

        public TimeSpan? PlaybackStartTime => NaturalDuration.HasValue ? TimeSpan.Zero : (TimeSpan?)null;

        public TimeSpan? PlaybackEndTime => NaturalDuration;

        public TimeSpan? RemainingDuration => NaturalDuration - Position;

        public double Volume
        {
            get => (double)GetValue(VolumeProperty);
            set => SetValue(VolumeProperty, value);
        }

        public double SpeedRatio
        {
            get => (double)GetValue(SpeedRatioProperty);
            set => SetValue(SpeedRatioProperty, value);
        }

        public bool IsMuted
        {
            get => (bool)GetValue(IsMutedProperty);
            set => SetValue(IsMutedProperty, value);
        }

        public bool ScrubbingEnabled
        {
            get => (bool)GetValue(ScrubbingEnabledProperty);
            set => SetValue(ScrubbingEnabledProperty, value);
        }

        public MediaPlaybackState MediaState
        {
            get => (MediaPlaybackState)GetValue(MediaStateProperty);
            private set => SetValue(MediaStatePropertyKey, value);
        }

        public bool IsPlaying
        {
            get => (bool)GetValue(IsPlayingProperty);
            private set => SetValue(IsPlayingPropertyKey, value);
        }

        /// <summary>
        /// Opens the URI, reopening it when it is already the source, so MediaOpening and
        /// MediaOpened are raised every time.
        /// </summary>
        public Task<bool> Open(Uri uri)
        {
            Source = null;
            Source = uri;
            return Task.FromResult(Source != null);
        }

        public Task<bool> Close()
        {
            Source = null;
            return Task.FromResult(true);
        }

        public Task<bool> Play()
        {
            if (Source == null)
                return Task.FromResult(false);

            SetState(MediaPlaybackState.Play);
            return Task.FromResult(true);
        }

        public Task<bool> Pause()
        {
            if (Source == null)
                return Task.FromResult(false);

            SetState(MediaPlaybackState.Pause);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Stops and rewinds to the start.
        /// </summary>
        public Task<bool> Stop()
        {
            if (Source == null)
                return Task.FromResult(false);

            Position = TimeSpan.Zero;
            SetState(MediaPlaybackState.Stop);
            return Task.FromResult(true);
        }

        public Task<bool> Seek(TimeSpan position)
        {
            if (Source == null)
                return Task.FromResult(false);

            Position = position;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Pauses and moves one frame forward.
        /// </summary>
        public Task<bool> StepForward() => Step(FrameStep);

        /// <summary>
        /// Pauses and moves one frame back.
        /// </summary>
        public Task<bool> StepBackward() => Step(-FrameStep);

        private Task<bool> Step(TimeSpan offset)
        {
            if (Source == null)
                return Task.FromResult(false);

            SetState(MediaPlaybackState.Pause);
            Position += offset;
            return Task.FromResult(true);
        }

        private void SetState(MediaPlaybackState state)
        {
            IsPlaying = state == MediaPlaybackState.Play;
            if (IsPlaying)
            {
                _lastTick = DateTime.UtcNow;
                _clock.Start();
            }
            else
            {
                _clock.Stop();
            }
            MediaState = state;
        }

        private void OnClockTick(object sender, EventArgs e)
        {
            DateTime now = DateTime.UtcNow;
            Position += TimeSpan.FromTicks((long)((now - _lastTick).Ticks * SpeedRatio));
            _lastTick = now;
            if (Position >= NaturalDuration)
            {
                SetState(MediaPlaybackState.Pause);
                MediaEnded?.Invoke(this, EventArgs.Empty);
            }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (MediaElement)d;
            if (e.NewValue == null)
            {
                element.SetValue(NaturalDurationPropertyKey, null);
                element.CoerceValue(PositionProperty);
                element.SetState(MediaPlaybackState.Close);
                return;
            }

            // The options are handed to the handlers, as the real player does before it applies
            // them; there is no decoder here to apply them to.
            element.MediaOpening?.Invoke(element, new MediaOpeningEventArgs(new MediaOptions()));
            element.SetValue(NaturalDurationPropertyKey, NominalDuration);
            element.Position = TimeSpan.Zero;
            element.MediaOpened?.Invoke(element, new MediaOpenedEventArgs());
            element.SetState(MediaPlaybackState.Stop);
        }

        private static object CoercePosition(DependencyObject d, object value)
        {
            var duration = ((MediaElement)d).NaturalDuration ?? TimeSpan.Zero;
            var position = (TimeSpan)value;
            if (position < TimeSpan.Zero)
                return TimeSpan.Zero;
            return position > duration ? duration : position;
        }

        private static void OnMediaStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (MediaElement)d;
            element.MediaStateChanged?.Invoke(element, EventArgs.Empty);
        }
    }
}
