// Stand-in for the OxyPlot WPF chart controls (OxyPlot.Wpf, not served by the package registry
// here): the Plot control holding the axes and series declared in XAML. It draws no chart; it
// keeps the axes and series as its logical children so their bindings resolve as in the real
// control.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;

namespace OxyPlot.Wpf
{
    [ContentProperty(nameof(Series))]
    public class Plot : Control
    {
        public Plot()
        {
            Axes = new ObservableCollection<Axis>();
            Series = new ObservableCollection<Series>();
            Axes.CollectionChanged += OnChildrenChanged;
            Series.CollectionChanged += OnChildrenChanged;
        }

        public ObservableCollection<Axis> Axes { get; }

        public ObservableCollection<Series> Series { get; }

        protected override IEnumerator LogicalChildren =>
            Axes.Cast<object>().Concat(Series).GetEnumerator();

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                    RemoveLogicalChild(item);
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                    AddLogicalChild(item);
            }
        }
    }
}
