/*
 * Drives a chart panel with a time axis (TimeLine) and a value axis (YAxis). Init restores four
 * checkbox states from user settings and starts a 100 ms timer. Each tick queues ChkMinAndMax onto
 * the UI thread, which slides the time window to follow the media position. The checkbox handlers
 * save every change at once, and the buttons zoom either axis in 2.5-second or 0.25 steps within
 * the bounds 0–60 and ±8.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace EvraDex.Controls
{
    /// <summary>
    /// SpeechChartControl.xaml 的互動邏輯
    /// </summary>
    public partial class SpeechChartControl : UserControl
    {
        public SpeechChartControl()
        {
            InitializeComponent();
            Init();
        }
        System.Timers.Timer _TimersTimer;
        private void Init()
        {
            chkSpeed.Checked += ChkSpeed_Checked;
            chkFB.Checked += ChkFB_Checked;
            chkLR.Checked += ChkLR_Checked;
            chkUD.Checked += ChkUD_Checked;
            chkSpeed.Unchecked += ChkSpeed_Unchecked;
            chkFB.Unchecked += ChkFB_Unchecked;
            chkLR.Unchecked += ChkLR_Unchecked;
            chkUD.Unchecked += ChkUD_Unchecked;
            // The handlers are attached before these assignments, so restoring a true value raises
            // Checked, which writes the same value back and saves again.
            chkSpeed.IsChecked = Properties.Settings.Default.chkSpd;
            chkUD.IsChecked = Properties.Settings.Default.chkUDG;
            chkFB.IsChecked = Properties.Settings.Default.chkFBG;
            chkLR.IsChecked = Properties.Settings.Default.chkLRG;

            _TimersTimer = new System.Timers.Timer();
            _TimersTimer.Interval = 100;
            _TimersTimer.Elapsed += _TimersTimer_Elapsed;
            _TimersTimer.Start();
        }

        private void _TimersTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the axis update is queued to the control's
            // dispatcher rather than touching TimeLine directly.
            Dispatcher.InvokeAsync(ChkMinAndMax);
        }

        private void ChkMinAndMax()
        {
            try
            {
                if (App.Current.MainWindow != null && App.Current.MainWindow.Media01 != null && App.Current.MainWindow.Media01.Source != null)
                {
                    // Seconds is the seconds component of the TimeSpan (0–59), not the total, so
                    // it stays inside the 0–60 axis range.
                    var now = App.Current.MediaElement1.Position.Seconds;
                    var width = TimeLine.Maximum - TimeLine.Minimum;
                    // When the playhead is at or before the window start, the window moves to
                    // start at now and keeps its width; for example, 10–20 with now at 5 becomes
                    // 5–15.
                    if (TimeLine.Minimum >= now)
                    {
                        TimeLine.Minimum = now > 0 ? now : 0;
                        TimeLine.Maximum = now + width;
                    }
                    // When the playhead is at or past the window end, the window starts at now,
                    // but if that would pass 60 it is pinned to the right edge; for example, width
                    // 10 with now at 12 gives 12–22, and with now at 55 gives 50–60.
                    if (TimeLine.Maximum <= now)
                    {
                        TimeLine.Minimum = now + width > 60d ? 60d - width : now;
                        TimeLine.Maximum = now + width > 60d ? 60d : now + width;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only written to the console, so they do not reach the dispatcher as
                // unhandled exceptions.
                Console.WriteLine("TimelineError:" + e.Message);
            }
        }

        private void ChkUD_Unchecked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.chkUDG = false;
            Properties.Settings.Default.Save();
        }

        private void ChkLR_Unchecked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.chkLRG = false;
            Properties.Settings.Default.Save();
        }

        private void ChkFB_Unchecked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.chkFBG = false;
            Properties.Settings.Default.Save();
        }

        private void ChkSpeed_Unchecked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.chkSpd = false;
            Properties.Settings.Default.Save();
        }

        private void ChkSpeed_Checked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.chkSpd = true;
            Properties.Settings.Default.Save();
        }

        private void ChkUD_Checked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.chkUDG = true;
            Properties.Settings.Default.Save();
        }

        private void ChkLR_Checked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.chkLRG = true;
            Properties.Settings.Default.Save();
        }

        private void ChkFB_Checked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.chkFBG = true;
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Zooms the value axis out by 0.25 on each side, and each edge stops once it reaches ±8.
        /// </summary>
        private void BtnSpeed2_Click(object sender, RoutedEventArgs e)
        {
            if (YAxis.Maximum < 8)
            {
                YAxis.Maximum += 0.25;
            }
            if (YAxis.Minimum > -8)
            {
                YAxis.Minimum -= 0.25;
            }
        }
        /// <summary>
        /// Zooms the value axis in by 0.25 per side, and an edge stops at ±0.25; for example, a
        /// maximum of 0.5 drops to 0.25 and then stays there.
        /// </summary>
        private void BtnSpeed1_Click(object sender, RoutedEventArgs e)
        {
            if (YAxis.Maximum > 0.25)
            {
                YAxis.Maximum -= 0.25;
            }
            if (YAxis.Minimum < -0.25)
            {
                YAxis.Minimum += 0.25;
            }
        }
        /// <summary>
        /// Widens the time window by 5 seconds while it is narrower than 60. An edge that would
        /// cross 0 or 60 gives its 2.5 to the other side, so 0–10 becomes 0–15 and 50–60 becomes
        /// 45–60.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (TimeLine.Maximum - TimeLine.Minimum > 0 && TimeLine.Maximum - TimeLine.Minimum < 60)
            {
                if (TimeLine.Maximum <= 57.5)
                {
                    TimeLine.Maximum += 2.5;
                }
                else
                {
                    TimeLine.Minimum -= 2.5;
                }
                if (TimeLine.Minimum >= 2.5)
                {
                    TimeLine.Minimum -= 2.5;
                }
                else
                {
                    TimeLine.Maximum += 2.5;
                }
            }
            if (TimeLine.Maximum > 60)
            {
                TimeLine.Maximum = 60;
            }
            if (TimeLine.Minimum < 0)
            {
                TimeLine.Minimum = 0;
            }
        }
        /// <summary>
        /// Narrows the time window by 5 seconds while it is at least 10 wide, so it never gets
        /// below 5; for example, 0–60 becomes 2.5–57.5.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (TimeLine.Maximum - TimeLine.Minimum >= 10)
            {
                if (TimeLine.Maximum > 5)
                {
                    TimeLine.Maximum -= 2.5;
                }
                else
                {
                    TimeLine.Minimum += 2.5;
                }
                // Once the start reaches 40 the end moves instead, so 45–55 shrinks to 45–50.
                if (TimeLine.Minimum < 40)
                {
                    TimeLine.Minimum += 2.5;
                }
                else
                {
                    TimeLine.Maximum -= 2.5;
                }
            }
            if (TimeLine.Maximum > 60)
            {
                TimeLine.Maximum = 60;
            }
            if (TimeLine.Minimum < 0)
            {
                TimeLine.Minimum = 0;
            }
        }
        private void BtnSpeedReset_Click(object sender, RoutedEventArgs e)
        {
            YAxis.Maximum = 1.5;
            YAxis.Minimum = -1.5;
        }

        /// <summary>
        /// Restores the full 0–60 second time window.
        /// </summary>
        private void BtnTimeReset_Click(object sender, RoutedEventArgs e)
        {
            TimeLine.Maximum = 60;
            TimeLine.Minimum = 0;
        }
    }
}
