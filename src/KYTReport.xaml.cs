/*
 * Shows a report for one packet of a GNSS packet list, chosen by index, with a screenshot, a speed
 * chart, a WebView2 map and lamps for the brake, turn signals and manual event, and lets the user
 * print it or save it as PDF. The constructor stores its arguments, starts WebView2 setup in Init,
 * loads the images and navigates to a local map page. A CountdownEvent links a navigation handler,
 * which signals it, to a background wait in LoadGoogleMap, which then registers a host object for
 * page script. A second navigation handler sends the positions of the packets up to the index to
 * the page as addLocation calls. Print and save both copy the map area from the screen and hand
 * it, with the images, memo texts and packet, to a separate report control.
 */
using Microsoft.VisualBasic.Logging;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using PdfSharp.Xps;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using Bitmap = System.Drawing.Bitmap;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Graphics = System.Drawing.Graphics;
using Image = System.Windows.Controls.Image;
using Point = System.Drawing.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Drawing.Size;
using EvraDex.Common;
using EvraDex.Helper;
using SEImage = System.Drawing.Image;
using System.Windows.Threading;

namespace EvraDex
{
    /// <summary>
    /// KYTReport.xaml の相互作用ロジック
    /// </summary>
    public partial class KYTReport : Window
    {
        /// <summary>
        /// Builds the window without images, packets or map navigation; only Init runs.
        /// </summary>
        public KYTReport()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// The fields must be set before Init, because Init reads the packet at _index to choose
        /// the lamp colours. ImageLoad then fills the image panes and LoadGoogleMap starts
        /// navigation. The screenshot is read from the path in screenshotImage, which must form an
        /// absolute URI.
        /// </summary>
        public KYTReport(System.Drawing.Bitmap leftImage, PngBitmapEncoder googleImage, PngBitmapEncoder speedChartImage, List<GNSSPacket> gNSSPackets, string screenshotImage, String carNo, int index = 0)
        {
            InitializeComponent();
            _carNo = carNo;
            _gNSSPackets = gNSSPackets;
            _index = index;
            Init();
            ImageLoad(leftImage, googleImage, speedChartImage, screenshotImage);
            LoadGoogleMap();
        }
        /// <summary>
        /// Image sources kept for Print_Click and Save_Click, which pass them to the report
        /// controls.
        /// </summary>
        private ImageSource LeftImageSource { get; set; }
        private ImageSource SpeedChartImageSource { get; set; }
        /// <summary>
        /// Path of the local map page under the working directory; LoadGoogleMap lowercases it and
        /// turns backslashes into slashes before navigating.
        /// </summary>
        string sURL = (System.Environment.CurrentDirectory + "/GoogleMap/map.html");
        string _carNo = string.Empty;
        List<GNSSPacket> _gNSSPackets = new List<GNSSPacket>();

        /// <summary>
        /// The packet at _index, set in Init and handed to the print and save controls.
        /// </summary>
        GNSSPacket item = new GNSSPacket();

        private int _index;
        /// <summary>
        /// Extra pixels added to the map's width and height when it is copied from the screen. For
        /// example, a 600 by 400 map gives an 800 by 520 capture.
        /// </summary>
        int Widthplus = 200;
        int Heightplus = 120;
        /// <summary>
        /// Starts at one, so a single Signal from the navigation handler lets the wait in
        /// LoadGoogleMap succeed.
        /// </summary>
        readonly CountdownEvent condition = new CountdownEvent(1);


        /// <summary>
        /// Sets the date text, wires the title bar and button handlers and picks the packet, then
        /// waits for WebView2. After that it colours each lamp from its PIN flag: its own colour
        /// when the flag is set and white otherwise. The stroke is the same colour with alpha 0x33.
        /// </summary>
        private async void Init()
        {
            txtTodayDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
            TopBar.MouseDown += PnMouseDown;
            MinButton.PreviewMouseDown += MinButton_MouseDown;
            CloseButton.PreviewMouseDown += CloseButton_MouseDown;
            item = _gNSSPackets[_index];

            // Init is async void, so the constructor goes on to ImageLoad and LoadGoogleMap while
            // the WebView2 control is still initialising. The lamp colours are set only after
            // this await.
            await InitializeAsync();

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

            _gNSSPackets.Where(x => x.Position < _index);
        }

        #region webview2 initialize

