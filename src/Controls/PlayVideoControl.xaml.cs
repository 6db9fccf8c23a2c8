/*
 * Keeps MediaElement2 and MediaElement3 aligned with MediaElement1 while the user works the
 * position slider. A drag raises a flag that stops ValueChanged from realigning on every
 * intermediate value. When the drag ends, both secondary elements seek once to MediaElement1's
 * position.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace EvraDex.Controls
{
    /// <summary>
    /// PlayVideoControl.xaml 的互動邏輯
    /// </summary>
    public partial class PlayVideoControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shared by all three handlers: true from drag start until drag completion.
        /// </summary>
        private bool dragStarted = false;

        public PlayVideoControl()
        {
            InitializeComponent();
        }

        private void PositionSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            try
            {
                // MediaElement1 is the reference position for both secondary elements.
                App.Current.MediaElement2.Seek(App.Current.MediaElement1.Position);
                App.Current.MediaElement3.Seek(App.Current.MediaElement1.Position);
                dragStarted = false;
            }
            catch(Exception ex)
            {
                Console.WriteLine("PositionSlider_DragCompleted:" + ex.Message);
                // Cleared on failure too; otherwise ValueChanged would never realign again.
                dragStarted = false;
            }
            
        }

        private void PositionSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // 只有在需要時才重新對齊（差距超過 1 秒）
                if (!dragStarted && Math.Abs(e.NewValue - e.OldValue) > 1.0)
                {
                    // 檢查 MediaElement2 和 MediaElement3 是否有有效來源
                    if (App.Current.MediaElement2.Source != null || App.Current.MediaElement3.Source != null)
                    {
                        dragStarted = true; // 防止遞迴呼叫

                        // 強制將兩者的位置設為與 MediaElement1 相同
                        App.Current.MediaElement2.Position = App.Current.MediaElement1.Position;
                        App.Current.MediaElement3.Position = App.Current.MediaElement1.Position;

                        Console.WriteLine("PositionSlider_ValueChanged:重新對齊");
                        dragStarted = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("PositionSlider_ValueChanged:" + ex.Message);
                dragStarted = false;
            }
        }

        private void PositionSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Set here and cleared only when the drag completes or a handler fails.
            dragStarted = true;
        }
    }
}
