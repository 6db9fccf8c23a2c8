using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using EvraDex.Common;
using EvraDex.Controls;
using EvraDex.Models;
using EvraDex.Properties;
using EvraDex.ViewModels;

namespace EvraDex
{
    /// <summary>
    /// Driving diagnosis over the recordings listed in the main window: totals from their GNSS
    /// records, scores from their event codes, and a radar chart of the scores.
    /// </summary>
    public partial class DrivingDiagnosis : Window
    {
        /// <summary>Event codes 1 to 4 in this order, then idling.</summary>
        private static readonly string[] AxisNames = { "急ブレーキ", "急加速", "急ハンドル", "速度超過", "アイドリング" };

        private readonly DrivingDiagnosisViewModel _viewModel = new DrivingDiagnosisViewModel();

        public DrivingDiagnosis(List<SelectedFiles> files, string selectedDate)
        {
            InitializeComponent();
            TopBar.MouseDown += PnMouseDown;
            _viewModel.SelectedDate = selectedDate;
            // Bound at once so that what the user types goes into the view model while the
            // records are still being read.
            DataContext = _viewModel;
            Init(files);
        }

        /// <summary>
        /// Speed in km/h by the rule of the main window's speed chart: with pulse counts, the mean
        /// of the two half-second speeds; otherwise the RMC speed while the fix is valid.
        /// </summary>
        private static double Speed(GNSSPacket item)
        {
            if (Settings.Default.SystemSetting_ComboBoxItem1 == 0)
                return item.ID3.id3 == 0 ? 0 : (item.SPCNT.SpcntNum + item.SPCNT.SpcntNum1) * 3600d / 637 / item.ID3.id3;
            return item.RMC.Status == "A" ? item.RMC.Speed * 1.852 : 0;
        }

        private static string ToHms(TimeSpan t) => $"{(int)t.TotalHours}:{t:mm\\:ss}";

        private async void Init(List<SelectedFiles> files)
        {
            // One record a second. A recording whose A file cannot be read is skipped. The
            // decrypted copy of the recording that is loaded is held by the player, so its
            // records come from currentVideoA.
            var packets = new List<GNSSPacket>();
            foreach (SelectedFiles file in files.Where(x => !string.IsNullOrEmpty(x.APath)))
            {
                try
                {
                    packets.AddRange(Settings.Default.IsDecodedVideo
                        ? (file.APath == App.Current.currentVideoA?.InputPath
                            ? App.Current.currentVideoA.Packets
                            : (await FileDecryption.DecryptFile(file.APath, true)).Packets)
                        : FileDecryption.DecryptGNSS(file.APath));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("DrivingDiagnosis:" + ex.Message);
                }
            }

            List<double> speeds = packets.Select(Speed).ToList();
            int idle = speeds.Count(x => x == 0);
            int[] events = Enumerable.Range(1, 4).Select(code => files.Count(x => x.Event == code.ToString())).ToArray();

            _viewModel.total = TimeSpan.FromSeconds(speeds.Count);
            _viewModel.totalIdle = TimeSpan.FromSeconds(idle);
            _viewModel.RecordTime = ToHms(_viewModel.total);
            _viewModel.IdleTime = ToHms(_viewModel.totalIdle);
            _viewModel.Trip = (speeds.Sum() / 3600).ToString("0.0") + " km";
            _viewModel.Maxsp = (speeds.Count > 0 ? speeds.Max() : 0).ToString("0") + " km/h";
            _viewModel.EVENT1 = events[0];
            _viewModel.EVENT2 = events[1];
            _viewModel.EVENT3 = events[2];
            _viewModel.EVENT4 = events[3];
            _viewModel.Score1 = Math.Max(0, 100 - 5 * events.Sum());
            _viewModel.Score2 = speeds.Count == 0 ? 100 : 100 - (int)Math.Round(100d * idle / speeds.Count);
            _viewModel.Score3 = (_viewModel.Score1 + _viewModel.Score2) / 2;
            _viewModel.SecurityRecord = $"{_viewModel.Score1}点";
            _viewModel.EchoRecord = $"{_viewModel.Score2}点";
            _viewModel.TotalRecord = $"{_viewModel.Score3}点";
            _viewModel.CarNo = packets.Count > 0 ? packets.Last().ID2.id2 : string.Empty;

            // The view model raises no change notifications, so the bindings are refreshed by
            // binding again; the user's entries are already in the view model.
            DataContext = null;
            DataContext = _viewModel;

            var chartItem = new ChartItem(App.Current.ViewModel)
            {
                Color = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF2D3E50")),
                DataList = events.Select(count => new ChartData { Data = Math.Max(0, 100 - 20 * count) })
                    .Append(new ChartData { Data = _viewModel.Score2 }).ToList()
            };
            DrawChart(AxisNames.Select(name => new ArgumentModel { Name = name }).ToList(), chartItem);
            PrintButton.IsEnabled = true;
        }

