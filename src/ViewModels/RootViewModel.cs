using System.Windows;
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

            // The resource is created before Application.Run, so Startup is still to come.
            if (Application.Current != null)
            {
                Application.Current.Startup += (s, e) =>
                {
                    SelectedFile.OnApplicationLoaded();
                    SpeedChart.OnApplicationLoaded();
                    Controller.OnApplicationLoaded();
                };
            }
        }

        public SelectedFileViewModel SelectedFile { get; }

        public SpeedChartViewModel SpeedChart { get; }

        public ControllerViewModel Controller { get; }
    }
}
