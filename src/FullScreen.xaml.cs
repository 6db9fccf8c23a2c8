/*
 * Shows a full-screen window that mirrors a video element it is given: a rectangle is painted with
 * a live brush of that element, the top bar drags the window and the close button closes it. The
 * timer is stopped when the window unloads.
 */
using Bugsnag;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace EvraDex
{
    /// <summary>
    /// FullScreen.xaml 的互動邏輯
    /// </summary>
    public partial class FullScreen : Window
    {
        private System.Timers.Timer _TimersTimer = new System.Timers.Timer();
        private Unosquare.FFME.MediaElement _mediaElement;
        private Uri _realSource;
        private bool _isFishEyeCali = false;

        public FullScreen(Unosquare.FFME.MediaElement mediaElement, bool isFishEyeCali = false)
        {
            this.InitializeComponent();
            _mediaElement = mediaElement;
            Init();
        }

        public void Init()
        {
            this.Unloaded += FullScreen_Unloaded;
            TopBar.MouseDown += PnMouseDown;
            // Preview (tunnelling) event, so the handler runs before the button marks the
            // mouse-down as handled.
            CloseButton.PreviewMouseDown += CloseButton_MouseDown;

            // A VisualBrush renders the element's current picture, so the rectangle follows
            // playback without moving the element into this window.
            rect.Fill = new VisualBrush(_mediaElement);
        }

        private void FullScreen_Unloaded(object sender, RoutedEventArgs e)
        {
            _TimersTimer.Stop();
        }
        #region Close
        //Close video
        private void CloseButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        #endregion
        //Drag window
        private void PnMouseDown(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down; a right button held at the same time
            // does not start a drag.
            if (e.LeftButton == MouseButtonState.Pressed &&
                e.RightButton != MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