        /// <summary>
        /// Radar chart on ChartCanvas: a ring every 20 points, one axis line and label per
        /// argument (the first points up, the rest follow clockwise) and the item's scores as a
        /// polygon, 100 points reaching the outer ring.
        /// </summary>
        private void DrawChart(List<ArgumentModel> arguments, ChartItem item)
        {
            ChartCanvas.Children.Clear();
            var center = new Point(ChartCanvas.Width / 2, ChartCanvas.Height / 2);
            double radius = Math.Min(center.X, center.Y) - 40;
            Brush gridBrush = (Brush)new BrushConverter().ConvertFromString("#FFBDBDBD");
            Point At(int i, double ratio)
            {
                double angle = 2 * Math.PI * i / arguments.Count - Math.PI / 2;
                return new Point(center.X + radius * ratio * Math.Cos(angle), center.Y + radius * ratio * Math.Sin(angle));
            }

            for (int ring = 1; ring <= 5; ring++)
            {
                ChartCanvas.Children.Add(new Polygon
                {
                    Points = new PointCollection(arguments.Select((a, i) => At(i, ring / 5d))),
                    Stroke = gridBrush,
                    StrokeThickness = 1
                });
            }

            for (int i = 0; i < arguments.Count; i++)
            {
                Point end = At(i, 1);
                ChartCanvas.Children.Add(new Line { X1 = center.X, Y1 = center.Y, X2 = end.X, Y2 = end.Y, Stroke = gridBrush, StrokeThickness = 1 });

                Point label = At(i, 1.2);
                var text = new TextBlock
                {
                    Text = arguments[i].Name,
                    Width = 90,
                    TextAlignment = TextAlignment.Center,
                    FontSize = 13,
                    Foreground = (Brush)new BrushConverter().ConvertFromString(arguments[i].ForegroundColor)
                };
                Canvas.SetLeft(text, label.X - 45);
                Canvas.SetTop(text, label.Y - 9);
                ChartCanvas.Children.Add(text);
            }

            var fill = item.Color.Clone();
            fill.Opacity = 0.3;
            ChartCanvas.Children.Add(new Polygon
            {
                Points = new PointCollection(item.DataList.Select((d, i) => At(i, d.Data / 100d))),
                Stroke = item.Color,
                StrokeThickness = 2,
                Fill = fill
            });
        }

        /// <summary>
        /// The chart as a bitmap for the print layout. It is drawn through a VisualBrush over the
        /// canvas's own area so that its position in the window does not shift the image.
        /// </summary>
        private BitmapImage RenderChart()
        {
            int width = (int)ChartCanvas.Width, height = (int)ChartCanvas.Height;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                var brush = new VisualBrush(ChartCanvas) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(0, 0, width, height) };
                dc.DrawRectangle(brush, null, new Rect(0, 0, width, height));
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            var image = new BitmapImage();
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Seek(0, SeekOrigin.Begin);
                // OnLoad decodes during EndInit, so the stream can be disposed afterwards.
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            return image;
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() != true)
                return;

            try
            {
                _viewModel.DiagramImage = RenderChart();
                var printWindow = new PrintWindow.PrintDrivingDiagnosis(_viewModel);
                // Shown first so that it is laid out before PrintVisual renders it.
                printWindow.Show();
                printDialog.PrintVisual(printWindow, "運転診断");
                printWindow.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("DrivingDiagnosis print:" + ex.Message);
            }
        }

        private void PnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.RightButton != MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
