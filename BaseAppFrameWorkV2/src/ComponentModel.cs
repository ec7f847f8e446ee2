using CommunityToolkit.Mvvm.ComponentModel;
using Xamarin.Forms;

namespace BaseAppFrameWorkV2;

/// <summary>
/// The page's view model, with the paths that MainPage binds.
/// </summary>
public static partial class ComponentModel
{
    /// <summary>
    /// Members are get-only, so bound paths such as State.ShowPopup never need the parent to raise
    /// change notices.
    /// </summary>
    public class ViewModel
    {
        public StateModel State { get; } = new StateModel();

        public SyncModel Sync { get; } = new SyncModel();
    }

    public partial class StateModel : ObservableObject
    {
        /// <summary>
        /// Starts true, so the main browser shows first; the second browser and popup start hidden.
        /// </summary>
        [ObservableProperty]
        private bool showMainBrowser = true;

        [ObservableProperty]
        private bool showSecondBrowser;

        [ObservableProperty]
        private bool showPopup;

        [ObservableProperty]
        private Color indicatorColor = Color.FromHex("#2196F3");
    }

    public class SyncModel
    {
        public ProgressModel Progress { get; } = new ProgressModel();
    }

    public partial class ProgressModel : ObservableObject
    {
        [ObservableProperty]
        private bool isVisible;

        [ObservableProperty]
        private int current;

        [ObservableProperty]
        private int total;
    }
}
