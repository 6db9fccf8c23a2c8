/*
 * Starts the video player application and holds the state and commands that drive three FFME media
 * elements on the main window. On startup it allows only one running copy and fixes the culture to
 * Japanese. It then starts logging and error reporting and shows either the main window or a
 * password window, before loading FFmpeg and emptying the tmp folder beside the executable. The
 * nested AppCommands class exposes lazily created commands that pause, resume, step, change speed,
 * enlarge one player or show all three, and compose a screenshot. They reach the players through
 * App.Current, with MediaElement1 as the reference whose position and speed the others follow.
 * Shared fields such as PlayerIndex, NowRatio and IsNowPlay carry layout and playback state
 * between those commands, and on exit the players are closed and the tmp folder is emptied again.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Unosquare.FFME;
using EvraDex.Common;
using EvraDex.Helper;
using EvraDex.Models;
using EvraDex.ViewModels;

namespace EvraDex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Before deciding to reload, PauseCommand compares the selected file's APath with
        /// currentVideoA.InputPath and with the source of MediaElement1.
        /// </summary>
        public VideoInfo currentVideoA = new VideoInfo();
        public VideoInfo currentVideoB = new VideoInfo();
        public VideoInfo currentVideoC = new VideoInfo();
        /// <summary>
        /// Layout mode set by the zoom and change-to-main commands: 0 when all three players are
        /// shown, and 1, 2 or 3 when only that MediaElement is enlarged. ScreenshotCommand reads it
        /// to decide which players to capture.
        /// </summary>
        public int PlayerIndex=0;
        public int NowPlayerFrom = 0;
        public int NowPlayLastIndex = 0;
        public bool IsPassword;
        public System.Timers.Timer PlayerTimer = new System.Timers.Timer();
        /// <summary>
        /// Playback speed that resuming reapplies to all three players. The speed commands copy
        /// MediaElement1's new SpeedRatio here, so it is 1 after PlayCommand and 0.5 after one
        /// SlowCommand from normal speed.
        /// </summary>
        public double NowRatio = 1d;
        /// <summary>
        /// Set false whenever the commands pause or step the players, and true just before
        /// PauseCommand resumes them.
        /// </summary>
        public bool IsNowPlay = true;

        /// <summary>
        /// Initializes a new instance of the App class.
        /// </summary>
        public App()
        {
            // FFME needs to know where the FFmpeg binaries are before Library.LoadFFmpeg runs in
            // OnStartup; the path is the ffmpeg\bin folder next to the executable.
            Library.FFmpegDirectory = AppDomain.CurrentDomain.BaseDirectory + @"ffmpeg\bin";
            Library.EnableWpfMultiThreadedVideo = false;
        }

        /// <summary>
        /// Gets the current instance of the whole application.
        /// </summary>
        public static App Current => Application.Current as App;

        /// <summary>
        /// Becomes true in OnStartup right after the main window is constructed, before that window
        /// or the password window is shown.
        /// </summary>
        public bool isLaunched;

        /// <summary>
        /// Gets the main window.
        /// </summary>
        public MainWindow MainWindow => Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// Gets the main window of the Full-Screen mode
        /// </summary>
        public FullScreen FullScreenWindow => Application.Current.Windows.OfType<FullScreen>().FirstOrDefault();

        /// <summary>
        /// Shorthand method to get the MainWindow's MediaElement control.
        /// </summary>
        public Unosquare.FFME.MediaElement MediaElement1 => this.MainWindow?.Media01;

        /// <summary>
        /// Shorthand method to get the MainWindow's MediaElement control.
        /// </summary>
        public Unosquare.FFME.MediaElement MediaElement2 => this.MainWindow?.Media02;

        /// <summary>
        /// Shorthand method to get the MainWindow's MediaElement control.
        /// </summary>
        public Unosquare.FFME.MediaElement MediaElement3 => this.MainWindow?.Media03;

        /// <summary>
        /// Shorthand method to the get the MainWindow's MediaElementHost control.
        /// </summary>

        public Grid MainPlayerWindow => this.MainWindow?.MainPlayerWindow;

        /// <summary>
        /// Commands that are exposed so that you can bind them to actions such as buttons.
        /// </summary>
        public AppCommands Commands { get; } = new AppCommands();

        /// <summary>
        /// Gets resources' view-model.
        /// </summary>
        public RootViewModel ViewModel => Application.Current.Resources["ViewModel"] as RootViewModel;

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as rendering) call <see cref="M:System.Windows.Application.Run" />.
        /// </summary>
        /// <param name="e">Args for the event.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            //ウィンドウの二重起動を防ぐ
            var thisprocessname = Process.GetCurrentProcess().ProcessName;
            // Counts every process with the same name as this one, this process included, so a
            // second copy sees a count of 2 and quits. Environment.Exit ends the process at once
            // instead of waiting for the dispatcher to wind down.
            if (Process.GetProcesses().Count(p => p.ProcessName == thisprocessname) > 1)
            {
                App.Current?.Shutdown();
                Environment.Exit(0);
                return;

            }

            // Adjust application-wide language settings
            var ci = new System.Globalization.CultureInfo("ja-JP");
            // Both the formatting culture and the UI culture of the startup thread are forced to
            // ja-JP.
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            // WPF elements take their Language, and so their number and date formatting, from this
            // metadata default rather than from the thread culture. Overriding it here, before any
            // window exists, makes every element use ja-JP.
            FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement), new FrameworkPropertyMetadata(
            System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Logging is configured from the application's config file and error reporting is
            // started before any window is created.
            log4net.Config.XmlConfigurator.Configure();
            Bugsnag.Clients.WPFClient.Start();

            base.OnStartup(e);


            // The main window is created in code and registered as Application.MainWindow, which
            // the MainWindow, MediaElement and MainPlayerWindow shortcuts above read.
            Application.Current.MainWindow = new MainWindow();
            isLaunched = true;
            // When the saved password setting has text, the main window stays hidden and the
            // password window is shown instead; otherwise the main window appears directly.
            if ((EvraDex.Properties.Settings.Default.OpenPasswordSetting_PasswordBox != ""))
            {
                App.Current.MainWindow.Hide();
                StartPassword wind = new StartPassword();
                wind.Show();
             
            }
            else
            {
                Current.MainWindow.Show();
            }


            // Any exception in this block, whether from loading FFmpeg or from preparing the tmp
            // folder, leads to the same error message and shutdown.
            try
            {
                Library.LoadFFmpeg();

                // The tmp folder next to the executable is created if absent and then emptied of
                // files left from an earlier run. A file that can't be deleted is skipped so the
                // rest still go.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\tmp"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\tmp");
                }

                var files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "\\tmp");
                foreach (string d in files)
                {
                    try
                    {
                        File.Delete(d);
                    }
                    catch (Exception)
                    { }

                }
            }
            catch (Exception ex)
            {
                // Shows the configured FFmpeg path with the exception type and message, then shuts
                // the application down.
                MessageBox.Show(this.MainWindow,
                    $"Unable to Load FFmpeg Libraries from path:" +
                    $"\r\n    {Library.FFmpegDirectory}" +
                    $"\r\n{ex.GetType().Name}: {ex.Message}" +
                    $"\r\n\r\nApplication will exit.",
                    $"FFmpeg Error", MessageBoxButton.OK, MessageBoxImage.Error);
                App.Current?.Shutdown();
            }

        }

        /// <summary>
        /// When overridden in a derived class, is invoked just before the last window for the application is closed.
        /// </summary>
        /// <param name="e">Args for the event.</param>
        protected override void OnExit(ExitEventArgs e)
        {
            // The players are reached through the MainWindow shortcuts, which give null once the
            // window is gone. The empty catch lets exit go on in that case, or when a Close call
            // throws.
            try
            {
                App.Current.MediaElement1.Close();
                App.Current.MediaElement2.Close();
                App.Current.MediaElement3.Close();
                
            }
            catch (Exception)
            {
            }
            // tmp is missing when startup shut down before creating it.
            var tmpFiles = Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\tmp") ? Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "\\tmp") : new string[0];
            // Each leftover file is deleted on its own, so one that can't be removed does not stop
            // the rest.
            foreach (string d in tmpFiles)
            {
                try
                {
                    File.Delete(d);
                }
                catch (Exception)
                {

                }

            }

            base.OnExit(e);
        }

        /// <summary>
        /// Application-wide commands logic and bindings.
        /// </summary>
        public class AppCommands
        {
            readonly WindowStatus PreviousWindowStatus = new WindowStatus();

            internal AppCommands()
            {
            }

            /// <summary>
            /// Each command property below creates its DelegateCommand on first read and caches it
            /// in the matching m_ field, so every binding gets the same instance.
            /// </summary>
            private DelegateCommand m_OpenCommand;
            public DelegateCommand OpenCommand => this.m_OpenCommand ?? (this.m_OpenCommand = new DelegateCommand(async (o) =>
            {
                return;
            }));

            private DelegateCommand m_CloseCommand;

            /// <summary>
            /// Closes only MediaElement1; the other two players are left as they are.
            /// </summary>
            public DelegateCommand CloseCommand => this.m_CloseCommand ?? (this.m_CloseCommand = new DelegateCommand(async (o) =>
            {
                await App.Current.MediaElement1.Close();
            }));

            private DelegateCommand m_PauseCommand;

            /// <summary>
            /// Toggles play and pause for all three players. If a file is selected in the list and
            /// it is neither the source of MediaElement1 nor currentVideoA's input, it is loaded
            /// through MainWindow.LoadVideo instead, and no toggle happens.
            /// </summary>
            public DelegateCommand PauseCommand => this.m_PauseCommand ?? (this.m_PauseCommand = new DelegateCommand(async (o) =>
            {
                if (App.Current.ViewModel.SelectedFile.SelectedFiles.Where(x => x.IsSelected).Count() > 0)
                {

                    // Because && binds tighter than ||, this reads: no source at all, or the
                    // selected path differs both from the current source and from
                    // currentVideoA.InputPath.
                    if (App.Current.MediaElement1.Source == null ||
                        App.Current.ViewModel.SelectedFile.SelectedFiles.Where(x => x.IsSelected).First().APath != App.Current.MediaElement1.Source.LocalPath &&
                        App.Current.ViewModel.SelectedFile.SelectedFiles.Where(x => x.IsSelected).First().APath != App.Current.currentVideoA.InputPath
                        )
                    {
                        //選択したビデオと現在のビデオが異なる場合は、ロードしてから再生
                        App.Current.MainWindow.LoadVideo(App.Current.ViewModel.SelectedFile.SelectedFiles.Where(x => x.IsSelected).First().ID, false);
                        return;
                    }

                }

                // Whether to pause is judged from MediaElement1's state alone; the other two are
                // paused after it without checking their own state.
                if (App.Current.MediaElement1 != null && App.Current.MediaElement1.MediaState == Unosquare.FFME.Common.MediaPlaybackState.Play)
                {
                    App.Current.IsNowPlay = false;
                    await App.Current.MediaElement1.Pause();
                    await App.Current.MediaElement2.Pause();
                    await App.Current.MediaElement3.Pause();
                }
                else if (App.Current.MediaElement1 != null)
                {
                    // Resuming is skipped once MediaElement1 has reached its natural duration, so
                    // a 60 s video sitting at 60 s stays paused.
                    if (App.Current.MediaElement1.Position < App.Current.MediaElement1.NaturalDuration)
                    {
                        App.Current.IsNowPlay = true;
                        // Before playing, the secondary players are moved to MediaElement1's
                        // position and all three get the remembered NowRatio, so a speed of 2
                        // chosen before pausing still holds after resuming. MediaElement1 is
                        // started last.
                        await App.Current.MediaElement2.Seek(App.Current.MediaElement1.Position);
                        await App.Current.MediaElement3.Seek(App.Current.MediaElement1.Position);
                        App.Current.MediaElement1.SpeedRatio = App.Current.NowRatio;
                        App.Current.MediaElement2.SpeedRatio = App.Current.NowRatio;
                        App.Current.MediaElement3.SpeedRatio = App.Current.NowRatio;
                        await App.Current.MediaElement2.Play();
                        await App.Current.MediaElement3.Play();
                        await App.Current.MediaElement1.Play();
                    }
                }

            }));


            private DelegateCommand m_PlayCommand;

            /// <summary>
            /// Does not start playback. It resets all three players and the controller's
            /// SpeechRatio to normal speed, unmutes MediaElement1 and stores 1 in NowRatio.
            /// </summary>
            public DelegateCommand PlayCommand => this.m_PlayCommand ?? (this.m_PlayCommand = new DelegateCommand((o) =>
            {
                App.Current.MediaElement1.SpeedRatio = 1;
                App.Current.MediaElement2.SpeedRatio = 1;
                App.Current.MediaElement3.SpeedRatio = 1;
                App.Current.ViewModel.Controller.SpeechRatio = 1;
                App.Current.MediaElement1.IsMuted = false;
                App.Current.NowRatio= App.Current.MediaElement1.SpeedRatio;


            }));

            private DelegateCommand m_StopCommand;

            /// <summary>
            /// Stops the three players in order, waiting for each stop to finish before starting
            /// the next.
            /// </summary>
            public DelegateCommand StopCommand => this.m_StopCommand ?? (this.m_StopCommand = new DelegateCommand(async (o) =>
            {
                await App.Current.MediaElement1.Stop();
                await App.Current.MediaElement2.Stop();
                await App.Current.MediaElement3.Stop();
            }));



            private DelegateCommand m_SlowCommand;

            /// <summary>
            /// Halves each player's speed only while it is above 0.0625. Starting from 1 the steps
            /// are 0.5, 0.25, 0.125 and 0.0625, and further presses keep 0.0625. The controller's
            /// SpeechRatio and NowRatio follow MediaElement1.
            /// </summary>
            public DelegateCommand SlowCommand => this.m_SlowCommand ?? (this.m_SlowCommand = new DelegateCommand((o) =>
            {
                //遅く再生
                App.Current.MediaElement1.SpeedRatio = App.Current.MediaElement1.SpeedRatio > 0.0625 ? App.Current.MediaElement1.SpeedRatio / 2 : App.Current.MediaElement1.SpeedRatio;
                App.Current.MediaElement2.SpeedRatio = App.Current.MediaElement2.SpeedRatio > 0.0625 ? App.Current.MediaElement2.SpeedRatio / 2 : App.Current.MediaElement2.SpeedRatio;
                App.Current.MediaElement3.SpeedRatio = App.Current.MediaElement3.SpeedRatio > 0.0625 ? App.Current.MediaElement3.SpeedRatio / 2 : App.Current.MediaElement3.SpeedRatio;
                App.Current.ViewModel.Controller.SpeechRatio = App.Current.MediaElement1.SpeedRatio;
                // Sound is kept only at exactly normal speed, so MediaElement1 is muted at 0.5 and
                // unmuted again once the speed is back at 1.
                App.Current.MediaElement1.IsMuted = App.Current.MediaElement1.SpeedRatio == 1 ? false : true;
                App.Current.NowRatio= App.Current.MediaElement1.SpeedRatio;
            }));

            private DelegateCommand m_FastCommand;

            /// <summary>
            /// Doubles each player's speed only while it is below 4, so from 1 the steps are 2 and
            /// then 4, and 4 stays 4. From the slowest value of 0.0625 it takes six presses to
            /// reach 4.
            /// </summary>
            public DelegateCommand FastCommand => this.m_FastCommand ?? (this.m_FastCommand = new DelegateCommand((o) =>
            {
                //はやく再生
                App.Current.MediaElement1.SpeedRatio = App.Current.MediaElement1.SpeedRatio < 4 ? App.Current.MediaElement1.SpeedRatio * 2 : App.Current.MediaElement1.SpeedRatio;
                App.Current.MediaElement2.SpeedRatio = App.Current.MediaElement2.SpeedRatio < 4 ? App.Current.MediaElement2.SpeedRatio * 2: App.Current.MediaElement2.SpeedRatio;
                App.Current.MediaElement3.SpeedRatio = App.Current.MediaElement3.SpeedRatio < 4 ? App.Current.MediaElement3.SpeedRatio * 2 : App.Current.MediaElement3.SpeedRatio;
                App.Current.ViewModel.Controller.SpeechRatio = App.Current.MediaElement1.SpeedRatio;
                // As in SlowCommand, returning to exactly 1 unmutes MediaElement1, and any other
                // speed mutes it.
                App.Current.MediaElement1.IsMuted = App.Current.MediaElement1.SpeedRatio == 1 ? false : true;
                App.Current.NowRatio = App.Current.MediaElement1.SpeedRatio;

            }));

            private DelegateCommand m_ZoomCommand;

            /// <summary>
            /// Shows all three players at fixed sizes: the main one at 391 by 220 and the other two
            /// at about half that, 195 by 110. PlayerIndex 0 makes a screenshot capture all of
            /// them.
            /// </summary>
            public DelegateCommand ZoomCommand => this.m_ZoomCommand ?? (this.m_ZoomCommand = new DelegateCommand((o) =>
            {
                App.Current.MediaElement1.Width = 391;
                App.Current.MediaElement2.Width = 195;
                App.Current.MediaElement3.Width = 195;
                App.Current.MediaElement1.Height = 220;
                App.Current.MediaElement2.Height = 110;
                App.Current.MediaElement3.Height = 110;
                App.Current.MediaElement1.Visibility = Visibility.Visible;
                App.Current.MediaElement2.Visibility = Visibility.Visible;
                App.Current.MediaElement3.Visibility = Visibility.Visible;
                App.Current.PlayerIndex = 0;
            }));

            private DelegateCommand m_ChangeM3toMain;

            /// <summary>
            /// Collapses players 1 and 2 and gives player 3 the Width and Height of
            /// MainPlayerWindow. PlayerIndex 3 makes a screenshot capture only this player.
            /// </summary>
            public DelegateCommand ChangeM3toMain => this.m_ChangeM3toMain ?? (this.m_ChangeM3toMain = new DelegateCommand((o) =>
            {
                App.Current.MediaElement1.Visibility = Visibility.Collapsed;
                App.Current.MediaElement2.Visibility = Visibility.Collapsed;
                App.Current.MediaElement3.Width = App.Current.MainPlayerWindow.Width;
                App.Current.MediaElement3.Height = App.Current.MainPlayerWindow.Height;
                App.Current.MediaElement3.Visibility = Visibility.Visible;
                App.Current.PlayerIndex = 3;
            }));


            private DelegateCommand m_ChangeM2toMain;

            /// <summary>
            /// Same layout switch for player 2, with players 1 and 3 collapsed and PlayerIndex set
            /// to 2.
            /// </summary>
            public DelegateCommand ChangeM2toMain => this.m_ChangeM2toMain ?? (this.m_ChangeM2toMain = new DelegateCommand((o) =>
            {
                App.Current.MediaElement1.Visibility = Visibility.Collapsed;
                App.Current.MediaElement3.Visibility = Visibility.Collapsed;
                App.Current.MediaElement2.Width = App.Current.MainPlayerWindow.Width;
                App.Current.MediaElement2.Height = App.Current.MainPlayerWindow.Height;
                App.Current.MediaElement2.Visibility = Visibility.Visible;
                App.Current.PlayerIndex = 2;
            }));


            private DelegateCommand m_ChangeM1toMain;

            /// <summary>
            /// Same layout switch for player 1, with players 2 and 3 collapsed and PlayerIndex set
            /// to 1.
            /// </summary>
            public DelegateCommand ChangeM1toMain => this.m_ChangeM1toMain ?? (this.m_ChangeM1toMain = new DelegateCommand((o) =>
            {
                App.Current.MediaElement2.Visibility = Visibility.Collapsed;
                App.Current.MediaElement3.Visibility = Visibility.Collapsed;
                App.Current.MediaElement1.Width = App.Current.MainPlayerWindow.Width;
                App.Current.MediaElement1.Height = App.Current.MainPlayerWindow.Height;
                App.Current.MediaElement1.Visibility = Visibility.Visible;
                App.Current.PlayerIndex = 1;

            }));

            /// <summary>
            /// Runs the bundled ffmpeg.exe with the given argument string and no console window,
            /// blocking the calling thread until it exits. Its standard output is then read and
            /// written to the console. Callers pick up their result from the output file named in
            /// their arguments.
            /// </summary>
            private void RunFFMPEG(string cmd)
            {
                string text = string.Empty;
                string ffmpegfile = AppDomain.CurrentDomain.BaseDirectory + @"\ffmpeg\bin\ffmpeg.exe";

                using (var process = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true; // **don't** specify if you want to see the console
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.FileName = ffmpegfile;
                    process.StartInfo.Arguments = cmd;
                    process.Start();
                    process.WaitForExit();
                    text = process.StandardOutput.ReadToEnd();
                    Console.WriteLine("FFMPEG-AVI:" + text);
                }
            }

            private DelegateCommand m_ScreenshotCommand;

            /// <summary>
            /// Pauses all players and asks for a .jpg path. If that is confirmed, it extracts a
            /// frame from each captured video's file with ffmpeg and draws them into one JPEG.
            /// Nothing happens when MediaElement1 has no source.
            /// </summary>
            public DelegateCommand ScreenshotCommand => this.m_ScreenshotCommand ?? (this.m_ScreenshotCommand = new DelegateCommand(async (o) =>
            {
                if (App.Current.MediaElement1.Source != null)
                {
                    await App.Current.MediaElement2.Pause();
                    await App.Current.MediaElement3.Pause();
                    await App.Current.MediaElement1.Pause();

                    // Moves players 2 and 3 to MediaElement1's paused position so all three
                    // displays show the same moment.
                    await App.Current.MediaElement2.Seek(App.Current.MediaElement1.Position);
                    await App.Current.MediaElement3.Seek(App.Current.MediaElement1.Position);


                    System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                    sfd.DefaultExt = ".jpg";//拡張子を指定
                    sfd.Filter = "Image files (*.jpg)|*.jpg";//ファイルのフィルタを指定
                    sfd.FileName = "capture_picture";
                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        System.Drawing.Image img1 = null;
                        System.Drawing.Image img2 = null;
                        System.Drawing.Image img3 = null;
                        bool saveFailed = false;

                        using (MemoryStream ms1 = new MemoryStream())
                        using (MemoryStream ms2 = new MemoryStream())
                        using (MemoryStream ms3 = new MemoryStream())
                        {
                            // Frames are taken 36 ms before MediaElement1's position, and the same
                            // time is used for every video. For example, a position of
                            // 00:01:05.500 gives the ffmpeg seek string 00:01:05.464.
                            TimeSpan position = App.Current.MediaElement1.Position - new TimeSpan(0, 0, 0, 0, 36);
                            string seekTime = position.ToString(@"hh\:mm\:ss\.fff");
                            // MediaElement1 is captured in the all-players layout and when it is
                            // the enlarged player. Its Source is not checked again here because
                            // the outer check already required it.
                            if (App.Current.PlayerIndex == 0 || App.Current.PlayerIndex == 1)
                            {
                                var headpicture = System.IO.Path.GetTempPath() + "Media01.jpg";

                                // With the IsFishEyeCali setting on, the frame is cropped, padded
                                // and passed through ffmpeg's lenscorrection filter; otherwise it
                                // is extracted as it is.
                                if (EvraDex.Properties.Settings.Default.IsFishEyeCali)
                                {
                                    RunFFMPEG(string.Format(
                                    " -i \"{0}\" -ss \"{1}\" -muxdelay 0 -y -vf \"crop = 1920:1040:0:0,pad=2090:1040:(ow-iw)/2:(oh-ih)/2,lenscorrection = cx = 0.5:cy = 0.5:k1 = -0.28214:k2 =  0.066549\" -preset veryfast  -vframes 1 \"{2}\"",
                                    App.Current.MediaElement1.Source.LocalPath, seekTime, headpicture));
                                }
                                else
                                {
                                    String cmd = string.Format(" -i \"{0}\" -ss \"{1}\" -muxdelay 0 -y -vsync 1 -r 28 -vframes 1 \"{2}\"",
                                    App.Current.MediaElement1.Source.LocalPath, seekTime, headpicture);
                                    RunFFMPEG(cmd);
                                }

                                // Image.FromFile keeps the temp file open until the image is
                                // disposed. The using statement further down releases it, so the
                                // next capture can overwrite the file.
                                img1 = System.Drawing.Image.FromFile(headpicture);

                            }

                            if (App.Current.MediaElement2.Source != null && (App.Current.PlayerIndex == 0 || App.Current.PlayerIndex == 2))
                            {
                                var frontpicture = System.IO.Path.GetTempPath() + "Media02.jpg";

                                RunFFMPEG(string.Format(
                                    "-i \"{0}\" -ss \"{1}\" -muxdelay 0 -y -vsync 1 -r 28 -vframes 1 \"{2}\"",
                                    App.Current.MediaElement2.Source.LocalPath, seekTime, frontpicture));
                                // The first frame loaded always goes into img1. When only player 2
                                // or 3 is enlarged, its frame therefore becomes the single
                                // full-size picture.
                                if (img1 == null)
                                {
                                    img1 = System.Drawing.Image.FromFile(frontpicture);
                                }
                                else
                                {
                                    img2 = System.Drawing.Image.FromFile(frontpicture);
                                }

                            }

                            if (App.Current.MediaElement3.Source != null && (App.Current.PlayerIndex == 0 || App.Current.PlayerIndex == 3))
                            {
                                var leftpicture = System.IO.Path.GetTempPath() + "Media03.jpg";
                                String cmd = string.Format(" -i \"{0}\" -ss \"{1}\" -muxdelay 0 -y -vsync 1 -r 28 -vframes 1 \"{2}\"",
                                    App.Current.MediaElement3.Source.LocalPath, seekTime, leftpicture);
                                RunFFMPEG(cmd);
                                if (img1 == null)
                                {
                                    img1 = System.Drawing.Image.FromFile(leftpicture);
                                }
                                else
                                {
                                    img3 = System.Drawing.Image.FromFile(leftpicture);
                                }
                            }

                            // A lone image is drawn at 1280 by 720. Otherwise img1 fills the top
                            // 1280 by 720, and img2 and img3 take the left and right halves of a
                            // 360-high strip below, giving 1280 by 1080; a missing one leaves its
                            // half blank. The using block disposes all three, null ones included.
                            using (img1) using (img2) using (img3)
                            if (img1 != null && img2 == null && img3 == null)
                                {
                                    using (Bitmap bmp = new Bitmap(1280, 720))//保存先画像ファイルの大きさ
                                    {
                                        using (var g = Graphics.FromImage(bmp))
                                        {
                                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                                            g.DrawImage(img1, 0, 0, 1280, 720);
                                            g.Save();
                                        }
                                        try
                                        {
                                            // A failure to write the chosen file is only recorded
                                            // in saveFailed, so the message after the block can
                                            // report it.
                                            bmp.Save(sfd.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        }
                                        catch (Exception)
                                        {
                                            saveFailed = true;
                                        }
                                    }
                                }
                                else if (img1 != null)
                                {
                                    using (Bitmap bmp = new Bitmap(1280, 720 + 360))//保存先画像ファイルの大きさ
                                    {
                                        using (var g = Graphics.FromImage(bmp))
                                        {
                                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                            g.DrawImage(img1, 0, 0, 1280, 720);
                                            if (img2 != null)
                                            {
                                                g.DrawImage(img2, 0, 720, (640), (360));
                                            }
                                            if (img3 != null)
                                            {
                                                g.DrawImage(img3, (640), 720, (640), (360));
                                            }
                                            g.Save();
                                        }
                                        try
                                        {
                                            bmp.Save(sfd.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        }
                                        catch (Exception)
                                        {
                                            saveFailed = true;
                                        }
                                    }
                                }

                        }

                        // Reports success only when a frame was loaded and the picture was saved.
                        if (saveFailed || img1 == null && img2 == null && img3 == null)
                        {
                            System.Windows.MessageBox.Show("保存できませんでした");
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("保存しました");
                        }
                    }

                    return;

                }


            }));

            private DelegateCommand m_MovePreVideoCommand;

            /// <summary>
            /// Pauses all players if they are not already paused, then steps one frame back. At 0.1
            /// s into the video or less, it loads the previous recording instead.
            /// </summary>
            public DelegateCommand MovePreVideoCommand => this.m_MovePreVideoCommand ?? (this.m_MovePreVideoCommand = new DelegateCommand(async (o) =>
            {
                if (App.Current.MediaElement1.Source != null)
                {
                    // Stepping works on paused players, so they are paused first when
                    // MediaElement1 is in any other state.
                    if (App.Current.MediaElement1.MediaState != Unosquare.FFME.Common.MediaPlaybackState.Pause)
                    {
                        await App.Current.MediaElement1.Pause();
                        await App.Current.MediaElement2.Pause();
                        await App.Current.MediaElement3.Pause();
                        App.Current.IsNowPlay = false;
                    }

                    if (App.Current.MediaElement1.Position.TotalSeconds > 0.1)
                    {
                        await App.Current.MediaElement1.StepBackward();
                        await App.Current.MediaElement2.StepBackward();
                        await App.Current.MediaElement3.StepBackward();
                    }
                    else
                    {
                        // First requires a selected file in the list; that file's ID decides which
                        // recording comes before it, so ID 3 leads to loading ID 2.
                        var currfileID = App.Current.ViewModel.SelectedFile.SelectedFiles.Where(x => x.IsSelected).First().ID;
                        var maxFileID = currfileID - 1;

                        // The previous recording is the ID one lower, down to ID 0, the first in the
                        // list. LoadVideo gets true here and false when moving forward.
                        if(maxFileID >= 0)
                        {
                            App.Current.MainWindow.LoadVideo(maxFileID, true);

                        }
                    }
                }
            }));

            /// <summary>
            /// 下一段ビデオ
            /// </summary>
            private DelegateCommand m_MoveNextVideoCommand;

            /// <summary>
            /// Works like MovePreVideoCommand in the forward direction. Before the end it pauses
            /// and steps one frame ahead on all three players; at the end it loads the recording
            /// with the next ID, if one exists.
            /// </summary>
            public DelegateCommand MoveNextVideoCommand => this.m_MoveNextVideoCommand ?? (this.m_MoveNextVideoCommand = new DelegateCommand(async (o) =>
            {
                if (App.Current.MediaElement1.Source != null)
                {
                    // Writes MediaElement1's position and its start, end, natural and remaining
                    // durations to the console for tracing.
                    Console.WriteLine("現在位置:" + App.Current.MediaElement1.Position);
                    Console.WriteLine("片頭時間:" + App.Current.MediaElement1.PlaybackStartTime);
                    Console.WriteLine("片尾時間:" + App.Current.MediaElement1.PlaybackEndTime);
                    Console.WriteLine("總片長:" + App.Current.MediaElement1.NaturalDuration);
                    Console.WriteLine("剩餘時間:" + App.Current.MediaElement1.RemainingDuration);

                    if (App.Current.MediaElement1.Position < App.Current.MediaElement1.NaturalDuration)
                    {
                        if (App.Current.MediaElement1.MediaState != Unosquare.FFME.Common.MediaPlaybackState.Pause)
                        {
                            await App.Current.MediaElement1.Pause();
                            await App.Current.MediaElement2.Pause();
                            await App.Current.MediaElement3.Pause();
                            App.Current.IsNowPlay = false;
                        }

                        await App.Current.MediaElement1.StepForward();
                        await App.Current.MediaElement2.StepForward();
                        await App.Current.MediaElement3.StepForward();
                    }
                    else
                    {
                        var currfileID = App.Current.ViewModel.SelectedFile.SelectedFiles.Where(x => x.IsSelected).First().ID;
                        var maxFileID = App.Current.ViewModel.SelectedFile.SelectedFiles.Max(x => x.ID);

                        // The next ID is bounded by the largest ID in the list, not by the count.
                        // With IDs 0 to 4 and 4 selected, 5 exceeds 4 and nothing is loaded.
                        if(currfileID+1 <= maxFileID)
                        {
                            App.Current.MainWindow.LoadVideo(currfileID+1, false);
                        }

                    }
                }
            }));
        }
    }
}
