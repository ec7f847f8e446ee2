using System;
using System.IO;
using System.Linq;
using System.Web;
using Core.LibV2;
using Host;
using Xunit;

namespace BaseAppFrameWorkV2.Tests;

/// <summary>
/// Each test starts App as stubs/Host does, on a page of its own, and reads what the user would see.
/// The tests share GConfig, MessagingCenter and Console, so they stay in this one class and run one at a time.
/// </summary>
public class MainPageTests : IDisposable
{
    /// <summary>
    /// Valid base64, so the saved file must hold exactly its decoded bytes.
    /// </summary>
    private const string QrBase64 = "iVBORw0KGgoAAAANSUhEUg==";
    /// <summary>
    /// All three fields are non-empty with a known appId, so the second browser opens.
    /// </summary>
    private const string LibraJson = "{\"appId\":\"WECHAT_APP_ID_LIBRA\",\"libraID\":\"7\",\"sixin\":\"9\"}";
    /// <summary>
    /// xUnit creates a class instance per test, so each test gets its own folder, which Dispose
    /// deletes.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly StringWriter output = new StringWriter();
    private readonly StringWriter errors = new StringWriter();

    public MainPageTests()
    {
        // Phone prints screen, alert, load and browse lines to standard output; LogService writes
        // to standard error.
        Console.SetOut(this.output);
        Console.SetError(this.errors);
        // Saved pictures land inside the temp folder and go with it.
        GConfig.FileSave.Folder = Path.Combine(this.folder, "pictures");
    }

    public void Dispose()
    {
        Directory.Delete(this.folder, true);
    }

    private Phone Start(string body = "<p>home</p>")
    {
        var path = Path.Combine(this.folder, "page.html");
        File.WriteAllText(path, "<html><body>" + body + "</body></html>");
        return Phone.Start(path);
    }

    /// <summary>
    /// What the phone prints for one line of the user's.
    /// </summary>
    private string Step(Phone phone, string line)
    {
        // Cleared first so only this step's lines are returned.
        this.output.GetStringBuilder().Clear();
        phone.Step(line);
        return this.output.ToString();
    }

    private string[] SavedPictures()
    {
        // The folder may not exist before the first save; then there are no pictures.
        return Directory.Exists(GConfig.FileSave.Folder) ? Directory.GetFiles(GConfig.FileSave.Folder) : new string[0];
    }

    private static string PayWeChat(string json)
    {
        // URL-encoded to match the handler's UrlDecode; for example "{" becomes "%7b", as the log
        // assertion below expects.
        return "xamarin:PayWeChat" + HttpUtility.UrlEncode(json);
    }

    [Fact]
    public void StartShowsTheMainWebViewOnceLoadedAndTheSyncCounterWhileVisible()
    {
        var phone = Start();
        Assert.Equal("screen: mainWebView\n", this.output.ToString());

        var progress = ((ComponentModel.ViewModel)phone.Page.BindingContext).Sync.Progress;
        progress.Current = 3;
        progress.Total = 10;
        progress.IsVisible = true;
        // Tapping Close here serves to reprint the screen after the counter changed.
        Assert.Equal("screen: mainWebView 3 / 10\n", Step(phone, "Close"));
        progress.IsVisible = false;
        Assert.Equal("screen: mainWebView\n", Step(phone, "Close"));
    }

    [Fact]
    public void MobilePayStartSavesTheQrPictureAndShowsTheSecondBrowser()
    {
        var phone = Start("<img id=\"qr\" src=\"data:image/png;base64," + QrBase64 + "\">");
        Assert.Equal("screen: mainWebView secondWebView\n", Step(phone, "xamarin:MobilePayStart#qr"));
        Assert.Equal(Convert.FromBase64String(QrBase64), File.ReadAllBytes(SavedPictures().Single()));
    }

