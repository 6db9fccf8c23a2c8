using EvraDex.Helper;

namespace EvraDex.ViewModels
{
    /// <summary>
    /// The application's view model, declared as the "ViewModel" resource in App.xaml.
    /// </summary>
    public sealed class RootViewModel : ViewModelBase
    {
        public RootViewModel()
        {
            SelectedFile = new SelectedFileViewModel(this);
            SpeedChart = new SpeedChartViewModel(this);
            Controller = new ControllerViewModel(this);
        }

        public SelectedFileViewModel SelectedFile { get; }

        public SpeedChartViewModel SpeedChart { get; }

        public ControllerViewModel Controller { get; }
    }
}
