/*
 * Fills a printable driving-diagnosis window once, during construction. It copies the view model's
 * date, vehicle, user, memo, chart image, event counts and scores into the window's named
 * controls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvraDex.ViewModels;

namespace EvraDex.PrintWindow
{
    /// <summary>
    /// PrintDrivingDiagnosis.xaml 的互動邏輯
    /// </summary>
    public partial class PrintDrivingDiagnosis : Window
    {
        DrivingDiagnosisViewModel _viewModel = null;
        public PrintDrivingDiagnosis(DrivingDiagnosisViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            // Init must follow InitializeComponent, because the named controls it writes to exist
            // only after the XAML has loaded.
            Init();
        }

        private void Init()
        {
            txtStartDt.Text = _viewModel.SelectedDate;
            txtFactoryNo.Text = _viewModel.FactoryNo;
            txtCarNo.Text = _viewModel.CarNo;
            txtUser.Text = _viewModel.UserName;
            Memo1.Text = _viewModel.Memo;
            // A null DiagramImage leaves the chart empty.
            CanvasPanel.Source = _viewModel.DiagramImage; 
            // Counters EVENT1 to EVENT4 land in txtEvent0 to txtEvent3 with the 回 suffix, while
            // txtEvent4 shows IdleTime instead of a count.
            txtEvent0.Text = $"{_viewModel.EVENT1}回";
            txtEvent1.Text = $"{_viewModel.EVENT2}回";
            txtEvent2.Text = $"{_viewModel.EVENT3}回";
            txtEvent3.Text = $"{_viewModel.EVENT4}回";
            txtMaxSP.Text = _viewModel.Maxsp;
            txtRecordTime.Text = _viewModel.RecordTime;
            txtTrip.Text = _viewModel.Trip;
            txtEvent4.Text = _viewModel.IdleTime;
            txtTotalScore.Text = _viewModel.TotalRecord;
            txtSecurityScore.Text = _viewModel.SecurityRecord;
            txtEchoScore.Text = _viewModel.EchoRecord;
        }
    }
}
