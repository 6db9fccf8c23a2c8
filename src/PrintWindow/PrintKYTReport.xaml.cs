/*
 * Builds a printable report window from images, a map bitmap, a GNSS packet and free-text fields.
 * The constructor loads the XAML, stores the packet, then sets the date and indicator lights from
 * the packet's PIN flags. After that it assigns the images and the user and memo text. Nothing is
 * reread later, so the window shows a snapshot of what was passed in.
 */
using System;
using System.IO;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Drawing;
using EvraDex.Common;
using EvraDex.Properties;

namespace EvraDex.PrintWindow
{
    /// <summary>
    /// PrintKYTReport.xaml 的互動邏輯
    /// </summary>
    public partial class PrintKYTReport : Window
    {
        string sURL = AppDomain.CurrentDomain.BaseDirectory + @"GoogleMap/map.html";
        /// <summary>
        /// Starts as an empty packet, but the constructor argument replaces it before Init reads
        /// it.
        /// </summary>
        GNSSPacket item = new GNSSPacket();
        public PrintKYTReport(ImageSource leftImage, ImageSource speedChartImage,string userName,string memo1,string memo2,string memo3,System.Drawing.Bitmap bitmap, GNSSPacket _item)
        {
            InitializeComponent();
            // The packet must be stored before Init, which reads its PIN flags; a null argument
            // would make Init throw on item.PIN.
            item = _item;
            Init();
            ImageLoad(leftImage,speedChartImage, bitmap);
            SetText(userName, memo1, memo2, memo3);

        }

        /// <summary>
        /// 資料載入
        /// </summary>
        private void SetText(string userName, string memo1, string memo2, string memo3) 
        {
            txtUser.Text = userName;
            Memo1.Text = memo1;
            Memo2.Text = memo2;
            Memo3.Text = memo3;
        }

        private void Init()
        {
            // The printed date is the moment the window is built, not any date taken from the
            // packet.
            txtTodayDate.Text = DateTime.Now.ToString("yyyy-MM-dd");

            // Each of the four lights follows one PIN flag. When the flag is set, the light gets a
            // colored fill with the same color at low alpha as its outline. When it is clear, the
            // light gets a white fill with a faint white outline. Brake uses a red tone, the turn
            // lights use yellow and the manual event light uses green.
            if (item.PIN.PinBrake)
            {
                // BrushConverter parses #AARRGGBB or #RRGGBB strings. The leading 33 in the stroke
                // values sets alpha to 0x33 of 0xFF, about 20 percent opacity.
                BrakeLight.Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFF8582");
                BrakeLight.Stroke = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#33FF8582");
            }
            else
            {
                BrakeLight.Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF");
                BrakeLight.Stroke = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#33FFFFFF");
            }

            if (item.PIN.PinTurnRight)
            {
                TurnRightLight.Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FBE9A1");
                TurnRightLight.Stroke = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#33FBE9A1");

            }
            else
            {
                TurnRightLight.Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF");
                TurnRightLight.Stroke = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#33FFFFFF");
            }

            if (item.PIN.PinTurnLeft)
            {
                TurnLeftLight.Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FBE9A1");
                TurnLeftLight.Stroke = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#33FBE9A1");
            }
            else
            {
                TurnLeftLight.Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF");
                TurnLeftLight.Stroke = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#33FFFFFF");
            }
            if (item.PIN.PinManual)
            {
                EventLight.Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#5FE3A1");
                EventLight.Stroke = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#335FE3A1");
            }
            else
            {
                EventLight.Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF");
                EventLight.Stroke = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#33FFFFFF");
            }
        }

        private void CloseButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Confirming shuts down the whole application, not just this report window; choosing
            // No leaves everything open.
            if (MessageBox.Show(Properties.Resources.AlertCloseWindow, Properties.Resources.TipWindowTitle, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Application.Current.Shutdown();
            }
        }

        private void ImageLoad(ImageSource leftImage, ImageSource speedChartImage ,Bitmap bitmap)
        {
            LeftImage.Source = leftImage;
            SpeedChartImage.Source = speedChartImage;
            // The map arrives as a GDI+ bitmap and must be converted, because a WPF Image accepts
            // only an ImageSource.
            GoogleImage.Source = BitmapToImageSource(bitmap);
        }

        private System.Windows.Media.Imaging.BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // The bitmap is written into memory as BMP and then rewound, so the decoder reads
                // from the first byte rather than from the end.
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                memory.Position = 0;
                System.Windows.Media.Imaging.BitmapImage bitmapimage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad makes EndInit decode the whole image at once, so the BitmapImage stays
                // valid after the using block disposes the stream.
                bitmapimage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }

        }
        /// <summary>
        /// Turns an encoder's frames into a BitmapImage by saving them as PNG into memory and
        /// decoding them back. It follows the same rewind and OnLoad steps as BitmapToImageSource.
        /// </summary>
        public BitmapImage ChangePngBitmapToBitImage(PngBitmapEncoder bitmapEncoder)
            {
            BitmapImage bitmapimage = new BitmapImage();

            using (MemoryStream ms = new MemoryStream())
            {
                bitmapEncoder.Save(ms);

                ms.Seek(0, SeekOrigin.Begin);
                bitmapimage.BeginInit();
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.StreamSource = ms;
                bitmapimage.EndInit();
            }

            return bitmapimage;
            }
    }
}
