using Xamarin.Forms;

namespace LayoutManager;

public class LMWebView : WebView
{
    /// <summary>
    /// A plain property, not bindable; setting it raises no change notice.
    /// </summary>
    public string BrowserName { get; set; }
}
