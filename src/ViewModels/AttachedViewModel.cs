using EvraDex.Helper;

namespace EvraDex.ViewModels
{
    /// <summary>
    /// A view model that belongs to the application's RootViewModel.
    /// </summary>
    public abstract class AttachedViewModel : ViewModelBase
    {
        protected AttachedViewModel(RootViewModel root)
        {
            Root = root;
        }

        public RootViewModel Root { get; }

        /// <summary>
        /// The base of the view models' OnApplicationLoaded overrides; nothing calls it.
        /// </summary>
        internal virtual void OnApplicationLoaded()
        {
        }
    }
}
