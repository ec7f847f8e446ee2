// Stand-in for the phone platform (the Android head with Xamarin.Forms' renderers, web engine and alerts):
// starts App, runs each web view's page with AngleSharp.Js and takes the user's actions, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Js;
using BaseAppFrameWorkV2;
using Core.LibV2;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host;

public class Phone : IPlatformServices, ISystemResourcesProvider
{
    private readonly Dictionary<WebView, AngleSharp.Dom.IDocument> documents = new Dictionary<WebView, AngleSharp.Dom.IDocument>();

    public Page Page { get; private set; }

    public static void Main(string[] args)
    {
        var phone = Start(args[0]);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            phone.Step(line);
        }
    }

    /// <summary>
    /// Starts App on the page at path, as the base URL, and shows the screen.
    /// </summary>
    public static Phone Start(string path)
    {
        var phone = new Phone();
        Device.PlatformServices = phone;
        DependencyService.RegisterSingleton<ISystemResourcesProvider>(phone);
        GConfig.BaseUrl = new Uri(Path.GetFullPath(path)).AbsoluteUri;
        phone.Page = new App().MainPage;
        phone.Page.IsPlatformEnabled = true;
        MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (page, alert) => Console.WriteLine("alert: {0} {1}", alert.Title, alert.Message), phone.Page);
        foreach (var view in phone.Elements(phone.Page).OfType<WebView>())
        {
            view.EvaluateJavaScriptRequested += script => Task.FromResult(phone.Evaluate(view, script));
        }
        var main = phone.FindWebView("mainWebView");
        phone.Navigate(main, ((UrlWebViewSource)main.Source).Url);
        phone.PrintScreen();
        return phone;
    }

    /// <summary>
    /// Taps the button with this text or image file, or makes a web view ("STYLEID URL", else mainWebView) navigate; then shows the screen.
    /// </summary>
    public void Step(string line)
    {
        var words = line.Split(' ', 2);
        var view = words.Length == 2 ? FindWebView(words[0]) : null;
        var button = Elements(this.Page).OfType<IButtonController>().FirstOrDefault(b => (b as Button)?.Text == line || ((b as ImageButton)?.Source as FileImageSource)?.File == line);
        if (button != null)
        {
            button.SendClicked();
        }
        else
        {
            Navigate(view ?? FindWebView("mainWebView"), view == null ? line : words[1]);
        }
        PrintScreen();
    }

    private void Navigate(WebView view, string url)
    {
        var source = new UrlWebViewSource { Url = url };
        var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
        view.SendNavigating(navigating);
        if (navigating.Cancel)
        {
            return;
        }
        var result = WebNavigationResult.Failure;
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile && File.Exists(uri.LocalPath))
        {
            var html = File.ReadAllText(uri.LocalPath);
            this.documents[view] = BrowsingContext.New(Configuration.Default.WithJs()).OpenAsync(request => request.Content(html).Address(url)).Result;
            result = WebNavigationResult.Success;
        }
        else
        {
            Console.WriteLine("load: " + url);
        }
        view.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
    }

    private string Evaluate(WebView view, string script)
    {
        return this.documents.TryGetValue(view, out var document) ? document.ExecuteScript(script)?.ToString() : null;
    }

    /// <summary>
    /// Prints the StyleIds of the web views and the texts of the labels now shown.
    /// </summary>
    private void PrintScreen()
    {
        var shown = Elements(this.Page).Where(Shown).Select(e => e is WebView ? e.StyleId : (e as Label)?.Text?.Trim());
        Console.WriteLine("screen: " + string.Join(" ", shown.Where(text => text != null)));
    }

    private static bool Shown(Element element)
    {
        return element is not VisualElement visual || (visual.IsVisible && Shown(visual.Parent));
    }

    private WebView FindWebView(string styleId)
    {
        return Elements(this.Page).OfType<WebView>().FirstOrDefault(view => view.StyleId == styleId);
    }

    private IEnumerable<Element> Elements(Element element)
    {
        return element.LogicalChildren.SelectMany(child => new[] { child }.Concat(Elements(child)));
    }

    /// <summary>
    /// Always false, unlike Android, which says true off the UI thread.
    /// </summary>
    public bool IsInvokeRequired => false;

    public string RuntimePlatform => "Host";

    /// <summary>
    /// Runs the action inline on the calling thread, unlike Android, which posts it to the UI
    /// thread's queue.
    /// </summary>
    public void BeginInvokeOnMainThread(Action action) => action();

    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

    /// <summary>
    /// Gives 14 for every named size, unlike the real platform, where sizes differ.
    /// </summary>
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

    public IResourceDictionary GetSystemResources() => new ResourceDictionary();

    public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

    public Ticker CreateTicker() => throw new NotSupportedException();

    public string GetHash(string input) => throw new NotSupportedException();

    public string GetMD5Hash(string input) => throw new NotSupportedException();

    public Color GetNamedColor(string name) => throw new NotSupportedException();

    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

    public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

    public void OpenUriAction(Uri uri) => throw new NotSupportedException();

    public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

    public void QuitApplication() => throw new NotSupportedException();

    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
}