        async Task InitializeAsync()
        {
            // WebView2 user data goes into a tmp folder under the local application data folder;
            // CreateDirectory does nothing when that folder already exists.
            var address = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\tmp\\";
            if (!File.Exists(address))
            {
                Directory.CreateDirectory(address);
            }
            // CreationProperties are read only when the core is created, so they have to be set
            // before EnsureCoreWebView2Async.
            webGoogleMap.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties { UserDataFolder = address };
            await webGoogleMap.EnsureCoreWebView2Async();
            // Added only once the core exists. It signals the CountdownEvent after every completed
            // navigation, whether it succeeded or failed.
            webGoogleMap.NavigationCompleted += WebGoogleMap_NavigationCompleted2;
        }

        private void WebGoogleMap_NavigationCompleted2(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                Console.WriteLine("complete");
            }
            else
            {
                Console.WriteLine(e.WebErrorStatus);
            }
            // Each completed navigation releases the five-second wait in LoadGoogleMap, which sets
            // the count back to one once it has seen the signal, so that the next navigation has
            // to signal again.
            condition.Signal();
        }
        #endregion

        private void CloseButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        #region event of load google map

        object mapView;
        /// <summary>
        /// Navigates to the map page, adds the location handler and waits on a worker thread up to
        /// five seconds for the signal from WebGoogleMap_NavigationCompleted2. On success it resets
        /// the count and, on the UI thread, registers a script host object on mapView's core and
        /// writes the browser emulation setting. mapView must already have been stored by
        /// SetupObjectForScripting. On timeout it shows a load failure message.
        /// </summary>
        public async void LoadGoogleMap()
        {
            // Lowercases the whole path, so C:\App\GoogleMap/map.html becomes
            // c:/app/googlemap/map.html.
            sURL = sURL.ToLower().Replace("\\", "/");
            webGoogleMap.Source = new Uri(sURL);
            webGoogleMap.NavigationCompleted += WebGoogleMap_NavigationCompleted;
            await Task.Run(() =>
            {
                if (condition.Wait(5000))
                {
                    condition.Reset();
                    this.Dispatcher.Invoke(() =>
                    {
                        ((Microsoft.Web.WebView2.Wpf.WebView2)mapView).CoreWebView2
                        .AddHostObjectToScript("HtmlInteropInternalTestClass", new HtmlInteropInternalTestClass());
                        SetBrowserCompatibilityMode();
                    });
                }
                else
                {
                    MessageBox.Show("読込に失敗しました。");
                }
            });
        }


