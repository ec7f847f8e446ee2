/*
 * Intercepts navigations in the page's WebViews and routes each URL by its prefix: `xamarin:`
 * command URLs trigger in-app actions such as saving a QR image, reading payment parameters or
 * opening a popup, while other URLs are cancelled and handed to an external app or the system
 * browser. The mobile-pay branch can rewrite the URL and fall through to the later checks. State
 * is shared through `viewModel.State` flags and the page's pay fields. Failures in the later
 * branches are reported with an alert and logged.
 */
using Core.LibV2;
using System;
using System.Net.Http;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BaseAppFrameWorkV2
{
    public partial class MainPage : ContentPage
    {

        private async void OnWebViewNavigating(object sender, WebNavigatingEventArgs e)
        {
            string url = e.Url;
            // An exact match on the base URL returns without setting `e.Cancel`, so the WebView
            // loads it normally.
            if (GConfig.BaseUrl == url) return;
            string mobilePayScriptStart = "xamarin:MobilePayStart";
            string wechatPayScriptStart = "xamarin:PayWeChat";
            if (url.StartsWith(mobilePayScriptStart))
            {
                e.Cancel = true;
                String data = url.Substring(mobilePayScriptStart.Length);
                var view = (WebView)sender;
                // Serializing the string turns it into a quoted, escaped JavaScript string
                // literal, so the payload can be passed safely as a `querySelector` argument; for
                // example, `#qr` becomes `"#qr"`.
                var selector = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                var resUrl = await view.EvaluateJavaScriptAsync("document.querySelector(" + selector + ").src");
                var base64Key = "data:image/png;base64,";
                // The `?.` with `== true` treats a null script result the same as a non-matching
                // one.
                if (resUrl?.StartsWith(base64Key) == true)
                {
                    var base64 = await view.EvaluateJavaScriptAsync("document.querySelector(" + selector + ").src.split(',')[1]");
                    if (base64 != null)
                    {
                        // Passes both the `src` text after the data-URL prefix and the part after
                        // the comma; only a true result shows the second browser and ends the
                        // handler.
                        if (await GConfig.FileSave.SavePictureAsync(resUrl.Substring(base64Key.Length), base64))
                        {
                            await Device.InvokeOnMainThreadAsync(() =>
                            {
                                this.viewModel.State.ShowSecondBrowser = true;
                            });
                            return;
                        }
                    }
                }
                // Takes the text after the first `|` in the element's content; for example,
                // `x|(com.tencent.mm)abc` yields `(com.tencent.mm)abc`.
                var appPayBundle = await view.EvaluateJavaScriptAsync("document.querySelector(" + selector + ").textContent.split('|')[1]");
                if (appPayBundle?.StartsWith("(com.tencent.mm)") == true || appPayBundle?.StartsWith("(com.eg.android.AlipayGphone)") == true)
                {
                    // The rewritten URL no longer starts with a `xamarin:` prefix, so it passes
                    // the later checks and returns at the app-bundle check without opening
                    // anything.
                    url = appPayBundle;
                }
                else
                {
                    return;
                }
            }
            if (url.StartsWith(wechatPayScriptStart))
            {
                e.Cancel = true;
                // WeChat pay requests from any other WebView are cancelled and ignored.
                if (!this.connectWebView.Equals(sender)) return;
                var json = url.Substring(wechatPayScriptStart.Length);
                // Errors are captured here and reported after the try block, where the alert and
                // log use the saved exception.
                int dialog = 0;
                Exception error = null;
                try
                {
                    var jsonStr = HttpUtility.UrlDecode(json);
                    var jobject = Newtonsoft.Json.Linq.JObject.Parse(jsonStr);
                    var appId = jobject.Value<string>("appId");
                    var libraID = jobject.Value<string>("libraID");
                    var sixin = jobject.Value<string>("sixin");
                    // If any of the three values is missing, a parameter-error alert is shown and
                    // nothing is stored.
                    if (DataHelper.IsNullOrEmpty(appId) || DataHelper.IsNullOrEmpty(libraID) || DataHelper.IsNullOrEmpty(sixin))
                    {
                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            _ = DisplayAlert("参数错误", "", "确定");
                        });
                        return;
                    }
                    string payName = string.Empty;
                    // An `appId` matching neither constant leaves `payName` empty, but the ids are
                    // still stored.
                    if (appId == "WECHAT_APP_ID_LIBRA")
                    {
                        payName = "libra";
                    }
                    else if (appId == "WECHAT_APP_ID_SIXIN")
                    {
                        payName = "sixin";
                    }
                    this.payName = payName;
                    this.sixinId = sixin;
                    this.libraId = libraID;
                    // Unlike the other flag changes, this one is not marshalled through
                    // `InvokeOnMainThreadAsync`.
                    this.viewModel.State.ShowSecondBrowser = true;
                }
                catch (Exception ex)
                {
                    error = ex;
                    dialog = 1;
                }
                if (dialog == 1)
                {
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        _ = DisplayAlert("参数错误", "", "确定");
                    });
                    this.LogSrv.Error(url + ":启动异常:" + error.Message, error, "View_Navigating");
                    return;
                }
                return;
            }
            try
            {
                string otherBrowserScriptStart = "xamarin:OtherBrowser";
                if (url.StartsWith(otherBrowserScriptStart))
                {
                    e.Cancel = true;
                    String data = url.Substring(otherBrowserScriptStart.Length);
                    // `new Uri` throws on a malformed address; the outer catch then shows the
                    // error and logs it.
                    if (await Launcher.CanOpenAsync(new Uri(data)))
                    {
                        await Launcher.OpenAsync(new Uri(data));
                    }
                    else
                    {
                        await Browser.OpenAsync(data);
                    }
                    data = null;
                    return;
                }

                string payScriptStart = "xamarin:GetPayJson:";
                if (url.StartsWith(payScriptStart))
                {
                    e.Cancel = true;
                    // The shortened URL is not used afterwards; the branch only opens the popup.
                    url = url.Substring(6);
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        this.viewModel.State.ShowPopup = true;
                    });
                    return;
                }

                // App-bundle strings reached through the mobile-pay rewrite stop here.
                if (url.StartsWith("(com.tencent.mm)") || url.StartsWith("(com.eg.android.AlipayGphone)"))
                {
                    return;
                }
                // Outside debug mode, any non-command URL from `connectWebView` is opened outside
                // the app: by a registered app if one can handle it, otherwise in the browser.
                if (this.connectWebView.Equals(sender) && !url.StartsWith("xamarin:") && !GConfig.AppBaseSetting.IsDebug)
                {
                    e.Cancel = true;
                    Uri uri = new Uri(url);
                    if (await Launcher.CanOpenAsync(uri))
                    {
                        await Launcher.OpenAsync(uri);
                    }
                    else
                    {
                        try
                        {
                            await Browser.OpenAsync(uri);
                        }
                        catch (Exception)
                        {
                            // If the browser cannot open the URI, it retries with a local page
                            // served on the app's HTTP listener port, passing the original URL
                            // URL-encoded in the query string.
                            await Browser.OpenAsync(string.Format("http://127.0.0.1:{0}/intercept/getLocalHtml?url={1}", this.httpServer.Setting.ListenerPort, HttpUtility.UrlEncode(url)));
                        }
                    }
                    uri = null;
                    return;
                }
                {
                    e.Cancel = true;
                    Uri uri = new Uri(url);
                    if (await Launcher.CanOpenAsync(uri))
                    {
                        await Launcher.OpenAsync(uri);
                    }
                    else
                    {
                        try
                        {
                            await Browser.OpenAsync(uri);
                        }
                        catch (Exception)
                        {
                            await Browser.OpenAsync(string.Format("http://127.0.0.1:{0}/intercept/getLocalHtml?url={1}", this.httpServer.Setting.ListenerPort, HttpUtility.UrlEncode(url)));
                        }

                    }
                    uri = null;
                }
            }
            catch (Exception ex)
            {
                // The alert is shown on the main thread; the log entry records the URL with the
                // exception.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    _ = DisplayAlert("启动异常", ex.Message, "确定");
                });
                this.LogSrv.Error(url + ":启动异常:" + ex.Message, ex, "View_Navigating");
            }
        }
    }
}
