/*
 * One chart series: a brush plus a list of integer points, each point a view model whose value
 * changes through SetProperty.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace EvraDex.Controls
{
    public class ChartItem : ViewModels.AttachedViewModel
    {
        internal ChartItem(ViewModels.RootViewModel root) : base(root)
        {
        }
        public Brush Color { get; set; }

        private List<ChartData> _chartData = new List<ChartData>();
        /// <summary>
        /// Replacing the whole list goes through SetProperty, but adding or removing items in the
        /// existing list does not.
        /// </summary>
        public List<ChartData> DataList { 
            get=> _chartData;
            set => SetProperty(ref _chartData, value);
        }
    }
    public class ChartData : Helper.ViewModelBase
    {
        private int _Data;
        public int Data
        {
            get => _Data;
            set => SetProperty(ref _Data, value);
        }
    }
}