        /// <summary>
        /// Posts work to the UI thread that sends one addLocation(latitude, longitude) script per
        /// packet, from index zero through _index, and skips indexes past the end of the list. With
        /// _index 3 and ten packets it sends packets 0 to 3; with _index 12 and ten packets it
        /// sends packets 0 to 9.
        /// </summary>
        private void WebGoogleMap_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            #region method to load address
            Action load = delegate ()
            {
                try
                {
                    for (int i = 0; i <= _index; i++)
                    {
                        if (i < _gNSSPackets.Count)
                        {
                            var item = _gNSSPackets[i];
                            var speedUnit = Properties.Settings.Default.SystemSetting_ComboBoxItem1;
                            var Speed = speedUnit == 0 ? (item.ID3.id3 == 0 ? 0 : (int)(item.SPCNT.SpcntNum * 2 * 3600 / 637 / item.ID3.id3))
                                                        : (int)item.RMC.Speed;

                            string script = string.Format("addLocation({0}, {1});", _gNSSPackets[i].RMC.Latitude, _gNSSPackets[i].RMC.Longitude);
                            // Not awaited, so the scripts are queued in order without waiting for
                            // their results; the sleep after each call blocks the UI thread for a
                            // moment.
                            webGoogleMap.ExecuteScriptAsync(script);
                        
                            Thread.Sleep(10);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the loop, and the points already sent stay on the map.
                    Console.WriteLine("addLocation:" + ex.Message);
                }

            };

            this.Dispatcher.BeginInvoke(load);
            #endregion

        }

        #endregion
        /// <summary>
        /// 画面最小化のボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// 画面移動のマウスイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PnMouseDown(object sender, MouseEventArgs e)
        {
            // DragMove needs the left button held down, so the move starts only on a left press
            // without the right button.
            if ((e.LeftButton == MouseButtonState.Pressed) && (e.RightButton != MouseButtonState.Pressed))
            {
                this.DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region imageLoad
        /// <summary>
        /// The left pane shows the screenshot read from its file path, while the speed chart is
        /// decoded from its encoder. Both sources are kept for printing and saving.
        /// </summary>
        private void ImageLoad(System.Drawing.Bitmap leftImage, PngBitmapEncoder googleImage, PngBitmapEncoder speedChartImage,string screenShotImage)
        {
            BitmapImage bmp = new BitmapImage(new Uri(screenShotImage));
            LeftImage.Source = bmp;
            SpeedChartImage.Source = ChangePngBitmapToBitImage(speedChartImage);
            LeftImageSource = LeftImage.Source;
            SpeedChartImageSource = SpeedChartImage.Source;
        }

        /// <summary>
        /// Saves the encoder's PNG into a memory stream, rewinds it and decodes it. OnLoad makes
        /// EndInit read the whole stream, so the image stays usable after the using block disposes
        /// the stream.
        /// </summary>
        public BitmapImage ChangePngBitmapToBitImage(PngBitmapEncoder bitmapEncoder)
        {
            BitmapImage image = new BitmapImage();

            using (MemoryStream stream = new MemoryStream())
            {
                bitmapEncoder.Save(stream);
                stream.Seek(0, SeekOrigin.Begin);
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }

            return image;
        }
        #endregion

        #region google map


        #region js interop
        #region Html内からのアクセス用のクラス
        /// <summary>
        /// ComVisible is needed for AddHostObjectToScript. The page reaches this object under the
        /// name HtmlInteropInternalTestClass and can call endDragMarkerCS with a latitude and
        /// longitude.
        /// </summary>
        [ComVisible(true)]
        public class HtmlInteropInternalTestClass
        {
            public void endDragMarkerCS(decimal Lat, decimal Lng)
            {
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Stores the WebView2 that raised the event, so LoadGoogleMap can reach its core later.
        /// </summary>
        private void SetupObjectForScripting(object sender, RoutedEventArgs e)
        {
            mapView = sender;
            var _ = ((Microsoft.Web.WebView2.Wpf.WebView2)sender).CoreWebView2;
        }

        /// <summary>
        /// Writes a per-user browser emulation value named after the running executable, creating
        /// the key when it is absent.
        /// </summary>
        private void SetBrowserCompatibilityMode()
        {
            var fileName = System.IO.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            if (string.Compare(fileName, "devenv.exe", true) == 0) // デバッグ時はデザイナが壊れないように動作させない
                return;

            using (var rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                uint ieval = 11001; // IE11
                rk.SetValue(fileName, ieval, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }
        #endregion

        #region Function By Control: Empty,Keycode
        /// <summary>
        /// Print support
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            var appTemp = Application.Current.MainWindow;
            // The report becomes the main window for the duration of printing. The previous main
            // window is restored afterwards, even when printing fails and the catch reports the
            // error.
            Application.Current.MainWindow = this;
            PrintDialog printDialog = new PrintDialog();

            if (printDialog.ShowDialog() == true)
            {
                PrintWindow.PrintKYTReport printWindow = null;
                try
                {
                    // The map is copied from screen pixels starting at its top-left corner, so
                    // whatever is drawn there at that moment, overlapping windows included, ends
                    // up in the capture.
                    var point = webGoogleMap.PointToScreen(new System.Windows.Point(0, 0));
                    var windowLocation = new Point((int)point.X, (int)point.Y);
                    var sizeMap = new Size((int)webGoogleMap.ActualWidth + Widthplus, (int)webGoogleMap.ActualHeight + Heightplus);

                    var bitmap = new Bitmap((int)webGoogleMap.ActualWidth + Widthplus, (int)webGoogleMap.ActualHeight + Heightplus);
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        g.CopyFromScreen(windowLocation, Point.Empty, sizeMap);
                    }

                    var locationSlight = SlightPannel.PointToScreen(new System.Windows.Point(0, 0));
                    var windowLocationSlight = new Point((int)locationSlight.X, (int)locationSlight.Y);
                    var sizeSlight = new Size((int)SlightPannel.ActualWidth, (int)SlightPannel.ActualHeight);
                    using (var slightBitmap = new Bitmap((int)SlightPannel.ActualWidth, (int)SlightPannel.ActualHeight))
                    using (var g = Graphics.FromImage(slightBitmap))
                    {
                        g.CopyFromScreen(windowLocationSlight, Point.Empty, sizeSlight);
                    }

                    // Report window built from the stored images, the memo texts, the map capture
                    // and the packet chosen in Init.
                    printWindow = new PrintWindow.PrintKYTReport(LeftImageSource, SpeedChartImageSource, txtUser.Text, txtMemo1.Text, txtMemo2.Text, txtMemo3.Text, bitmap, item);


                    #region show print screen

                    // Shown before PrintVisual so the window is laid out and rendered; it is
                    // closed once the visual has been sent.
                    printWindow.Show();
                    // Print the visual
                    var docname = this.FindResource("KYT_Window_Title")?.ToString() ?? string.Empty;

                    printDialog.PrintVisual(printWindow, docname);
                    #endregion
                    printWindow.Close();
                }
                catch (Exception ex)
                {
                    // printWindow is still null when the failure came before it was built, hence
                    // the null-conditional call.
                    printWindow?.Close();
                    MessageBox.Show(ex.Message);
                }
            }
            Application.Current.MainWindow = appTemp;
        }

        /// <summary>
        /// Save button click.save pdf
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sFileDialog = new SaveFileDialog();
            sFileDialog.AddExtension = true;
            // Default name is the car number, an underscore, today's date as yyyyMMdd and .pdf.
            sFileDialog.FileName = _carNo + "_" + DateTime.Now.ToString("yyyyMMdd") + ".pdf";
            sFileDialog.DefaultExt = ".pdf";
            sFileDialog.Filter = "PDF (*.pdf)|*.pdf";

            if (sFileDialog.ShowDialog() == false)
                return;

            var document = new FixedDocument();
            var pageContent = new PageContent();
            var page = new FixedPage();

            PrintDialog printDialog = new PrintDialog();
            // Page size is the printable area of the default print queue, with 100 units taken off
            // the height; the report control is sized to match.
            var printSize = new System.Windows.Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight - 100);

            var point = webGoogleMap.PointToScreen(new System.Windows.Point(0, 0));
            var windowLocation = new Point((int)point.X, (int)point.Y);

            // Same screen capture of the map as in Print_Click, with the same added width and
            // height.
            var bitmap = new Bitmap((int)webGoogleMap.ActualWidth + Widthplus, (int)webGoogleMap.ActualHeight + Heightplus);
            var sizeMap = new Size((int)webGoogleMap.ActualWidth + Widthplus, (int)webGoogleMap.ActualHeight + Heightplus);

            using (var g = Graphics.FromImage(bitmap))
            {
                g.CopyFromScreen(windowLocation, Point.Empty, sizeMap);
            }

            #region create a new window for print
            var reportControl = new PrintWindow.KYTReportControll(LeftImageSource, SpeedChartImageSource, txtUser.Text, txtMemo1.Text, txtMemo2.Text, txtMemo3.Text, bitmap, item);
            reportControl.Width = printSize.Width;
            reportControl.Height = printSize.Height;

            // The control is the only child of a single FixedPage, which forms a one-page
            // FixedDocument.
            page.Children.Add(reportControl);
            ((IAddChild)pageContent).AddChild(page);
            document.Pages.Add(pageContent);

            #region save as xps (default)
            // The XPS goes to a fixed temp.xps in the temp folder. File.Delete removes a file left
            // by an earlier run and does nothing when there is none.
            var tempDocument = Path.GetTempPath() + "temp.xps";
            File.Delete(tempDocument);

            XpsDocument xpsDocument = new XpsDocument(tempDocument, FileAccess.ReadWrite);
            var xpsWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
            xpsWriter.Write(document);
            // Closing the package writes it to disk before XpsConverter reads the file and writes
            // the PDF to the chosen path.
            xpsDocument.Close();

            #endregion
            XpsConverter.Convert(tempDocument, sFileDialog.FileName, 1);

            #endregion



            MessageBox.Show(Properties.Resources.Success);
            return;
        }

        private void TxtUser_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Value limited
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtMemo2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Enter is swallowed once the memo shows four lines, so a line break cannot add a
            // fifth. TxtMemo1 does the same using >= 4.
            if (e.Key == Key.Return && tb.LineCount == 4)
            {
                e.Handled = true;
            }

        }

        /// <summary>
        /// Vale Limited
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtMemo3_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (e.Key == Key.Return && tb.LineCount == 4)
            {
                e.Handled = true;
            }
        }

        private void TxtMemo1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (e.Key == Key.Return && tb.LineCount >= 4)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region Value limited. Except Pad.Lock input "empty"


        private void TxtMemo1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // PreviewTextInput runs before the text is inserted, so this checks the line count
            // from before the keystroke. When wrapping has already pushed the memo past four
            // lines, Undo is posted at Input priority so it runs after the insertion and removes
            // it.
            if (txtMemo1.LineCount > 4)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)delegate ()
                {
                    txtMemo1.Undo();
                });
            }
        }

        private void TxtMemo2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (txtMemo2.LineCount > 4)
            {
                // Same four-line limit as for txtMemo1, applied to the second memo.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)delegate ()
                {
                    txtMemo2.Undo();
                });
            }
        }

        private void TxtMemo3_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (txtMemo3.LineCount > 4)
            {
                // Same four-line limit as for txtMemo1, applied to the third memo.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)delegate ()
                {
                    txtMemo3.Undo();
                });
            }
        }
        #endregion
    }
}
