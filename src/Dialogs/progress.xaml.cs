/*
 * Shows simulated progress. A System.Timers.Timer ticks once a second, and each tick moves onto
 * the UI thread to advance the bar by a random step that stays inside the band of the current file
 * and never passes 99. The caller passes the current file number, the file total and a value that
 * sets the largest step. mNowFile and mTotalFiles are public and settable, and each tick reads
 * them again. Closing the window, whether by Cancel or otherwise, stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Timer = System.Timers.Timer;

namespace EvraDex.Dialogs
{
    /// <summary>
    /// progress.xaml 的互動邏輯
    /// </summary>
    public partial class Progress : Window
    {
        public Progress(int nowFile, int totalFiles, int rnd)
        {
            InitializeComponent();
            _TimersTimer = new Timer();
            _TimersTimer.Interval = 1000;
            // Elapsed is raised on a thread-pool thread, which is why the handler goes through the
            // Dispatcher before it touches any control.
            _TimersTimer.Elapsed += _TimersTimer_Elapsed;
            _TimersTimer.Start();
            this.Closed += Progress_Closed;
            this.btnCancel.Click += BtnCancel_Click;

            this.mNowFile = nowFile;
            this.mTotalFiles = totalFiles;
            _rnd =rnd;
        }

        private Timer _TimersTimer  = null;

        public int mNowFile { get; set; }
        public int mTotalFiles { get; set; }

        private int _rnd = 1;
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Progress_Closed(object sender, EventArgs e)
        {
            // Stopping the timer here ends the ticks once the window is gone, so no later Invoke
            // updates a closed window.
            _TimersTimer.Stop();
            _TimersTimer = null;
        }

        private void _TimersTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // 負責處理與原執行緒的連繫事件

            this.Dispatcher.Invoke(new Action(()=> { 
                // mTotalFiles must be positive. Each file owns a band of 100/total percent.
                // With 4 files, file 2 and rnd 40, the band is 25–50 and each tick adds 1–9, since
                // Next excludes its upper bound.
                int maxStep = _rnd / mTotalFiles;               
                Random rnd1 = new Random();
                // When maxStep is 0 or 1, Next(1, 1) returns 1, so each tick still advances the
                // bar by 1.
                int val = rnd1.Next(1, maxStep > 0 ? maxStep : 1);
                int band = 100 / mTotalFiles;                 
                // This clamps at the top of the file's band. With band 25 and file 2, a value of
                // 48 plus 5 stops at 50 and stays there until mNowFile grows.
                if (pbStatus.Value + val > band * mNowFile)
                {
                    pbStatus.Value = band * mNowFile;
                }
                else if (pbStatus.Value + val < band * (mNowFile - 1))
                {
                    // A value below the band start, such as 10 just after moving to file 2, jumps
                    // to 25 plus the step.
                    pbStatus.Value = band * (mNowFile - 1) + val;
                }
                else
                {
                    pbStatus.Value += val;
                }
                // This caps the bar at 99 even for the last file. With 1 file the band is 100, and
                // the cap holds the bar one short of it.
                if(pbStatus.Value > 99)
                {
                    pbStatus.Value = 99;
                }
                txtProgressFile.Text = string.Format("({0}/{1})", mNowFile, mTotalFiles);
            }));

        }
    }
}
