/*
 * Exposes four chart data series plus a speed and a position value for binding, each setter
 * raising a property change under its own name.
 */
using log4net;
using OxyPlot;
using System.Collections.ObjectModel;

namespace EvraDex.ViewModels
{
    public sealed class SpeedChartViewModel : AttachedViewModel
    {
        private ObservableCollection<DataPoint> _data;
        private ObservableCollection<DataPoint> _data2;
        private ObservableCollection<DataPoint> _data3;
        private ObservableCollection<DataPoint> _data4;
        private int _speed;
        private int _position;


        /// <summary>
        /// All four series stay null until assigned, and speed and position start at zero.
        /// </summary>
        internal SpeedChartViewModel(RootViewModel root) : base(root)
        {
        }
     

        /// <summary>
        /// Replacing a series notifies once for the new collection; points added later are reported
        /// by the ObservableCollection, not by this setter.
        /// </summary>
        public ObservableCollection<DataPoint> Data
        {
            get => _data;
            set
            {
                _data = value;
                base.NotifyPropertyChanged("Data");
            }
        }

        public ObservableCollection<DataPoint> Data2
        {
            get => _data2;
            set
            {
                _data2 = value;
                base.NotifyPropertyChanged("Data2");
            }
        }

        public ObservableCollection<DataPoint> Data3
        {
            get => _data3;
            set
            {
                _data3 = value;
                base.NotifyPropertyChanged("Data3");
            }
        }
        public ObservableCollection<DataPoint> Data4
        {
            get => _data4;
            set
            {
                _data4 = value;
                base.NotifyPropertyChanged("Data4");
            }
        }
        public int Position
        {
            get => _position;
            set
            {
                _position = value;
                base.NotifyPropertyChanged("Position");
            }
        }

        public int Speed
        {
            get => _speed;
            set
            {
                // Notification is raised on every set, even when the value is unchanged.
                _speed = value;
                base.NotifyPropertyChanged("Speed");
             
            }    
        }
        internal override void OnApplicationLoaded()
        {
            base.OnApplicationLoaded();
        }
    }

}
