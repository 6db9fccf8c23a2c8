/*
 * Builds a report panel from a GNSS packet, two WPF images, a GDI+ bitmap, a user name and three
 * memos. The constructor runs in a fixed order: it loads the XAML, stores the packet, paints the
 * date and four indicator shapes from the packet's PIN flags, then assigns images and texts. The
 * GDI+ bitmap reaches WPF through an in-memory BMP stream. A WebView2 handler exposes a
 * COM-visible object to page script and writes a per-user browser emulation registry value.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvraDex.Common;
using EvraDex.PrintWindow;
using EvraDex.Properties;

namespace EvraDex.PrintWindow
{
    /// <summary>
    /// KYTReportControll.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class KYTReportControll : UserControl
    {
        /// <summary>
        /// The constructor replaces this before Init reads it, so Init never sees the default
        /// instance.
        /// </summary>
        private GNSSPacket item = new GNSSPacket();

        public KYTReportControll(ImageSource leftImage, ImageSource speedChartImage, string userName, string memo1, string memo2, string memo3, System.Drawing.Bitmap bitmap, GNSSPacket _item)
        {
            InitializeComponent();
            // Must precede Init, which reads item.PIN; a null packet makes Init throw
            // NullReferenceException.
            item = _item;
            Init();
            ImageLoad(leftImage, speedChartImage, bitmap);
            SetText(userName, memo1, memo2, memo3);
        }

        private void SetText(string userName, string memo1, string memo2, string memo3)
        {
            txtUser.Text = userName;
            Memo1.Text = memo1;
            Memo2.Text = memo2;
            Memo3.Text = memo3;
            Memo3.Background = Brushes.White;
        }

        private void Init()
        {
            // Comes from the local clock at construction, not from the packet.
            txtTodayDate.Text = DateTime.Now.ToString("yyyy-MM-dd");


            // Each indicator gets its own color when its PIN flag is set and white otherwise; the
            // stroke repeats the RGB with a 0x33 alpha prefix, so the outline is mostly
            // transparent.
            if (item.PIN.PinBrake)
            {
                BrakeLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFF8582");
                BrakeLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FF8582");
            }
            else
            {
                BrakeLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                BrakeLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FFFFFF");
            }

            if (item.PIN.PinTurnRight)
            {
                TurnRightLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FBE9A1");
                TurnRightLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FBE9A1");
            }
            else
            {
                TurnRightLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                TurnRightLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FFFFFF");
            }


            if (item.PIN.PinTurnLeft)
            {
                TurnLeftLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FBE9A1");
                TurnLeftLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FBE9A1");
            }
            else
            {
                TurnLeftLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                TurnLeftLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FFFFFF");
            }

            if (item.PIN.PinManual)
            {
                EventLight.Fill = (Brush)new BrushConverter().ConvertFromString("#5FE3A1");
                EventLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#335FE3A1");
            }
            else
            {
                EventLight.Fill = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                EventLight.Stroke = (Brush)new BrushConverter().ConvertFromString("#33FFFFFF");
            }
        }

        private void CloseButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only Yes acts, and it shuts down the whole application, not just this control.
            var msgRes = MessageBox.Show(Properties.Resources.AlertCloseWindow, Properties.Resources.TipWindowTitle, MessageBoxButton.YesNo);
            if(msgRes == MessageBoxResult.Yes)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void ImageLoad(ImageSource leftImage, ImageSource speedChartImage, System.Drawing.Bitmap bitmap)
        {
            LeftImage.Source = leftImage;
            SpeedChartImage.Source = speedChartImage;            
            GoogleImage.Source = BitmapToImageSource(bitmap);
        }

        BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {

            // OnLoad caching makes EndInit decode the whole stream at once, so the BitmapImage
            // stays usable after the using block disposes the MemoryStream.
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                // Without rewinding after Save, BitmapImage would start reading at the end and
                // find no data.
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;

            }

        }

        public BitmapImage ChangePngBitmapToBitImage(PngBitmapEncoder bitmapEncoder)
        {
            BitmapImage bitmapImage = new BitmapImage();
            using (MemoryStream ms = new MemoryStream())
            {
                bitmapEncoder.Save(ms);
                // Same rewind-then-OnLoad pattern: the PNG is decoded fully before ms is disposed.
                ms.Seek(0, System.IO.SeekOrigin.Begin);

                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
            }
            return bitmapImage;
        }

        private void SetupObjectForScripting(object sender, RoutedEventArgs e)
        {
            // Page script reaches the object under the given name, and CoreWebView2 must already
            // exist for the call to work.
            Microsoft.Web.WebView2.Wpf.WebView2 webView = (Microsoft.Web.WebView2.Wpf.WebView2)sender;
            webView.CoreWebView2.AddHostObjectToScript("HtmlInteropInternalTestClass", new HtmlInteropInternalTestClass());
            SetBrowserCompatibilityMode();
        }

        private void SetBrowserCompatibilityMode()
        {
            string appName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);

            // Skips the write, case-insensitively, when the process is devenv.exe.
            if (string.Compare(appName, "devenv.exe", true) == 0)
                return;

            // Writes under HKEY_CURRENT_USER, creating the key if needed, with the value named
            // after the executable, e.g. App.exe.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                uint value = 0x2AF9;
                key.SetValue(appName, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// ComVisible is required for objects passed to AddHostObjectToScript.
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