    [Theory]
    [InlineData("#none")]
    [InlineData("#bad")]
    [InlineData("#pay")]
    public void MobilePayStartWithoutAQrPictureSavesAndShowsNothing(string selector)
    {
        // One page covers three cases: no such element, invalid base64 so the save fails, and a
        // text pay bundle.
        var phone = Start("<img id=\"bad\" src=\"data:image/png;base64,@@\"><p id=\"pay\">Pay|(com.tencent.mm)weixin://wxpay/x</p>");
        Assert.Equal("screen: mainWebView\n", Step(phone, "xamarin:MobilePayStart" + selector));
        Assert.Empty(SavedPictures());
    }

    [Fact]
    public void PayWeChatFromTheMainWebViewShowsTheSecondBrowserOrABadParameterAlert()
    {
        var phone = Start();
        Assert.Equal("screen: mainWebView secondWebView\n", Step(phone, PayWeChat(LibraJson)));
        Step(phone, "Close");
        // A missing libraID gives the alert but no log line.
        Assert.Equal("alert: 参数错误 \nscreen: mainWebView\n", Step(phone, PayWeChat("{\"appId\":\"WECHAT_APP_ID_SIXIN\",\"sixin\":\"9\"}")));
        Assert.Equal("", this.errors.ToString());
        // Malformed JSON gives the alert and is logged.
        Assert.Equal("alert: 参数错误 \nscreen: mainWebView\n", Step(phone, PayWeChat("{appId")));
        Assert.Contains("xamarin:PayWeChat%7bappId:启动异常:", this.errors.ToString());
    }

    [Fact]
    public void PayWeChatFromThePopupWebViewIsIgnored()
    {
        var phone = Start();
        // The prefix makes the popup web view, not the main one, send the navigation.
        Assert.Equal("screen: mainWebView\n", Step(phone, "popupWebView " + PayWeChat(LibraJson)));
    }

    [Fact]
    public void OtherBrowserOpensAnAppOrElseTheBrowser()
    {
        var phone = Start();
        Assert.Equal("browse: https://example.org/\nscreen: mainWebView\n", Step(phone, "xamarin:OtherBrowserhttps://example.org/"));
        Assert.Equal("launch: weixin://wxpay/x\nscreen: mainWebView\n", Step(phone, "xamarin:OtherBrowserweixin://wxpay/x"));
    }

    [Fact]
    public void GetPayJsonShowsThePopup()
    {
        var phone = Start();
        Assert.Equal("screen: mainWebView popupWebView\n", Step(phone, "xamarin:GetPayJson:{}"));
    }

    [Fact]
    public void LinksOpenOutsideButAppPayBundlesStay()
    {
        var phone = Start();
        Assert.Equal("browse: https://example.org/a\nscreen: mainWebView\n", Step(phone, "https://example.org/a"));
        // A bundle is not cancelled, so the phone tries to load it and prints load.
        Assert.Equal("load: (com.tencent.mm)weixin://wxpay/x\nscreen: mainWebView\n", Step(phone, "popupWebView (com.tencent.mm)weixin://wxpay/x"));
    }

    [Fact]
    public void ContinueShowsThePopupAndCloseLeavesTheMainBrowser()
    {
        var phone = Start();
        Step(phone, "xamarin:GetPayJson:{}");
        Step(phone, PayWeChat(LibraJson));
        // Output holds only the last step's screen.
        Assert.Equal("screen: mainWebView secondWebView popupWebView\n", this.output.ToString());
        Assert.Equal("screen: mainWebView\n", Step(phone, "Close"));
        Step(phone, PayWeChat(LibraJson));
        Assert.Equal("screen: mainWebView popupWebView\n", Step(phone, "Continue"));
        // An image button is tapped by its file name.
        Assert.Equal("screen: mainWebView\n", Step(phone, "close.png"));
    }

    [Fact]
    public void ALinkThatIsNoUrlShowsAStartErrorAndIsLogged()
    {
        var phone = Start();
        Assert.StartsWith("alert: 启动异常 ", Step(phone, "not a url"));
        Assert.Contains("not a url:启动异常:", this.errors.ToString());
    }
}
