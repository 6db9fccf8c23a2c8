/*
 * Holds the selected files for the view, starting with an empty collection.
 */
using System.Collections.ObjectModel;
using EvraDex.Models;

namespace EvraDex.ViewModels
{
    public class SelectedFileViewModel : AttachedViewModel
    {
        ObservableCollection<SelectedFiles> selectedFiles;
        internal SelectedFileViewModel(RootViewModel root) : base(root)
        {
            selectedFiles = new ObservableCollection<SelectedFiles>();
        }
        internal override void OnApplicationLoaded()
        {
            base.OnApplicationLoaded();
        }

        public ObservableCollection<SelectedFiles> SelectedFiles
        {
            get => selectedFiles;
            set
            {
                // Swapping in a new collection raises SelectedFiles changed so bindings pick up
                // the instance; edits to the current collection notify through
                // ObservableCollection itself.
                selectedFiles = value;
                base.NotifyPropertyChanged("SelectedFiles");
            }
        }
    }

}
