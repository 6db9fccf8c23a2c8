/*
 * Plays groups of recorded .ts clips on three FFME players, with channel A driving B and C, and
 * ties each group to GNSS data drawn on a WebView2 map page, a speed chart and indicator lamps.
 * LoadPlayerList scans a chosen folder and GenerateFiles merges files into entries by date, time
 * and channel letter; ReloadPlayerList then filters the entries by the date pickers and event
 * toggles, sorts them by DT and numbers them. LoadVideo opens an entry's B, C and A files in that
 * order, and Media01's MediaOpened starts the shared 500 ms GNSS timer. Each tick of that timer
 * runs OnGNSSReceive for the packet of the current second, and Media01_MediaEnded1 moves on to the
 * next entry in list order. Checked entries can be copied, deleted or rendered by a bundled ffmpeg
 * into AVI files, and a still of the paused frame feeds the report dialog. Two flags keep calls in
 * order: _isLoaded guards LoadVideo against re-entry, and the countdown event lets LoadGoogleMap
 * wait for the navigation handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using OxyPlot;
using Unosquare.FFME.Common;
using EvraDex.Common;
using EvraDex.Dialogs;
using EvraDex.Models;
using EvraDex.Properties;
using EvraDex.ViewModels;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

namespace EvraDex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// ID of the entry LoadVideo last started. Media01_MediaEnded1 looks for this ID in the
        /// filtered, DT-ordered list and plays the entry after it. ReloadPlayerList renumbers IDs
        /// from 0, so after a reload this value means a list position in the new order.
        /// </summary>
        private int now_play_index;
        /// <summary>
        /// Its Elapsed handler, _TimersTimer_Elapsed, brings B and C back in line with Media01 and
        /// then stops the timer, so each Start gives a single resync.
        /// </summary>
        private System.Timers.Timer _TimersTimer;
        /// <summary>
        /// Shared timer taken from App.Current.PlayerTimer in Init. LoadVideo stops it and
        /// Media01_MediaOpened1 starts it again, so its ticks pause while a new entry is loading.
        /// </summary>
        private System.Timers.Timer _gnssTimer;
        /// <summary>
        /// True while GenerateAVI works through the checked entries. A cancelled overwrite, an
        /// unmatched entry, a missing output file or closing the progress window clears it. The
        /// loop then returns at the top of the next entry, and the final success message appears
        /// only if the flag is still set.
        /// </summary>
        private bool _isAVIRunning;
        /// <summary>
        /// Set and cleared by Button_Click. While it is set, only entries whose HasEvent equals the
        /// window's own Visibility value pass. That value is Visible while the window is shown.
        /// GenerateFiles, ReloadPlayerList, Media01_MediaEnded1 and DrivingDiagnosis_Click all
        /// apply this test.
        /// </summary>
        private bool _filter_event;
        /// <summary>
        /// The same test as _filter_event, applied to HasHandEvent and toggled by Button_Click_1.
        /// </summary>
        private bool _filter_hand_event;
        /// <summary>
        /// Set after LoadGoogleMap has finished its wait. LoadVideo calls LoadGoogleMap again only
        /// while this is false, which means while no DNS check has yet succeeded.
        /// </summary>
        private bool _load_google_map_flag;
        /// <summary>
        /// These three flags stop a second double-click from opening another full-screen window for
        /// the same player. The Full_media0x_Close handlers clear them.
        /// </summary>
        private bool is_media_01_full_open;
        private bool is_media_02_full_open;
        private bool is_media_03_full_open;
        private int lastCheckbox;

        private DispatcherTimer timer = new DispatcherTimer();
        private DispatcherTimer timer2 = new DispatcherTimer();
        private Random rnd = new Random();
        /// <summary>
        /// Path of the local map page under the working directory. LoadGoogleMap lowercases it and
        /// turns backslashes into forward slashes before it builds the Uri.
        /// </summary>
        private string sURL = Environment.CurrentDirectory + "/GoogleMap/map.html";
        /// <summary>
        /// ID that GenerateFiles gives the next new entry. LoadPlayerList resets it to 1. It rises
        /// only when an entry passes the filters and is added, so added entries get consecutive IDs
        /// until ReloadPlayerList renumbers them from 0.
        /// </summary>
        private int index = 1;
        private log4net.ILog logger = log4net.LogManager.GetLogger("MainWindow");
        /// <summary>
        /// Root folder that LoadPlayerList scans. It stays empty until a folder is chosen or
        /// restored from settings in Init, and the picker handlers rebuild the list only once it is
        /// set.
        /// </summary>
        private string selectFloderPath = "";
        private string now_play_file_path = string.Empty;
        /// <summary>
        /// Re-entry guard for LoadVideo. It is cleared when a load starts and set again when the
        /// load finishes, when the A path is empty, when a clip ends and after a list rebuild. A
        /// LoadVideo call that arrives while it is false is dropped.
        /// </summary>
        private bool _isLoaded = true;
        /// <summary>
        /// Turns lens correction of channel A on or off for playback, full screen, AVI export and
        /// report stills. Init reads it from settings and BtnFishEye_Click toggles it.
        /// </summary>
        private bool _isFishEyeCali = true;
        private string _last_rmc_status = string.Empty;
        /// <summary>
        /// Starts at a count of one. LoadGoogleMap waits on it and WebGoogleMap_NavigationCompleted
        /// signals it.
        /// </summary>
        private readonly System.Threading.CountdownEvent condition = new System.Threading.CountdownEvent(1);
        /// <summary>
        /// The ffmpeg process of the AVI entry being converted, kept in a field so Progress_Closed
        /// can kill it.
        /// </summary>
        private Process aviProcess = new Process();
        /// <summary>
        /// True during the first half of each second of Media01. It picks the first or second
        /// sample of a packet's pairs (SpcntNum or SpcntNum1, PinBrake or PinBrake1), and the map
        /// is updated only in the first half.
        /// </summary>
        private bool firstHalfSecond = true;

        private delegate void setMediaPosDel();

        public RootViewModel ViewModel
        {
            // Returns null when DataContext is not a RootViewModel. Init calls ShowTimeLine, which
            // dereferences this, so DataContext has to be a RootViewModel by the time
            // InitializeComponent returns.
            get { return DataContext as RootViewModel; }
        }

        public object StorageFile { get; private set; }

        public MainWindow()
        {
            InitializeComponent();
            // Init needs the named controls that InitializeComponent creates, so the two calls
            // must stay in this order.
            Init();
        }

        /// <summary>
        /// Attached to Media01.MessageLogged in InitializeMediaEvents. It discards each log
        /// message.
        /// </summary>
        private void OnMediaMessageLogged(object sender, MediaLogMessageEventArgs e)
        {
        }

        private void OnMediaFFmpegMessageLogged(object sender, MediaLogMessageEventArgs e)
        {
            // Anything but a warning or an error leaves at once, and so does the frequent notice
            // about a non-standard frame rate.
            if (e.MessageType != MediaLogMessageType.Warning && e.MessageType != MediaLogMessageType.Error)
                return;

            if (!string.IsNullOrWhiteSpace(e.Message) && e.Message.Contains("Using non-standard frame rate"))
                return;
        }

        private void OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Attached to the MediaFailed event of all three players. It shows the exception type
            // and message in a box owned by the application's main window.
            MessageBox.Show(App.Current.MainWindow,
                string.Format("Media Failed: {0}\r\n{1}", e.ErrorException.GetType(), e.ErrorException.Message),
                "MediaElement Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        private void BindMediaRenderingEvents()
        {
            // Without an attached debugger the method returns here, so normal runs draw no overlay
            // and print no buffer counts. The locals below are captured by the handler and keep
            // their values from frame to frame.
            if (!Debugger.IsAttached)
                return;

            Drawing.Bitmap overlayBitmap = null;
            Drawing.Graphics overlayGraphics = null;
            var overlayTextFont = new Drawing.Font("Courier New", 14f, Drawing.FontStyle.Bold);
            var overlayTextFontBrush = Drawing.Brushes.WhiteSmoke;
            var overlayTextOffset = new Drawing.PointF(12f, 8f);
            var overlayBackBuffer = IntPtr.Zero;
            var drawVuMeterLeftPen = new Drawing.Pen(Drawing.Color.OrangeRed, 12f);
            var drawVuMeterRightPen = new Drawing.Pen(Drawing.Color.GreenYellow, 12f);
            var drawVuMeterClock = TimeSpan.Zero;
            var drawVuMeterLatency = TimeSpan.Zero;
            var drawVuMeterRmsLock = new object();
            var first_time = true;
            long totalbuffer = 0;
            var run_times = 0;
            var drawVuMeterLeftValue = 0d;
            var drawVuMeterRightValue = 0d;

            // For each rendered frame of Media01, the handler draws the clock, picture number, A/V
            // and A/C offsets, buffer position and two level bars into the frame's own bitmap.
            Media01.RenderingVideo += (s, e) =>
            {
                run_times++;
                // The packet buffer length at the first frame is the baseline. BufferPosition
                // shows the baseline minus the current length: a baseline of 5000 with 3200 left
                // shows 1800.
                if (first_time)
                {
                    totalbuffer = e.EngineState.PacketBufferLength;
                    first_time = false;
                }

                // The GDI+ bitmap and Graphics wrap the frame's back buffer. They are rebuilt only
                // when Scan0 changes, and the old pair is disposed first. This makes each frame's
                // drawing land in the buffer being rendered.
                if (overlayBackBuffer != e.Bitmap.Scan0)
                {
                    lock (drawVuMeterRmsLock)
                    {
                        drawVuMeterLeftValue = 0;
                        drawVuMeterRightValue = 0;
                    }

                    overlayGraphics?.Dispose();
                    overlayBitmap?.Dispose();
                    overlayBitmap = e.Bitmap.CreateDrawingBitmap();
                    overlayBackBuffer = e.Bitmap.Scan0;
                    overlayGraphics = Drawing.Graphics.FromImage(overlayBitmap);
                    overlayGraphics.InterpolationMode = Drawing.Drawing2D.InterpolationMode.Default;
                }

                var differenceMillis = 0d;
                var leftLength = 0f;
                var rightLength = 0f;
                var latencyMillis = 0d;

                // Values are read under the lock only when audio is present. The offset is the
                // meter clock minus the frame start, rounded to whole milliseconds. Each bar is 5
                // px plus 20 px per unit of level, so a level of 0 gives 5 px and a level of 1
                // gives 25 px.
                if (e.EngineState.HasAudio)
                {
                    lock (drawVuMeterRmsLock)
                    {
                        differenceMillis = Math.Round(TimeSpan.FromTicks(drawVuMeterClock.Ticks - e.StartTime.Ticks).TotalMilliseconds, 0);
                        leftLength = 5f + Convert.ToSingle(drawVuMeterLeftValue) * 20f;
                        rightLength = 5f + Convert.ToSingle(drawVuMeterRightValue) * 20f;
                        latencyMillis = drawVuMeterLatency.TotalMilliseconds;
                    }
                }

                // Prints the buffer length, the buffer count and the frame counter to the console
                // on every frame.
                Console.WriteLine(string.Format("count:{0}", e.EngineState.PacketBufferLength));
                Console.WriteLine(string.Format("buffer:{0}", e.EngineState.PacketBufferCount));
                Console.WriteLine(string.Format("runtimes:{0}", run_times));

                overlayGraphics?.DrawString(
                    string.Format("Clock: {0:00.00}\r\n", e.Clock.TotalSeconds) +
                    string.Format("PN   : {0}\r\n", e.PictureNumber) +
                    string.Format("A/V  : {0:+000;-000}\r\n", differenceMillis) +
                    string.Format("A/C  : {0:+000;-000}\r\n", latencyMillis) +
                    string.Format("BufferPosition: {0} \r\n", totalbuffer - e.EngineState.PacketBufferLength) +
                    "L \r\nR",
                    overlayTextFont, overlayTextFontBrush, overlayTextOffset);

                // The bar rows sit at 101 and 122 units, scaled by DpiY/96. At 144 dpi that is
                // 151.5 and 183 pixels, so the bars stay level with the "L" and "R" text lines.
                overlayGraphics?.DrawLine(drawVuMeterLeftPen, 36f, 101f * overlayGraphics.DpiY / 96f, 36f + leftLength, 101f * overlayGraphics.DpiY / 96f);
                overlayGraphics?.DrawLine(drawVuMeterRightPen, 36f, 122f * overlayGraphics.DpiY / 96f, 36f + rightLength, 122f * overlayGraphics.DpiY / 96f);
            };
        }

        private void InitializeMediaEvents()
        {
            Media01.PreviewMouseDoubleClick += OnMediaDoubleClick;
            Media02.PreviewMouseDoubleClick += OnMediaDoubleClick2;
            Media03.PreviewMouseDoubleClick += OnMediaDoubleClick3;
            // Scrubbing is turned on for all three players so that seeking while paused still
            // updates the picture.
            Media01.ScrubbingEnabled = true;
            Media02.ScrubbingEnabled = true;
            Media03.ScrubbingEnabled = true;
            Media01.MediaOpened += Media01_MediaOpened1;
            Media01.MediaOpening += Media01_MediaOpening1;
            Media01.MediaEnded += Media01_MediaEnded1;
            Media01.MediaFailed += OnMediaFailed;
            Media02.MediaFailed += OnMediaFailed;
            Media03.MediaFailed += OnMediaFailed;
            Media01.MessageLogged += OnMediaMessageLogged;

            // B and C are scaled to a width of 440 with the height kept in proportion by "-1", so
            // a 1920×1080 source becomes 440 wide with a height near 248. Fluid seeking is left
            // on.
            Media02.MediaOpening += (snd, ev) =>
            {
                int width = 440;
                ev.Options.VideoFilter = string.Format("scale={0}:-1", width);
                ev.Options.IsFluidSeekingDisabled = false;
            };

            Media03.MediaOpening += (snd, ev) =>
            {
                int width = 440;
                ev.Options.VideoFilter = string.Format("scale={0}:-1", width);
                ev.Options.IsFluidSeekingDisabled = false;
            };

            // When Media01 has stopped within its first second, this draws the first map segment
            // from the first two packets sorted by Position. With fewer than two packets the [1]
            // index throws, and the catch prints the message.
            Media01.MediaStateChanged += (sender, e) =>
            {
                if (Media01.MediaState == MediaPlaybackState.Stop && Media01.Position.TotalSeconds < 1)
                {
                    try
                    {
                        GNSSPacket first = App.Current.currentVideoA.Packets.OrderBy(x => x.Position).ToList()[0];
                        GNSSPacket second = App.Current.currentVideoA.Packets.OrderBy(x => x.Position).ToList()[1];
                        int speed;
                        // When SystemSetting_ComboBoxItem1 is 0, speed comes from the pulse count
                        // in unsigned integer steps, each division truncating: SpcntNum 637 and
                        // id3 2 give 637·2·3600/637/2 = 3600. Otherwise speed comes from the RMC
                        // speed, which NMEA gives in knots; times 1.852 gives km/h, so 10 knots
                        // shows as 18.
                        if (Settings.Default.SystemSetting_ComboBoxItem1 == 0)
                            speed = (int)(first.SPCNT.SpcntNum * 2u * 3600u / 637u / first.ID3.id3);
                        else
                            speed = (int)(first.RMC.Speed * 1.852);

                        // "A" is the NMEA RMC status for a valid fix. The segment is sent only
                        // when both points have one.
                        if (first.RMC.Status == "A" && second.RMC.Status == "A")
                        {
                            webGoogleMap.ExecuteScriptAsync(string.Format("addLocation2({0}, {1}, {2}, {3}, {4});",
                                first.RMC.Latitude, first.RMC.Longitude, second.RMC.Latitude, second.RMC.Longitude, speed));
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            };
        }

        private void Media01_MediaEnded1(object sender, EventArgs e)
        {
            // _isLoaded is reset before LoadVideo is called below so that its guard does not drop
            // the call. firstHalfSecond starts over for the new clip.
            _isLoaded = true;
            firstHalfSecond = true;

            // Uses the same filters and DT order as ReloadPlayerList. SkipWhile runs up to the
            // playing ID and Skip(1) steps past it. With IDs 0, 1 and 2, ending 1 plays 2, while
            // ending 2 yields null and stops playback. If the playing ID is not in the filtered
            // list, SkipWhile consumes everything and playback also stops.
            SelectedFiles next = ViewModel.SelectedFile.SelectedFiles
                .Where(x => !_filter_event || x.HasEvent == Visibility)
                .Where(x => !_filter_hand_event || x.HasHandEvent == Visibility)
                .Where(x => Convert.ToDateTime(x.DT) >= Convert.ToDateTime(dtpStartDT.Text + " " + dtpStartTime.Text))
                .Where(x => Convert.ToDateTime(x.DT) <= Convert.ToDateTime(dtpEndDT.Text + " " + dtpEndTime.Text))
                .OrderBy(x => x.DT)
                .SkipWhile(x => x.ID != now_play_index)
                .Skip(1)
                .FirstOrDefault();

            if (next != null)
            {
                LoadVideo(next.ID, false);
                return;
            }

            App.Current.IsNowPlay = false;
            Media01.Pause();
        }

        private void Media01_MediaOpened1(object sender, MediaOpenedEventArgs e)
        {
            // The GNSS timer restarts only once A is open, so ticks never read a position from a
            // clip that is still opening.
            _gnssTimer.Start();
        }

        private void Media01_MediaOpening1(object sender, MediaOpeningEventArgs ev)
        {
            // With correction on, channel A's filter chain crops to 1920×1040 from the top left
            // and pads to 2090 wide with the picture centred. It then scales to 660 wide and
            // applies lenscorrection centred at 0.5/0.5. The filter is set only while a clip
            // opens, so toggling correction needs a reload.
            if (_isFishEyeCali)
            {
                int width = 660;
                ev.Options.VideoFilter = string.Format("crop = 1920:1040:0:0,pad=2090:1040:(ow-iw)/2:(oh-ih)/2,scale={0}:-1,lenscorrection = cx = 0.5:cy = 0.5:k1 = -0.28214:k2 =  0.066549", width);
            }
            ev.Options.IsFluidSeekingDisabled = false;
        }

        public void Init()
        {
            // The order matters: handlers first, then WebView2 and chart setup, then defaults and
            // settings. The picker ValueChanged handlers are attached after the default dates are
            // written, so those assignments do not trigger a list load.
            MinButton.PreviewMouseDown += MinButton_MouseDown;
            CloseButton.PreviewMouseDown += CloseButton_MouseDown;
            Closed += MainWindow_Closed;
            TopBar.MouseDown += PnMouseDown;
            btnOpenDirectory.Click += BtnOpenDirectory_Click;
            btnCopy.Click += BtnCopy_Click;
            btnViedo.Click += BtnVideo_Click;
            btnTrash.Click += BtnTrash_Click;
            btnSelectDate.Click += BtnSelectDate_Click;
            MaxButton.Click += MaxButton_Click;

            // InitializeAsync and LoadGoogleMap are async void, so Init carries on before the
            // WebView2 core is ready or the map page has loaded.
            InitializeAsync();
            ShowTimeLine();
            LoadGoogleMap();
            InitializeMediaEvents();
            BindMediaRenderingEvents();

            VersionCode.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            dtpStartDT.Text = "2019-01-01";
            // The end date is set two days past today, so clips stamped slightly ahead of the
            // system clock still pass the date filter.
            dtpEndDT.Text = DateTime.Now.AddDays(2).ToString("yyyy-MM-dd");

            dtpStartDT.ValueChanged += dtpStartDT_ValueChanged;
            dtpStartTime.ValueChanged += DtpStartTime_ValueChanged;
            dtpEndDT.ValueChanged += dtpStartDT_ValueChanged;
            dtpEndTime.ValueChanged += DtpEndTime_ValueChanged;

            // The timer fires every 500 ms, which gives two ticks per second of video to match the
            // first-half and second-half logic of OnGNSSReceive. Its Elapsed handler runs off the
            // UI thread and marshals to the dispatcher.
            _gnssTimer = App.Current.PlayerTimer;
            _gnssTimer.Interval = 500;
            _gnssTimer.Elapsed += GnssTimer_Elapsed;

            // A saved folder is reopened only if it still exists, which loads the map and the list
            // at once.
            if (Directory.Exists(Settings.Default.LastSelectFloderPath))
            {
                selectFloderPath = Settings.Default.LastSelectFloderPath;
                LoadGoogleMap();
                LoadPlayerList();
            }

            // Correction and volume come from saved settings. The Border_FishEye background shows
            // black when correction is on and transparent when it is off.
            _isFishEyeCali = Settings.Default.IsFishEyeCali;
            Media01.Volume = Settings.Default.Volume;
            VolumeSlider.ValueChanged += VolumeSlider_ValueChanged;

            if (!_isFishEyeCali)
            {
                Border_FishEye.Background = Brushes.Transparent;
                return;
            }
            Border_FishEye.Background = Brushes.Black;
        }

        private async void InitializeAsync()
        {
            // WebView2 keeps its browser data under LocalApplicationData\tmp\. CreationProperties
            // must be set before EnsureCoreWebView2Async, because it is read only when the core is
            // created.
            string userDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\tmp\\";
            if (!File.Exists(userDataFolder))
                Directory.CreateDirectory(userDataFolder);

            webGoogleMap.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties { UserDataFolder = userDataFolder };
            await webGoogleMap.EnsureCoreWebView2Async();
            webGoogleMap.NavigationCompleted += WebGoogleMap_NavigationCompleted;
        }

        private void WebGoogleMap_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Prints the outcome of each navigation. A failure still signals, so LoadGoogleMap's
            // wait ends either way.
            if (e.IsSuccess)
                Console.WriteLine("complete");
            else
                Console.WriteLine(e.WebErrorStatus);

            // Signal takes the count from 1 to 0 and releases the wait in LoadGoogleMap. The wait
            // sets it back to 1 once it has seen the signal, so the next load waits for its own
            // navigation. A Signal while the count is already 0 throws.
            condition.Signal();
        }

        private void DtpStartTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Start time, end time and the shared date handler all rebuild the list only once a
            // folder has been chosen.
            if (!string.IsNullOrEmpty(selectFloderPath))
                LoadPlayerList();
        }

        private void DtpEndTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!string.IsNullOrEmpty(selectFloderPath))
                LoadPlayerList();
        }

        /// <summary>
        /// The chosen period is written into the four pickers; their ValueChanged handlers
        /// rebuild the list.
        /// </summary>
        private void BtnSelectDate_Click(object sender, RoutedEventArgs e)
        {
            // Each assignment that changes a value raises that picker's ValueChanged. With a
            // folder chosen, the list can therefore be rebuilt up to four times in a row.
            DateSelector dateSelector = new DateSelector();
            dateSelector.Owner = this;
            if (dateSelector.ShowDialog() == true)
            {
                dtpStartDT.Text = dateSelector.selectDateTime.startDt;
                dtpStartTime.Text = dateSelector.selectDateTime.startTi;
                dtpEndDT.Text = dateSelector.selectDateTime.endDT;
                dtpEndTime.Text = dateSelector.selectDateTime.endTi;
            }
        }

        private void MaxButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                return;
            }
            WindowState = WindowState.Maximized;
        }

        private void BtnTrash_Click(object sender, RoutedEventArgs e)
        {
            // With no password configured, one confirmation leads to deletion. With a password
            // configured, the AdminPassword dialog must return true before the confirmation is
            // asked. With no password and Cancel pressed, neither branch deletes.
            if (ViewModel.SelectedFile.SelectedFiles.Count(x => x.IsCheck) > 0)
            {
                if (Settings.Default.AdministratorSetting_PasswordBox == "" &&
                    MessageBox.Show("選択したファイルの削除をしますか", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    DeleteFile();
                    return;
                }

                if (Settings.Default.AdministratorSetting_PasswordBox != "")
                {
                    AdminPassword adminPassword = new AdminPassword();
                    if (adminPassword.ShowDialog() == true &&
                        MessageBox.Show("選択したファイルの削除をしますか", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        DeleteFile();
                    }
                }
            }
            else
            {
                MessageBox.Show(FindResource("DeleteWarning").ToString());
            }
        }

        /// <summary>
        /// Copies A, B and C independently into dir_path under their own names. A missing or empty
        /// path fails only that copy, since FileInfo rejects it, and is written to the console. Any
        /// other copy error is thrown to the caller.
        /// </summary>
        private async Task CopyFile(SelectedFiles selectedFile, string dir_path)
        {
            // The three copies run one after another: B starts only after A has finished, or has
            // failed on an empty path.
            try
            {
                await CopyFileAsync(selectedFile.APath, dir_path + "/" + new FileInfo(selectedFile.APath).Name);
            }
            catch when (string.IsNullOrEmpty(selectedFile.APath))
            {
                Console.Write("CopyError");
            }

            try
            {
                await CopyFileAsync(selectedFile.BPath, dir_path + "/" + new FileInfo(selectedFile.BPath).Name);
            }
            catch when (string.IsNullOrEmpty(selectedFile.BPath))
            {
                Console.Write("CopyError");
            }

            try
            {
                await CopyFileAsync(selectedFile.CPath, dir_path + "/" + new FileInfo(selectedFile.CPath).Name);
            }
            catch when (string.IsNullOrEmpty(selectedFile.CPath))
            {
                Console.Write("CopyError");
            }
        }

        public async Task CopyFileAsync(string sourcePath, string destinationPath)
        {
            // The destination is deleted before the source is opened. If opening the source then
            // throws, the old destination file is already gone.
            if (File.Exists(destinationPath))
                File.Delete(destinationPath);

            using (Stream source = File.OpenRead(sourcePath))
            using (Stream destination = File.Create(destinationPath))
            {
                await source.CopyToAsync(destination);
            }
        }

        private async void DeleteFile()
        {
            bool failed = false;
            // ToList takes a snapshot of the checked entries, so removing each entry from the
            // collection inside the loop does not break the enumeration.
            List<SelectedFiles> checkedFiles = ViewModel.SelectedFile.SelectedFiles.Where(x => x.IsCheck).ToList();
            int nowFile = 1;
            Progress progress = new Progress(nowFile, checkedFiles.Count, 100);
            progress.Owner = this;

            foreach (SelectedFiles selectedFile in checkedFiles)
            {
                progress.mNowFile = nowFile;
                progress.Show();
                if (selectedFile.IsCheck)
                {
                    // If the entry being deleted is the one Media01 is playing, all three sources
                    // are released first so the files can be deleted.
                    if (Media01.Source != null && selectedFile.APath == Media01.Source.LocalPath)
                    {
                        Media01.Source = null;
                        Media02.Source = null;
                        Media03.Source = null;
                    }

                    try
                    {
                        if (File.Exists(selectedFile.APath))
                        {
                            // File.Delete throws on a read-only file, so attributes are reset to
                            // Normal first. Paths whose files are missing are skipped.
                            File.SetAttributes(selectedFile.APath, FileAttributes.Normal);
                            File.Delete(selectedFile.APath);
                        }
                        if (File.Exists(selectedFile.BPath))
                        {
                            File.SetAttributes(selectedFile.BPath, FileAttributes.Normal);
                            File.Delete(selectedFile.BPath);
                        }
                        if (File.Exists(selectedFile.CPath))
                        {
                            File.SetAttributes(selectedFile.CPath, FileAttributes.Normal);
                            File.Delete(selectedFile.CPath);
                        }
                        // Each deleted entry leaves the collection and the list is renumbered at
                        // once. A failure shows its message and moves on to the next entry. The
                        // success message appears only if no entry failed.
                        ViewModel.SelectedFile.SelectedFiles.Remove(selectedFile);
                        ReloadPlayerList();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(FindResource("DeleteFail").ToString());
                        Console.WriteLine("Delete Fail:" + ex.Message);
                        failed = true;
                    }
                }
                nowFile++;
            }

            progress.Close();
            if (!failed)
                MessageBox.Show(Properties.Resources.Success);
        }

        private void BtnVideo_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedFile.SelectedFiles.Count(x => x.IsCheck) > 0)
            {
                using (Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog())
                {
                    dialog.ShowNewFolderButton = false;
                    if (dialog.ShowDialog() == Forms.DialogResult.OK)
                    {
                        logger.Info("User select Path:" + dialog.SelectedPath);
                        // GenerateAVI's task is not awaited, so this handler returns at
                        // GenerateAVI's first await while the conversion goes on.
                        GenerateAVI(dialog.SelectedPath);
                    }
                }
            }
            else
            {
                MessageBox.Show(FindResource("AVIWarning").ToString());
            }
        }

        private async Task GenerateAVI(string directory_name)
        {
            // The trailing backslash lets the output names below be built by concatenation.
            directory_name += "\\";
            if (!Directory.Exists(directory_name))
                Directory.CreateDirectory(directory_name);

            // Builds one ffmpeg command per checked entry. App.Current.PlayerIndex chooses the
            // layout: 0 gives the combined A/B/C picture, and 1, 2 and 3 give single channels, as
            // in LoadVideo's visibility rules. The first branch whose paths and index match wins.
            string exePath = AppDomain.CurrentDomain.BaseDirectory + "\\ffmpeg\\bin\\ffmpeg.exe";
            int nowRow = 1;
            _isAVIRunning = true;
            Progress progress = new Progress(nowRow, ViewModel.SelectedFile.SelectedFiles.Count(x => x.IsCheck), 5);
            progress.Owner = this;
            // Closing the progress window, by the user or by the code below, runs Progress_Closed.
            // That kills the current process and ends the run.
            progress.Closed += Progress_Closed;

            foreach (SelectedFiles item in ViewModel.SelectedFile.SelectedFiles.Where(x => x.IsCheck))
            {
                string save_file_name = string.Empty;
                // Checked at the top of each entry, so a cancel or failure in one entry ends the
                // run here, with no success message.
                if (!_isAVIRunning)
                    return;

                if (!item.IsCheck)
                    continue;

                progress.mNowFile = nowRow;
                // The process is also stored in aviProcess so Progress_Closed can reach it. The
                // using disposes it at the end of each entry.
                using (Process process = aviProcess = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.FileName = exePath;

                    string baseName = Path.GetFileNameWithoutExtension(item.APath);

                    if (!string.IsNullOrEmpty(item.APath) && !string.IsNullOrEmpty(item.BPath) && !string.IsNullOrEmpty(item.CPath) && App.Current.PlayerIndex == 0)
                    {
                        // "SAV" is shielded as "S@V", every other "A" is removed, and "SAV" is
                        // then restored. A base name 12345678_123456A_SAV3 becomes
                        // 12345678_123456_SAV3, to which ".avi" or "_CAL.avi" is added. The A+B
                        // branch makes 12345678_123456B_SAV3 instead.
                        string name = baseName.Replace("SAV", "S@V").Replace("A", "").Replace("S@V", "SAV");
                        // If the user cancels the overwrite, the run stops and the progress window
                        // closes. Its Closed handler tries to kill a process that has not started;
                        // Kill throws there and the handler swallows it.
                        if (File.Exists(directory_name + name + (_isFishEyeCali ? "_CAL" : "") + ".avi") &&
                            MessageBox.Show("上書き確認メッセージが表示されるようにして下さい", "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            _isAVIRunning = false;
                            progress.Close();
                            continue;
                        }

                        save_file_name = directory_name + name + ".avi";
                        if (_isFishEyeCali)
                        {
                            save_file_name = directory_name + name + "_CAL.avi";
                            // A is corrected when needed and scaled to 2560×1440. It is padded to
                            // 1.5 times its height, giving 2560×2160, and B and C are overlaid at
                            // (0,1440) and (1280,1440) at their own sizes. The result is scaled to
                            // 640×540, a quarter in each direction. Audio comes from A only,
                            // encoded as AAC in mono, and video is x264 at CRF 23.
                            process.StartInfo.Arguments = string.Format("-i \"{0}\" -i \"{1}\" -i \"{2}\" -y -c:v libx264 -c:a aac -crf 23 -filter_complex \"[0:v]crop = 1920:1040:0:0,pad=2090:1040:(ow-iw)/2:(oh-ih)/4,lenscorrection = cx = 0.5:cy = 0.5:k1 = -0.28214:k2 =  0.066549,scale=2560:1440[a];[a]pad=iw:ih*1.5[int];[int][1:v] overlay=0:1440[v1];[v1] [2:v] overlay=1280:1440,scale=640:540[v2];[0:a]amerge=inputs=1[a]\" -map [v2] -map [a] -ac 1 -preset veryfast  \"{3}\"",
                                item.APath, item.BPath, item.CPath, save_file_name);
                        }
                        else
                        {
                            process.StartInfo.Arguments = string.Format("-i \"{0}\" -i \"{1}\" -i \"{2}\" -y -c:v libx264 -c:a aac -crf 23 -filter_complex \"[0:v]scale = 2560:1440, pad = iw:ih * 1.5[int];[int][1:v] overlay=0:1440[v1];[v1] [2:v] overlay=1280:1440,scale=640:540[v2];[0:a]amerge=inputs=1[a]\" -map [v2] -map [a] -ac 1 -preset veryfast  \"{3}\"",
                                item.APath, item.BPath, item.CPath, save_file_name);
                        }
                        logger.Info(string.Format("-i  {0} -i {1} -i {2} -y -c:v libx264 -c:a aac -crf 23 -filter_complex \"[0:v]scale = 2560:1440, pad = iw:ih * 1.5[int];[int][1:v] overlay=0:1440[v1];[v1] [2:v] overlay=1280:1440,scale=640:540[v2];[0:a]amerge=inputs=1[a]\" -map [v2] -map [a] -ac 1 -preset veryfast  \"{3}\"",
                            item.APath, item.BPath, item.CPath, save_file_name));
                    }
                    else if (!string.IsNullOrEmpty(item.APath) && !string.IsNullOrEmpty(item.BPath) && App.Current.PlayerIndex == 0)
                    {
                        string name = baseName.Replace("SAV", "S@V").Replace("A", "B").Replace("S@V", "SAV");
                        if (File.Exists(directory_name + name + (_isFishEyeCali ? "_CAL" : "") + ".avi") &&
                            MessageBox.Show("上書き確認メッセージが表示されるようにして下さい", "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            _isAVIRunning = false;
                            progress.Close();
                            continue;
                        }

                        save_file_name = directory_name + name + ".avi";
                        if (_isFishEyeCali)
                        {
                            save_file_name = directory_name + name + "_CAL.avi";
                            // A+B output is 2560×2160 with B under A and no final scaling. The two
                            // branches pass the same filter graph; only the file name gains
                            // "_CAL".
                            process.StartInfo.Arguments = string.Format("-i \"{0}\" -i \"{1}\" -y  -c:v libx264 -c:a aac  -crf 23 -filter_complex \"[0:v]scale = 2560:1440, pad = iw:ih * 1.5[int];[int][1:v] overlay=0:1440[v1];[0:a]amerge=inputs=1[a]\" -map [v1] -map [a] -ac 1 -preset veryfast  \"{2}\"",
                                item.APath, item.BPath, save_file_name);
                        }
                        else
                        {
                            process.StartInfo.Arguments = string.Format("-i \"{0}\" -i \"{1}\" -y  -c:v libx264 -c:a aac  -crf 23 -filter_complex \"[0:v]scale = 2560:1440, pad = iw:ih * 1.5[int];[int][1:v] overlay=0:1440[v1];[0:a]amerge=inputs=1[a]\" -map [v1] -map [a] -ac 1 -preset veryfast  \"{2}\"",
                                item.APath, item.BPath, save_file_name);
                        }
                    }
                    else if (!string.IsNullOrEmpty(item.APath) && !string.IsNullOrEmpty(item.CPath) && App.Current.PlayerIndex == 0)
                    {
                        string name = baseName.Replace("SAV", "S@V").Replace("A", "C").Replace("S@V", "SAV");
                        // The A+C branch has no corrected form, so its overwrite check and its
                        // output name never carry "_CAL".
                        if (File.Exists(directory_name + name + ".avi") &&
                            MessageBox.Show("上書き確認メッセージが表示されるようにして下さい", "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            _isAVIRunning = false;
                            progress.Close();
                            continue;
                        }

                        save_file_name = directory_name + name + ".avi";
                        process.StartInfo.Arguments = string.Format("-i \"{0}\"  -i \"{1}\" -y -c:v libx264 -c:a aac -filter_complex \"[0:v]scale = 2560:1440, pad = iw:ih * 1.5[int];[int][1:v] overlay=0:1440[v1];[0:a]amerge=inputs=1[a]\" -map [v1] -map [a] -ac 1 -preset veryfast  \"{2}\"",
                            item.APath, item.CPath, save_file_name);
                    }
                    else if (!string.IsNullOrEmpty(item.APath) && (App.Current.PlayerIndex == 1 || App.Current.PlayerIndex == 0))
                    {
                        // This branch is reached with PlayerIndex 1, or with 0 when only A exists.
                        // It writes WMV2 at 4M bitrate and 28 fps. When correction is on, the same
                        // crop, pad and lenscorrection chain as in playback runs, without the
                        // scaling step.
                        if (File.Exists(directory_name + baseName + (_isFishEyeCali ? "_CAL" : "") + ".avi") &&
                            MessageBox.Show("上書き確認メッセージが表示されるようにして下さい", "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            _isAVIRunning = false;
                            progress.Close();
                            continue;
                        }

                        save_file_name = directory_name + baseName + ".avi";
                        if (_isFishEyeCali)
                        {
                            save_file_name = directory_name + baseName + "_CAL.avi";
                            process.StartInfo.Arguments = string.Format("-i \"{0}\" -vf \"crop = 1920:1040:0:0,pad=2090:1040:(ow-iw)/2:(oh-ih)/2,lenscorrection = cx = 0.5:cy = 0.5:k1 = -0.28214:k2 =  0.066549\" -y -b 4M -r 28 -vcodec wmv2 \"{1}\"",
                                item.APath, save_file_name);
                        }
                        else
                        {
                            process.StartInfo.Arguments = string.Format("-i \"{0}\" -y -b 4M -r 28 -vcodec wmv2 \"{1}\"", item.APath, save_file_name);
                        }
                    }
                    else if (!string.IsNullOrEmpty(item.BPath) && App.Current.PlayerIndex == 2)
                    {
                        // With PlayerIndex 2 or 3, only B or only C is exported, and the output
                        // name swaps "A" for that channel's letter as above.
                        string name = baseName.Replace("SAV", "S@V").Replace("A", "B").Replace("S@V", "SAV");
                        if (File.Exists(directory_name + name + ".avi") &&
                            MessageBox.Show("上書き確認メッセージが表示されるようにして下さい", "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            _isAVIRunning = false;
                            progress.Close();
                            continue;
                        }

                        save_file_name = directory_name + name + ".avi";
                        process.StartInfo.Arguments = string.Format("-i \"{0}\" -y -b 4M -r 28 -vcodec wmv2 \"{1}\"", item.BPath, save_file_name);
                    }
                    else if (!string.IsNullOrEmpty(item.CPath) && App.Current.PlayerIndex == 3)
                    {
                        string name = baseName.Replace("SAV", "S@V").Replace("A", "C").Replace("S@V", "SAV");
                        if (File.Exists(directory_name + name + ".avi") &&
                            MessageBox.Show("上書き確認メッセージが表示されるようにして下さい", "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            _isAVIRunning = false;
                            progress.Close();
                            continue;
                        }

                        save_file_name = directory_name + name + ".avi";
                        process.StartInfo.Arguments = string.Format("-i \"{0}\" -y -b 4M -r 28 -vcodec wmv2 \"{1}\"", item.CPath, save_file_name);
                    }
                    else
                    {
                        // No branch matched, for example PlayerIndex 2 on an entry without a B
                        // file. The run stops and reports a save failure.
                        _isAVIRunning = false;
                        progress.Close();
                        MessageBox.Show(FindResource("SaveFail").ToString());
                        continue;
                    }

                    // The progress window is shown only after a command has been built, so an
                    // entry that is cancelled or unmatched never shows it for that entry.
                    progress.Show();
                    try
                    {
                        await ProcessExtenstion.RunAsync(process);
                    }
                    catch (Exception ex)
                    {
                        // ffmpeg could not be started, so no output file exists and the check
                        // below reports the failure.
                        logger.Error("GenerateAVI", ex);
                    }

                    // The output file's existence is the only success test here. Since -y
                    // overwrites, a file left over from an earlier run also counts as success.
                    if (!File.Exists(save_file_name))
                    {
                        _isAVIRunning = false;
                        progress.Close();
                        MessageBox.Show(FindResource("SaveFail").ToString());
                        continue;
                    }
                    // nowRow advances only after a successful entry, so the progress count shows
                    // finished conversions.
                    nowRow++;
                }
            }

            if (_isAVIRunning)
            {
                // Reached only if no entry stopped the run. This Close still runs Progress_Closed,
                // whose Kill on the disposed process is swallowed.
                progress.Close();
                MessageBox.Show(Properties.Resources.Success);
            }
        }

        private void Progress_Closed(object sender, EventArgs e)
        {
            try
            {
                // Kill throws if the process has exited, has not started or has been disposed; the
                // empty catch covers each of these cases.
                aviProcess.Kill();
            }
            catch (Exception)
            {
            }
            _isAVIRunning = false;
            Activate();
        }

        private async void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedFile.SelectedFiles.Count(x => x.IsCheck) > 0)
            {
                using (Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog())
                {
                    dialog.ShowNewFolderButton = false;
                    if (dialog.ShowDialog() == Forms.DialogResult.OK)
                    {
                        bool failed = false;
                        int nowRow = 1;
                        Progress progress = new Progress(nowRow, ViewModel.SelectedFile.SelectedFiles.Count(x => x.IsCheck), 100);
                        progress.Owner = this;

                        // Only the A file is checked for an existing copy. If the user declines to
                        // overwrite it, the entry is skipped and counted as a failure, while the B
                        // and C files of copied entries are replaced silently.
                        foreach (SelectedFiles selectedFile in ViewModel.SelectedFile.SelectedFiles.Where(x => x.IsCheck))
                        {
                            if (!selectedFile.IsCheck)
                                continue;

                            try
                            {
                                if (File.Exists(dialog.SelectedPath + "/" + new FileInfo(selectedFile.APath).Name) &&
                                    MessageBox.Show(selectedFile.APath + "上書きしますか", "", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                                {
                                    failed = true;
                                    continue;
                                }

                                progress.mNowFile = nowRow;
                                progress.Show();
                                // Dispatcher.Invoke<Task> starts CopyFile on the UI thread and
                                // hands back its task, which is awaited here. A copy error lands
                                // in the catch below, shows its message and the loop goes on.
                                await Dispatcher.Invoke<Task>(() => CopyFile(selectedFile, dialog.SelectedPath));
                                nowRow++;
                            }
                            catch (Exception ex)
                            {
                                logger.Error("BtnCopy_Click", ex);
                                Console.WriteLine(ex.Message);
                                MessageBox.Show(FindResource("CopySaveFail").ToString());
                                failed = true;
                            }
                        }

                        progress.Close();
                        if (!failed)
                            MessageBox.Show(Properties.Resources.Success);
                    }
                }
            }
            else
            {
                MessageBox.Show(FindResource("CopyWarning").ToString());
            }
            Activate();
        }

        private void BtnOpenDirectory_Click(object sender, RoutedEventArgs e)
        {
            using (Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog())
            {
                // The dialog opens at the last folder when it still exists. A new choice is saved
                // before the map and the list are reloaded.
                if (Settings.Default.LastSelectFloderPath != "" && Directory.Exists(Settings.Default.LastSelectFloderPath))
                    dialog.SelectedPath = Settings.Default.LastSelectFloderPath;

                dialog.ShowNewFolderButton = false;
                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    selectFloderPath = dialog.SelectedPath;
                    Settings.Default.LastSelectFloderPath = selectFloderPath;
                    Settings.Default.Save();
                    LoadGoogleMap();
                    LoadPlayerList();
                }
            }
            Activate();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Forces a garbage collection once the window has closed.
            GC.Collect();
        }

        private void CloseButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void MinButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void PnMouseDown(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down. The right-button check also keeps a
            // right-click drag from starting a move.
            if (e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released)
                DragMove();
        }

        public void ShowTimeLine()
        {
            // Fresh collections replace the chart's four series. LoadVideo later clears these same
            // collections instead of replacing them.
            ViewModel.SpeedChart.Data = new ObservableCollection<DataPoint>();
            ViewModel.SpeedChart.Data2 = new ObservableCollection<DataPoint>();
            ViewModel.SpeedChart.Data3 = new ObservableCollection<DataPoint>();
            ViewModel.SpeedChart.Data4 = new ObservableCollection<DataPoint>();
        }

        public async void LoadGoogleMap()
        {
            // Runs only when a DNS lookup succeeds. The wait runs on a pool thread for up to 50 s
            // so the UI thread stays free. When the signal comes in time, Reset returns the count
            // to 1. The flag is set even after a timeout.
            if (IsInternetAvailable())
            {
                sURL = sURL.ToLower().Replace("\\", "/");
                webGoogleMap.Source = new Uri(sURL);
                if (await Task.Run(() => condition.Wait(50000)))
                    condition.Reset();
                _load_google_map_flag = true;
            }
        }

        private void SetupObjectForScripting(object sender, RoutedEventArgs e)
        {
            ((Microsoft.Web.WebView2.Wpf.WebView2)sender).CoreWebView2.AddHostObjectToScript("HtmlInteropInternalTestClass", new HtmlInteropInternalTestClass());
            SetBrowserCompatibilityMode();
        }

        private void SetBrowserCompatibilityMode()
        {
            // Nothing is written when the process is devenv.exe. Otherwise two DWORD values named
            // after the executable file are written under the current user's Internet Explorer
            // FeatureControl keys: the emulation mode and a lockdown of 0.
            string fileName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            if (string.Compare(fileName, "devenv.exe", true) == 0)
                return;

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                uint mode = 11001;
                key.SetValue(fileName, mode, RegistryValueKind.DWord);
            }

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\LOCAL_MACHINE_LOCKDOWN", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                uint lockdown = 0;
                key.SetValue(fileName, lockdown, RegistryValueKind.DWord);
            }
        }

        private void HostSettings_Click(object sender, RoutedEventArgs e)
        {
            using (Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = false;
                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    // The settings window is modeless, so attaching Closed after Show still
                    // catches its closing.
                    HostSettings settings = new HostSettings(dialog.SelectedPath) { Owner = this };
                    settings.Show();
                    settings.Closed += Settings_Closed;
                }
            }
        }

        private void Settings_Closed(object sender, EventArgs e)
        {
            Activate();
        }

        private void ViewerSettings_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the settings window closes.
            ViewerSettings settings = new ViewerSettings { Owner = this };
            settings.ShowDialog();
            settings.Closed += ViewerSettings_Closed;
        }

        private void ViewerSettings_Closed(object sender, EventArgs e)
        {
            Activate();
        }

        private void DrivingDiagnosis_Click(object sender, RoutedEventArgs e)
        {
            // Passes the filtered entries in collection order, not sorted by DT, together with a
            // period label built as "start date time~end date time".
            List<SelectedFiles> files = ViewModel.SelectedFile.SelectedFiles
                .Where(x => !_filter_event || x.HasEvent == Visibility)
                .Where(x => !_filter_hand_event || x.HasHandEvent == Visibility)
                .Where(x => Convert.ToDateTime(x.DT) >= Convert.ToDateTime(dtpStartDT.Text + " " + dtpStartTime.Text))
                .Where(x => Convert.ToDateTime(x.DT) <= Convert.ToDateTime(dtpEndDT.Text + " " + dtpEndTime.Text))
                .ToList();

            DrivingDiagnosis diagnosis = new DrivingDiagnosis(files,
                dtpStartDT.Text + " " + dtpStartTime.Text + "~" + dtpEndDT.Text + " " + dtpEndTime.Text);
            diagnosis.Owner = this;
            diagnosis.Closed += DrivingDiagnosis_Closed;
            diagnosis.ShowDialog();
        }

        private void DrivingDiagnosis_Closed(object sender, EventArgs e)
        {
            Activate();
        }

        private void RunFFMPEG(string cmd)
        {
            // Runs ffmpeg synchronously and blocks the calling thread until it exits. Only
            // standard output is redirected, and it is printed to the console after exit.
            string output = string.Empty;
            string exePath = AppDomain.CurrentDomain.BaseDirectory + "\\ffmpeg\\bin\\ffmpeg.exe";
            using (Process process = new Process())
            {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.FileName = exePath;
                process.StartInfo.Arguments = cmd;
                process.Start();
                process.WaitForExit();
                output = process.StandardOutput.ReadToEnd();
                Console.WriteLine("FFMPEG-AVI:" + output);
            }
        }

        private void KYTReport_Click(object sender, RoutedEventArgs e)
        {
            // A still needs an opened clip that is not playing, so the frame on screen stays put
            // while ffmpeg extracts it.
            if (Media01.Source == null || Media01.MediaState == MediaPlaybackState.Play)
            {
                MessageBox.Show(FindResource("KYTWarning").ToString());
                return;
            }

            try
            {
                Drawing.Bitmap reportBitmap = null;
                Drawing.Image mainImage = null;
                Drawing.Image subImage1 = null;
                Drawing.Image subImage2 = null;
                // The composed JPEG goes to the app's tmp folder, named by the current frame
                // position in seconds.
                string outputPath = AppDomain.CurrentDomain.BaseDirectory + "\\tmp\\_out_image_" + App.Current.MediaElement1.FramePosition.TotalSeconds + ".jpg";
                // Extraction starts 36 ms before the current position, formatted as hh:mm:ss.fff:
                // 00:01:05.020 becomes 00:01:04.984. Because -ss comes after -i, ffmpeg decodes
                // from the start up to that time.
                TimeSpan position = App.Current.MediaElement1.Position - new TimeSpan(0, 0, 0, 0, 36);
                string seekTime = position.ToString("hh\\:mm\\:ss\\.fff");

                // Channels follow PlayerIndex: A for 0 or 1, B for 0 or 2, C for 0 or 3. The first
                // image extracted becomes the main image and later ones become sub-images, so with
                // PlayerIndex 2 the B still is the main image.
                if (App.Current.PlayerIndex == 0 || App.Current.PlayerIndex == 1)
                {
                    string imagePath = Path.GetTempPath() + "Media01.jpg";
                    if (_isFishEyeCali)
                    {
                        RunFFMPEG(string.Format("-i \"{0}\" -ss {1}  -muxdelay 0  -y -vsync 1 -r 28  -vf \"crop = 1920:1040:0:0,pad=2090:1040:(ow-iw)/2:(oh-ih)/2,lenscorrection = cx = 0.5:cy = 0.5:k1 = -0.28214:k2 =  0.066549\"  -vframes 1 \"{2}\"",
                            App.Current.MediaElement1.Source.LocalPath, seekTime, imagePath));
                    }
                    else
                    {
                        RunFFMPEG(string.Format("-i \"{0}\" -ss {1}  -muxdelay 0 -y -vsync 1 -r 28  -vframes 1 \"{2}\"",
                            App.Current.MediaElement1.Source.LocalPath, seekTime, imagePath));
                    }
                    // Image.FromFile keeps the file open until the image is disposed. The using
                    // block below releases all three images after composing, so the next run can
                    // overwrite the temp files.
                    mainImage = Drawing.Image.FromFile(imagePath);
                }

                if (App.Current.MediaElement2.Source != null)
                {
                    if (App.Current.PlayerIndex == 0 || App.Current.PlayerIndex == 2)
                    {
                        string imagePath = Path.GetTempPath() + "Media02.jpg";
                        RunFFMPEG(string.Format(" -i \"{0}\" -ss {1}  -muxdelay 0 -vsync 1 -r 28 -y -vframes 1 \"{2}\"",
                            App.Current.MediaElement2.Source.LocalPath, seekTime, imagePath));
                        if (mainImage == null)
                            mainImage = Drawing.Image.FromFile(imagePath);
                        else
                            subImage1 = Drawing.Image.FromFile(imagePath);
                    }
                }

                if (App.Current.MediaElement3.Source != null)
                {
                    if (App.Current.PlayerIndex == 0 || App.Current.PlayerIndex == 3)
                    {
                        string imagePath = Path.GetTempPath() + "Media03.jpg";
                        RunFFMPEG(string.Format("-i \"{0}\" -ss {1}  -muxdelay 0 -y  -vsync 1 -r 28 -vframes 1 \"{2}\"",
                            App.Current.MediaElement3.Source.LocalPath, seekTime, imagePath));
                        if (mainImage == null)
                            mainImage = Drawing.Image.FromFile(imagePath);
                        else
                            subImage2 = Drawing.Image.FromFile(imagePath);
                    }
                }

                // using accepts null, so channels that were not extracted need no check here.
                using (mainImage) using (subImage1) using (subImage2)
                {
                    // A single image is drawn at 1280×720. Otherwise the canvas is 1280×1080, with
                    // the main image on top and the sub-images at 640×360 in the bottom left and
                    // right. If no image was extracted, DrawImage throws and the outer catch shows
                    // the warning.
                    if (mainImage != null && subImage1 == null && subImage2 == null)
                    {
                        using (Drawing.Bitmap bitmap = new Drawing.Bitmap(1280, 720))
                        {
                            using (Drawing.Graphics graphics = Drawing.Graphics.FromImage(bitmap))
                            {
                                graphics.InterpolationMode = Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                graphics.DrawImage(mainImage, 0, 0, 1280, 720);
                                // Graphics.Save only stores a drawing state. The JPEG is written
                                // by bitmap.Save below.
                                graphics.Save();
                                try
                                {
                                    bitmap.Save(outputPath, Drawing.Imaging.ImageFormat.Jpeg);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        using (Drawing.Bitmap bitmap = new Drawing.Bitmap(1280, 1080))
                        {
                            using (Drawing.Graphics graphics = Drawing.Graphics.FromImage(bitmap))
                            {
                                graphics.InterpolationMode = Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                graphics.DrawImage(mainImage, 0, 0, 1280, 720);
                                if (subImage1 != null)
                                    graphics.DrawImage(subImage1, 0, 720, 640, 360);
                                if (subImage2 != null)
                                    graphics.DrawImage(subImage2, 640, 720, 640, 360);
                                graphics.Save();
                            }

                            try
                            {
                                bitmap.Save(outputPath, Drawing.Imaging.ImageFormat.Jpeg);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }

                    // The speed chart control is rendered at 610×180 and 96 dpi and encoded as a
                    // PNG frame for the report.
                    RenderTargetBitmap chartBitmap = new RenderTargetBitmap(610, 180, 96, 96, PixelFormats.Pbgra32);
                    chartBitmap.Render(SpeedChartImage);
                    PngBitmapEncoder chartEncoder = new PngBitmapEncoder();
                    chartEncoder.Frames.Add(BitmapFrame.Create(chartBitmap));

                    // The report gets the chart encoder, all of A's packets, the path of the
                    // composed JPEG, ID2.id2 of the last packet and Media01's whole seconds.
                    // Last() throws when there are no packets, which the outer catch reports.
                    KYTReport report = new KYTReport(reportBitmap, null, chartEncoder, App.Current.currentVideoA.Packets, outputPath,
                        App.Current.currentVideoA.Packets.Last().ID2.id2, (int)Media01.Position.TotalSeconds);
                    try
                    {
                        report.ShowDialog();
                        report.Closed += Kytreport_Closed;
                    }
                    catch (Exception ex)
                    {
                        logger.Error("OPEN_KYT", ex);
                        MessageBox.Show(FindResource("SaveFail").ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                MessageBox.Show(FindResource("KYTWarning").ToString());
            }
        }

        private void Kytreport_Closed(object sender, EventArgs e)
        {
            Activate();
        }

        public async void LoadVideo(int id, bool loadFromEnd = false)
        {
            // LoadVideo is async void, so overlapping calls can arrive while a load is awaiting.
            // This guard drops them.
            if (!_isLoaded)
                return;

            _isLoaded = false;
            if (_gnssTimer != null)
                _gnssTimer.Stop();

            if (!_load_google_map_flag)
                LoadGoogleMap();

            Console.WriteLine("開始載入 處理計時:" + DateTime.Now);
            now_play_index = id;

            if (App.Current.PlayerIndex == 0)
            {
                // With PlayerIndex 0, A is 391×220 and B and C are each 195×110. Both sizes are
                // close to 16:9, and the two small players together span 390 of A's 391 pixels.
                App.Current.MediaElement1.Width = 391;
                App.Current.MediaElement2.Width = 195;
                App.Current.MediaElement3.Width = 195;
                App.Current.MediaElement1.Height = 220;
                App.Current.MediaElement2.Height = 110;
                App.Current.MediaElement3.Height = 110;
                App.Current.MediaElement1.Visibility = Visibility.Visible;
                App.Current.MediaElement2.Visibility = Visibility.Visible;
                App.Current.MediaElement3.Visibility = Visibility.Visible;
            }

            // All players stay collapsed during the load. Their final visibility is set at the end
            // from which sources opened.
            Media01.Visibility = Visibility.Collapsed;
            Media02.Visibility = Visibility.Collapsed;
            Media03.Visibility = Visibility.Collapsed;

            try
            {
                Media01.Source = null;
                Media02.Source = null;
                Media03.Source = null;
            }
            catch
            {
            }

            // The id must exist in the collection, or First throws. Every other entry is
            // deselected so only this one shows as selected.
            SelectedFiles selected = ViewModel.SelectedFile.SelectedFiles.First(x => x.ID == id);
            foreach (SelectedFiles file in ViewModel.SelectedFile.SelectedFiles)
                file.IsSelected = false;

            string Apath = selected.APath;
            string Bpath = selected.BPath;
            string Cpath = selected.CPath;

            // An entry needs an A file to play; without one, the guard is released and the load
            // stops.
            if (string.IsNullOrEmpty(Apath))
            {
                MessageBox.Show(FindResource("CantPlay")?.ToString());
                _isLoaded = true;
                return;
            }

            selected.Played = Visibility.Visible;
            selected.IsSelected = true;

            // The chart series and speed are cleared on the dispatcher before the new clip's data
            // is added.
            await Dispatcher.BeginInvoke(new Action(() =>
            {
                ViewModel.SpeedChart.Data.Clear();
                ViewModel.SpeedChart.Data2.Clear();
                ViewModel.SpeedChart.Data3.Clear();
                ViewModel.SpeedChart.Data4.Clear();
                ViewModel.SpeedChart.Speed = 0;
            }));
            Console.WriteLine("初始化完畢 處理計時:" + DateTime.Now);

            if (!string.IsNullOrEmpty(Bpath))
            {
                Console.WriteLine("開始載入B 處理計時:" + DateTime.Now);
                App.Current.currentVideoB = new VideoInfo();
                // With IsDecodedVideo set, DecryptFile supplies the playable OutputPath; otherwise
                // the B file plays as it is. A null OutputPath closes player 2 instead.
                if (Settings.Default.IsDecodedVideo)
                {
                    App.Current.currentVideoB = await FileDecryption.DecryptFile(Bpath, false);
                    Console.WriteLine("B頻解密完畢 處理計時:" + DateTime.Now);
                }
                else
                {
                    App.Current.currentVideoB.OutputPath = Bpath;
                }

                if (App.Current.currentVideoB.OutputPath != null)
                {
                    Uri sourceB = new Uri(App.Current.currentVideoB.OutputPath, UriKind.Absolute);
                    try
                    {
                        await Media02.Open(sourceB);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Player2:" + ex.Message);
                    }
                }
                else
                {
                    await App.Current.MediaElement2.Close();
                }
            }

            if (!string.IsNullOrEmpty(Cpath))
            {
                Console.WriteLine("開始載入C 處理計時:" + DateTime.Now);
                App.Current.currentVideoC = new VideoInfo();
                if (Settings.Default.IsDecodedVideo)
                {
                    // Pauses 300 ms on the calling thread before decrypting C.
                    System.Threading.Thread.Sleep(300);
                    App.Current.currentVideoC = await FileDecryption.DecryptFile(Cpath, false);
                    Console.WriteLine("C頻解密完畢 處理計時:" + DateTime.Now);
                }
                else
                {
                    App.Current.currentVideoC.OutputPath = Cpath;
                }

                if (App.Current.currentVideoC.OutputPath != null)
                {
                    Uri sourceC = new Uri(App.Current.currentVideoC.OutputPath, UriKind.Absolute);
                    try
                    {
                        await Media03.Open(sourceC);
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex.Message);
                    }
                }
                else
                {
                    await App.Current.MediaElement3.Close();
                }
            }

            Console.WriteLine("開始載入A 處理計時:" + DateTime.Now);
            Uri sourceA;
            // A is opened last, so Media01's MediaOpened, and with it the GNSS timer, comes after
            // B and C have opened. Without decryption, the packets come from DecryptGNSS. If that
            // throws, currentVideoA stays a new VideoInfo without paths, and the video still
            // opens.
            if (Settings.Default.IsDecodedVideo)
            {
                System.Threading.Thread.Sleep(300);
                App.Current.currentVideoA = await FileDecryption.DecryptFile(Apath, true);
                Console.WriteLine("A頻解密完畢 處理計時:" + DateTime.Now);
                sourceA = new Uri(App.Current.currentVideoA.OutputPath, UriKind.Absolute);
            }
            else
            {
                sourceA = new Uri(Apath, UriKind.Absolute);
                try
                {
                    App.Current.currentVideoA = new VideoInfo();
                    App.Current.currentVideoA.Packets = FileDecryption.DecryptGNSS(Apath);
                    App.Current.currentVideoA.InputPath = Apath;
                    App.Current.currentVideoA.OutputPath = Apath;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Player1:" + ex.Message);
                }
            }

            await Media01.Open(sourceA);
            Console.WriteLine("A頻開始撥放 處理計時:" + DateTime.Now);
            // The whole chart is queued from A's packets right after A opens.
            SetSpeedChart();

            // When playback was running, C, B and A are started in that order and given the
            // current speed ratio. If A started, B and C are then seeked to A's position.
            if (App.Current.IsNowPlay)
            {
                await Media03.Play();
                Console.WriteLine("C頻開始撥放 處理計時:" + DateTime.Now);
                await Media02.Play();
                Console.WriteLine("B頻開始撥放 處理計時:" + DateTime.Now);
                bool played = await Media01.Play();
                Media01.SpeedRatio = App.Current.NowRatio;
                Media02.SpeedRatio = App.Current.NowRatio;
                Media03.SpeedRatio = App.Current.NowRatio;
                if (played)
                {
                    if (Media02.Source != null)
                        await Media02.Seek(Media01.Position);
                    if (Media03.Source != null)
                        await Media03.Seek(Media01.Position);
                    Console.WriteLine("對時完畢 處理計時:" + DateTime.Now);
                }
            }
            else if (loadFromEnd)
            {
                // Opening at the end needs NaturalDuration, which only a player with a source has.
                await Media01.Seek(Media01.NaturalDuration.Value);
                // B and C are seeked to their ends only when they have a source.
                if (Media02.Source != null)
                    await Media02.Seek(Media02.NaturalDuration.Value);
                if (Media03.Source != null)
                    await Media03.Seek(Media03.NaturalDuration.Value);
            }

            // A shows only with a source and PlayerIndex 0 or 1. B and C show when they have a
            // source. When only the other one has a source, they are Hidden and keep their space.
            // With PlayerIndex 0, a missing B beside a present C is Hidden, so C stays in its
            // slot.
            Media01.Visibility = Media01.Source != null && (App.Current.PlayerIndex == 1 || App.Current.PlayerIndex == 0)
                ? Visibility.Visible
                : Visibility.Collapsed;
            Media02.Visibility = App.Current.PlayerIndex == 2 || App.Current.PlayerIndex == 0
                ? (Media02.Source != null ? Visibility.Visible : (Media03.Source != null ? Visibility.Hidden : Visibility.Collapsed))
                : Visibility.Collapsed;
            Media03.Visibility = App.Current.PlayerIndex == 3 || App.Current.PlayerIndex == 0
                ? (Media03.Source != null ? Visibility.Visible : (Media02.Source != null ? Visibility.Hidden : Visibility.Collapsed))
                : Visibility.Collapsed;

            Console.WriteLine("三頻同步完畢 處理計時:" + DateTime.Now);
            Console.WriteLine("處理完畢 處理計時:" + DateTime.Now);
            // Releasing the guard last means the next LoadVideo call can only start once this one
            // has finished all its steps.
            _isLoaded = true;
        }

        private void SetSpeedChart()
        {
            try
            {
                if (App.Current.currentVideoA == null)
                    return;

                int play_seconds = 0;
                // Each packet, sorted by Position, gets its own queued dispatcher action.
                // play_seconds is one variable shared by all actions and advanced inside them, so
                // the actions number the seconds 0, 1, 2 in queue order.
                for (int i = 0; i < App.Current.currentVideoA.Packets.Count; i++)
                {
                    GNSSPacket item = App.Current.currentVideoA.Packets.OrderBy(x => x.Position).ToList()[i];
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            int seconds = 0;
                            int minutes = 0;
                            // The split only feeds TimeSpan, so the x value is always play_seconds
                            // plus the milliseconds. At second 75, speed points land at 75.5 and
                            // 76.0 and axis points at 75.0, 75.2, 75.4, 75.6, 75.8 and 75.975.
                            if (play_seconds > 60)
                            {
                                seconds = play_seconds % 60;
                                minutes = play_seconds / 60;
                            }
                            else
                            {
                                seconds = play_seconds;
                            }

                            // With SystemSetting_ComboBoxItem1 at 0, two speed points come from
                            // SpcntNum and SpcntNum1. Otherwise one RMC point is added, and only
                            // for a valid "A" fix.
                            if (Settings.Default.SystemSetting_ComboBoxItem1 == 0)
                            {
                                ViewModel.SpeedChart.Data.Add(new DataPoint(new TimeSpan(0, 0, minutes, seconds, 500).TotalSeconds,
                                    (int)(item.SPCNT.SpcntNum * 2u * 3600u / 637u / item.ID3.id3)));
                                ViewModel.SpeedChart.Data.Add(new DataPoint(new TimeSpan(0, 0, minutes, seconds, 1000).TotalSeconds,
                                    (int)(item.SPCNT.SpcntNum1 * 2u * 3600u / 637u / item.ID3.id3)));
                            }
                            else if (item.RMC.Status == "A")
                            {
                                ViewModel.SpeedChart.Data.Add(new DataPoint(new TimeSpan(0, 0, minutes, seconds, 1000).TotalSeconds, item.RMC.Speed * 1.852));
                            }

                            // Each packet must hold at least five FB, LR and UD samples. With
                            // fewer, or if the speed math throws, the catch skips the increment
                            // below, and the next packet is plotted at the same second.
                            for (int p = 0; p < 5; p++)
                            {
                                ViewModel.SpeedChart.Data2.Add(new DataPoint(new TimeSpan(0, 0, minutes, seconds, 200 * p).TotalSeconds, item.FB.ToList()[p].VeloFB / 4096d));
                                ViewModel.SpeedChart.Data3.Add(new DataPoint(new TimeSpan(0, 0, minutes, seconds, 200 * p).TotalSeconds, item.LR.ToList()[p].VeloLR / 4096d));
                                ViewModel.SpeedChart.Data4.Add(new DataPoint(new TimeSpan(0, 0, minutes, seconds, 200 * p).TotalSeconds, item.UD.ToList()[p].VeloUD / 4096d));
                            }

                            ViewModel.SpeedChart.Data2.Add(new DataPoint(new TimeSpan(0, 0, minutes, seconds, 975).TotalSeconds, item.FB.ToList()[4].VeloFB / 4096d));
                            ViewModel.SpeedChart.Data3.Add(new DataPoint(new TimeSpan(0, 0, minutes, seconds, 975).TotalSeconds, item.LR.ToList()[4].VeloLR / 4096d));
                            ViewModel.SpeedChart.Data4.Add(new DataPoint(new TimeSpan(0, 0, minutes, seconds, 975).TotalSeconds, item.UD.ToList()[4].VeloUD / 4096d));
                            ViewModel.SpeedChart.Position = play_seconds;
                            play_seconds++;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("onGNSSReceive2:" + ex.Message);
            }
        }

        private async void OnGNSSReceive()
        {
            if (Media01 != null && App.Current.currentVideoA != null)
            {
                // The whole seconds of the position serve as the packet index, one packet per
                // second. Once they reach the packet count, this tick draws nothing.
                if ((int)Media01.Position.TotalSeconds >= App.Current.currentVideoA.Packets.Count)
                    return;

                // The whole seconds of the position are the packet index, and previtem is the
                // packet before it, or the same packet at second 0. At 3.2 s the item is packet 3
                // and previtem is packet 2.
                GNSSPacket previtem = null;
                if ((int)Media01.Position.TotalSeconds > 0)
                    previtem = App.Current.currentVideoA.Packets.OrderBy(x => x.Position).ToList()[(int)Media01.Position.TotalSeconds - 1];
                else
                    previtem = App.Current.currentVideoA.Packets.OrderBy(x => x.Position).ToList()[(int)Media01.Position.TotalSeconds];

                GNSSPacket item = App.Current.currentVideoA.Packets.OrderBy(x => x.Position).ToList()[(int)Media01.Position.TotalSeconds];
                // At 3.2 s, 2.7 is not ≥ 3, so this is the first half. At 3.7 s, 3.2 ≥ 3 gives
                // false.
                firstHalfSecond = !(Media01.Position.TotalSeconds - 0.5 >= (int)Media01.Position.TotalSeconds);

                if (firstHalfSecond)
                {
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The map moves only in the first half, and only for a valid non-zero fix
                        // whose latitude and longitude both differ from the previous packet's. A
                        // valid previous point adds a segment; otherwise initStart places a new
                        // start point.
                        if (item.RMC.Latitude != 0 && item.RMC.Longitude != 0 && item.RMC.Status == "A" &&
                            item.RMC.Latitude != previtem.RMC.Latitude && item.RMC.Longitude != previtem.RMC.Longitude)
                        {
                            try
                            {
                                int speed = 0;
                                if (Settings.Default.SystemSetting_ComboBoxItem1 == 0)
                                    speed = (int)(item.SPCNT.SpcntNum * 2u * 3600u / 637u / item.ID3.id3);
                                else
                                    speed = (int)(item.RMC.Speed * 1.852);

                                if (previtem != null && previtem.RMC.Latitude != 0 && previtem.RMC.Longitude != 0 && previtem.RMC.Status == "A")
                                {
                                    webGoogleMap.ExecuteScriptAsync(string.Format("addLocation2({0}, {1}, {2}, {3}, {4});",
                                        previtem.RMC.Latitude, previtem.RMC.Longitude, item.RMC.Latitude, item.RMC.Longitude, speed));
                                    _last_rmc_status = "A";
                                }
                                else
                                {
                                    webGoogleMap.ExecuteScriptAsync(string.Format("initStart({0}, {1});", item.RMC.Latitude, item.RMC.Longitude));
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("addLocation:" + ex.Message);
                            }
                        }
                    }));
                }

                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // The speed display follows the half-second: SpcntNum in the first half
                        // and SpcntNum1 in the second, or the RMC speed when the fix is valid. If
                        // the calculation throws, the previous value stays.
                        if (Settings.Default.SystemSetting_ComboBoxItem1 == 0)
                        {
                            if (firstHalfSecond)
                                ViewModel.SpeedChart.Speed = (int)(item.SPCNT.SpcntNum * 2u * 3600u / 637u / item.ID3.id3);
                            else
                                ViewModel.SpeedChart.Speed = (int)(item.SPCNT.SpcntNum1 * 2u * 3600u / 637u / item.ID3.id3);
                        }
                        else if (item.RMC.Status == "A")
                        {
                            ViewModel.SpeedChart.Speed = (int)(item.RMC.Speed * 1.852);
                        }
                    }
                    catch
                    {
                    }

                    if (firstHalfSecond)
                    {
                        // The brake lamp reads previtem's PinBrake in the first half and PinBrake1
                        // in the second. The turn and manual lamps below always read previtem's
                        // single flags. Each lamp shows its lit colour or white.
                        if (previtem.PIN.PinBrake)
                        {
                            BrakeLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFF8582");
                            BrakeLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FF8582");
                        }
                        else
                        {
                            BrakeLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                            BrakeLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FFFFFF");
                        }
                    }
                    else if (previtem.PIN.PinBrake1)
                    {
                        BrakeLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFF8582");
                        BrakeLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FF8582");
                    }
                    else
                    {
                        BrakeLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        BrakeLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FFFFFF");
                    }

                    if (previtem.PIN.PinTurnRight)
                    {
                        TurnRightLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FBE9A1");
                        TurnRightLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FBE9A1");
                    }
                    else
                    {
                        TurnRightLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        TurnRightLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FFFFFF");
                    }

                    if (previtem.PIN.PinTurnLeft)
                    {
                        TurnLeftLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FBE9A1");
                        TurnLeftLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FBE9A1");
                    }
                    else
                    {
                        TurnLeftLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        TurnLeftLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FFFFFF");
                    }

                    if (previtem.PIN.PinManual)
                    {
                        EventLight.Fill = (Brush)new BrushConverter().ConvertFromString("#5FE3A1");
                        EventLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#335FE3A1");
                    }
                    else
                    {
                        EventLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        EventLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FFFFFF");
                    }

                    // The flip lasts only until the next tick, which recomputes firstHalfSecond from
                    // the position before reading it.
                    firstHalfSecond = !firstHalfSecond;
                }));
            }
        }

        private void LoadPlayerList()
        {
            // Clearing the collection and resetting index to 1 makes a rebuild start from scratch.
            ViewModel.SelectedFile.SelectedFiles.Clear();
            index = 1;
            try
            {
                // Files in the direct subfolders are read before files in the root; deeper levels
                // are not scanned. Files of one group can still merge across folders, because
                // GenerateFiles matches on the name. Any listing error ends the scan, and the
                // entries found so far are kept.
                foreach (string directory in Directory.GetDirectories(selectFloderPath))
                {
                    foreach (string file in Directory.GetFiles(directory))
                        GenerateFiles(file, index);
                }

                foreach (string file in Directory.GetFiles(selectFloderPath))
                    GenerateFiles(file, index);
            }
            catch (Exception)
            {
            }

            ReloadPlayerList();
            // The guard is freed and all sources are released, since the old IDs no longer match
            // the rebuilt list.
            _isLoaded = true;
            Media01.Source = null;
            Media02.Source = null;
            Media03.Source = null;
            logger.Info(lstSelectedFile);
        }

        private void GenerateFiles(string file_name, int id)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(file_name);
                // Only .ts files count. The name layout is read by position: characters 0–7 are
                // the date, 9–14 are HHmmss, 15 is the channel letter and 20 is the event code. A
                // name too short for these throws, and the catch logs it.
                if (fileInfo.Extension.ToLower() != ".ts")
                    return;

                DateTime filetime = DateTime.ParseExact(fileInfo.Name.Substring(9, 6), "HHmmss", CultureInfo.InvariantCulture);
                // A file joins an existing entry with the same date whose time is within ±2 s.
                // 115959 and 120001 differ by −2 s and merge, while 120000 and 120003 do not. Only
                // entries already added are searched.
                SelectedFiles entry = ViewModel.SelectedFile.SelectedFiles.FirstOrDefault(x =>
                {
                    if (x.FileDate != fileInfo.Name.Substring(0, 8))
                        return false;

                    TimeSpan difference = DateTime.ParseExact(x.FileTime, "HHmmss", CultureInfo.InvariantCulture) - filetime;
                    return difference.Hours == 0 && difference.Minutes == 0 && difference.Seconds <= 2 && difference.Seconds >= -2;
                });

                if (entry == null)
                {
                    entry = new SelectedFiles
                    {
                        ID = id,
                        Name = fileInfo.Name,
                        IsSelected = false,
                        IsCheck = false,
                        Playing = Visibility.Visible,
                        FileCreationTime = fileInfo.CreationTime,
                        FileDate = fileInfo.Name.Substring(0, 8),
                        FileTime = fileInfo.Name.Substring(9, 6)
                    };

                    // Letters other than A, B and C leave all three paths unset.
                    switch (fileInfo.Name.Substring(15, 1).ToUpper())
                    {
                        case "A":
                            entry.APath = fileInfo.FullName;
                            break;
                        case "B":
                            entry.BPath = fileInfo.FullName;
                            break;
                        case "C":
                            entry.CPath = fileInfo.FullName;
                            break;
                    }

                    // "SAV" must appear after position 0. A code from 0 to 7 marks HasEvent. Any
                    // other code marks HasHandEvent, and HasEvent too unless the code is "8". So
                    // '3' means event only, '8' means hand event only, and 'M' means both.
                    if (fileInfo.Name.IndexOf("SAV") > 0)
                    {
                        entry.Event = fileInfo.Name.Substring(20, 1);
                        if (!new[] { "0", "1", "2", "3", "4", "5", "6", "7" }.Any(entry.Event.Contains))
                        {
                            if (!entry.Event.Equals("8"))
                                entry.HasEvent = Visibility.Visible;
                            else
                                entry.HasEvent = Visibility.Collapsed;
                            entry.HasHandEvent = Visibility.Visible;
                        }
                        else
                        {
                            entry.HasEvent = Visibility.Visible;
                        }
                    }

                    // A new entry is added only if its DT lies in the picker range and it passes
                    // both toggles. index rises only here, so skipped files use up no ID.
                    if (Convert.ToDateTime(entry.DT) >= Convert.ToDateTime(dtpStartDT.Text + " " + dtpStartTime.Text) &&
                        Convert.ToDateTime(entry.DT) <= Convert.ToDateTime(dtpEndDT.Text + " " + dtpEndTime.Text) &&
                        (!_filter_event || entry.HasEvent == Visibility) &&
                        (!_filter_hand_event || entry.HasHandEvent == Visibility))
                    {
                        ViewModel.SelectedFile.SelectedFiles.Add(entry);
                        index++;
                    }
                }
                else
                {
                    // A matching file logs its time difference in seconds and then sets its own
                    // channel path and event fields on the existing entry, overwriting earlier
                    // values.
                    Console.WriteLine("檔案差異:" + entry.FileTime + ":" + filetime.ToString("HHmmss") + "=" +
                        (DateTime.ParseExact(entry.FileTime, "HHmmss", CultureInfo.InvariantCulture) - filetime).TotalSeconds);

                    switch (fileInfo.Name.Substring(15, 1).ToUpper())
                    {
                        case "A":
                            entry.APath = fileInfo.FullName;
                            break;
                        case "B":
                            entry.BPath = fileInfo.FullName;
                            break;
                        case "C":
                            entry.CPath = fileInfo.FullName;
                            break;
                    }

                    if (fileInfo.Name.IndexOf("SAV") > 0)
                    {
                        entry.Event = fileInfo.Name.Substring(20, 1);
                        if (!new[] { "0", "1", "2", "3", "4", "5", "6", "7" }.Any(entry.Event.Contains))
                        {
                            if (!entry.Event.Equals("8"))
                                entry.HasEvent = Visibility.Visible;
                            else
                                entry.HasEvent = Visibility.Collapsed;
                            entry.HasHandEvent = Visibility.Visible;
                        }
                        else
                        {
                            entry.HasEvent = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("LoadPlayerList", ex);
            }
        }

        private void OnMediaDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!is_media_01_full_open && Media01.Source != null)
            {
                // Only A passes the correction flag. B and C open full screen uncorrected. The
                // windows are modeless, and their Closed handlers clear the guard flags.
                FullScreen fullScreen = new FullScreen(Media01, _isFishEyeCali) { Owner = this };
                fullScreen.Closed += Full_media01_Close;
                fullScreen.Show();
                is_media_01_full_open = true;
            }
        }

        private void OnMediaDoubleClick2(object sender, MouseButtonEventArgs e)
        {
            if (!is_media_02_full_open && Media02.Source != null)
            {
                FullScreen fullScreen = new FullScreen(Media02, false);
                fullScreen.Closed += Full_media02_Close;
                fullScreen.Owner = this;
                fullScreen.Show();
                is_media_02_full_open = true;
            }
        }

        private void OnMediaDoubleClick3(object sender, MouseButtonEventArgs e)
        {
            if (!is_media_03_full_open && Media03.Source != null)
            {
                FullScreen fullScreen = new FullScreen(Media03, false);
                fullScreen.Closed += Full_media03_Close;
                fullScreen.Owner = this;
                fullScreen.Show();
                is_media_03_full_open = true;
            }
        }

        private void Full_media01_Close(object sender, EventArgs e)
        {
            is_media_01_full_open = false;
            Activate();
        }

        private void Full_media02_Close(object sender, EventArgs e)
        {
            is_media_02_full_open = false;
            Activate();
        }

        private void Full_media03_Close(object sender, EventArgs e)
        {
            // Clearing the flag lets C open full screen again.
            is_media_03_full_open = false;
        }

        private void _TimersTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on the UI thread. A B or C player whose state differs from A is started,
            // matched to A's speed and seeked when A plays, or paused when A does not. A player in
            // the same state as A is just seeked. Stop comes last inside the async lambda, so it
            // runs after the awaited seeks.
            Dispatcher.Invoke<Task>(async () =>
            {
                if (Media01.Source != null)
                {
                    if (Media02.Source != null)
                    {
                        if (Media02.MediaState != Media01.MediaState)
                        {
                            if (Media01.IsPlaying)
                            {
                                await Media02.Play();
                                if (Media02.SpeedRatio != Media01.SpeedRatio)
                                    Media02.SpeedRatio = Media01.SpeedRatio;
                                await Media02.Seek(Media01.Position);
                            }
                            else
                            {
                                await Media02.Pause();
                            }
                        }
                        else
                        {
                            await Media02.Seek(Media01.Position);
                        }
                    }

                    if (Media03.Source != null)
                    {
                        if (Media03.MediaState != Media01.MediaState)
                        {
                            if (Media01.IsPlaying)
                            {
                                await Media03.Play();
                                if (Media03.SpeedRatio != Media01.SpeedRatio)
                                    Media03.SpeedRatio = Media01.SpeedRatio;
                                await Media03.Seek(Media01.Position);
                            }
                            else
                            {
                                await Media03.Pause();
                            }
                        }
                        else
                        {
                            await Media03.Seek(Media01.Position);
                        }
                    }
                }
                _TimersTimer.Stop();
            });
        }

        private void GnssTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a pool thread every 500 ms and forces a collection each tick.
            // Dispatcher.Invoke blocks this thread only until OnGNSSReceive reaches its first
            // await.
            GC.Collect();
            Dispatcher.Invoke(new Action(OnGNSSReceive));
        }

        private void lstSelectedFile_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A click whose original source is a Border does not load. Items[0] throws on an
                // empty list, and the empty catch absorbs that and any other error.
                SelectedFiles selectedFile = (SelectedFiles)(sender as ListViewItem).Content;
                bool isBorder = e.OriginalSource is Border;
                if (selectedFile != null && !isBorder)
                {
                    if (lstSelectedFile.Items[0] != null)
                    {
                        LoadVideo(selectedFile.ID, false);
                        App.Current.NowPlayLastIndex = selectedFile.ID;
                    }
                }
            }
            catch
            {
            }
        }

        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            // Checks or unchecks every entry in the collection, including entries the list does
            // not show.
            foreach (SelectedFiles file in ViewModel.SelectedFile.SelectedFiles)
                file.IsCheck = true;
        }

        private void SelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (SelectedFiles file in ViewModel.SelectedFile.SelectedFiles)
                file.IsCheck = false;
        }

        private void dtpStartDT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!string.IsNullOrEmpty(selectFloderPath))
                LoadPlayerList();
        }

        private void BtnFishEye_Click(object sender, RoutedEventArgs e)
        {
            // The background shows the old state before the toggle. The currently selected entry
            // is then reloaded, because the correction filter is only applied while a clip opens.
            if (_isFishEyeCali)
                Border_FishEye.Background = Brushes.Transparent;
            else
                Border_FishEye.Background = Brushes.Black;

            _isFishEyeCali = !_isFishEyeCali;
            Settings.Default.IsFishEyeCali = _isFishEyeCali;
            Settings.Default.Save();

            if (lstSelectedFile.SelectedIndex > -1)
            {
                SelectedFiles selectedFile = (SelectedFiles)lstSelectedFile.Items[lstSelectedFile.SelectedIndex];
                if (selectedFile != null)
                    LoadVideo(selectedFile.ID, false);
            }
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Saves the first player's current volume rather than the slider's new value.
            Settings.Default.Volume = App.Current.MediaElement1.Volume;
            Settings.Default.Save();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Each toggle rebuilds the list from disk, because GenerateFiles applies the filters
            // when it adds entries.
            _filter_hand_event = !_filter_hand_event;
            LoadPlayerList();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _filter_event = !_filter_event;
            LoadPlayerList();
        }

        private void ReloadPlayerList()
        {
            // Applies the same filters as GenerateFiles and sorts by DT. IDs are then set from 0
            // in that order, so three entries get 0, 1 and 2, and an entry's ID is its list
            // position.
            IOrderedEnumerable<SelectedFiles> files = ViewModel.SelectedFile.SelectedFiles
                .Where(x => !_filter_event || x.HasEvent == Visibility)
                .Where(x => !_filter_hand_event || x.HasHandEvent == Visibility)
                .Where(x => Convert.ToDateTime(x.DT) >= Convert.ToDateTime(dtpStartDT.Text + " " + dtpStartTime.Text))
                .Where(x => Convert.ToDateTime(x.DT) <= Convert.ToDateTime(dtpEndDT.Text + " " + dtpEndTime.Text))
                .OrderBy(x => x.DT);

            int id = 0;
            foreach (SelectedFiles file in files)
            {
                file.ID = id;
                id++;
            }
            lstSelectedFile.ItemsSource = files;
        }

        private bool IsInternetAvailable()
        {
            try
            {
                // Only a DNS lookup is tried. A SocketException means no connection; other
                // exceptions are not caught here.
                System.Net.Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// When isLaunched is set, closing asks first: Yes shuts the whole application down, No
        /// cancels. Otherwise the window closes without asking.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (App.Current.isLaunched)
            {
                if (MessageBox.Show(Properties.Resources.AlertCloseWindow, Properties.Resources.TipWindowTitle, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Application.Current.Shutdown();
                    return;
                }
                e.Cancel = true;
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // The maximize button's image follows the window state: the "return" image while
            // maximized, the "full" image otherwise.
            if (WindowState == WindowState.Maximized)
            {
                imgMaxButton.Source = new BitmapImage(new Uri("Images/btn_return.png", UriKind.Relative));
                return;
            }
            imgMaxButton.Source = new BitmapImage(new Uri("Images/btn_full.png", UriKind.Relative));
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Only a Shift-click selects a range. A plain click leaves just the binding to check
            // the one row.
            if ((Forms.Control.ModifierKeys & Forms.Keys.Shift) != Forms.Keys.Shift)
                return;

            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null)
                return;

            // Checked is raised before the binding writes IsCheck back, so the clicked row is not
            // yet counted. With no other row checked, the range is the clicked row alone.
            int ID = (int)checkBox.Tag;
            int maxID = ViewModel.SelectedFile.SelectedFiles.Where(x => x.IsCheck).Select(x => x.ID).DefaultIfEmpty(ID).Max();
            int minID = ViewModel.SelectedFile.SelectedFiles.Where(x => x.IsCheck).Select(x => x.ID).DefaultIfEmpty(ID).Min();

            // With rows 3 and 7 checked, Shift-clicking 1 checks 1–3 and Shift-clicking 9 checks
            // 7–9. Shift-clicking 5, between them, falls to the last branch and checks 3–5. With
            // nothing checked, min and max equal the clicked ID and only that row is checked.
            if (ID < minID)
            {
                foreach (SelectedFiles file in ViewModel.SelectedFile.SelectedFiles.Where(x => x.ID >= ID && x.ID <= minID))
                    file.IsCheck = true;
            }
            else if (ID > maxID)
            {
                foreach (SelectedFiles file in ViewModel.SelectedFile.SelectedFiles.Where(x => x.ID >= maxID && x.ID <= ID))
                    file.IsCheck = true;
            }
            else if (ID == maxID)
            {
                foreach (SelectedFiles file in ViewModel.SelectedFile.SelectedFiles.Where(x => x.ID >= minID && x.ID <= ID))
                    file.IsCheck = true;
            }
            else if (ID == minID)
            {
                foreach (SelectedFiles file in ViewModel.SelectedFile.SelectedFiles.Where(x => x.ID >= ID && x.ID <= maxID))
                    file.IsCheck = true;
            }
            else
            {
                foreach (SelectedFiles file in ViewModel.SelectedFile.SelectedFiles.Where(x => x.ID >= minID && x.ID <= ID))
                    file.IsCheck = true;
            }
        }

        /// <summary>
        /// Page script in the map can call this object as a WebView2 host object, which
        /// SetupObjectForScripting registers. A .NET host object must be COM-visible, which this
        /// attribute provides.
        /// </summary>
        [ComVisible(true)]
        public class HtmlInteropInternalTestClass
        {
            public void endDragMarkerCS(decimal Lat, decimal Lng)
            {
            }
        }
    }
}
