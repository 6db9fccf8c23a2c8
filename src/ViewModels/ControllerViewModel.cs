namespace EvraDex.ViewModels
{
    /// <summary>
    /// State of the playback controls.
    /// </summary>
    public sealed class ControllerViewModel : AttachedViewModel
    {
        private double _speechRatio = 1d;

        internal ControllerViewModel(RootViewModel root) : base(root)
        {
        }

        /// <summary>
        /// The playback speed shown beside the controls, set by the play, slow and fast commands.
        /// </summary>
        public double SpeechRatio
        {
            get => _speechRatio;
            set => SetProperty(ref _speechRatio, value);
        }
    }
}
