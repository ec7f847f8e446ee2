namespace Core.LibV2;

/// <summary>
/// The app's local web server; nothing here starts or serves it, the page only reads its port.
/// </summary>
public class HttpServer
{
    public HttpServerSetting Setting { get; } = new HttpServerSetting();
}

public class HttpServerSetting
{
    public int ListenerPort { get; set; } = 8080;
}
