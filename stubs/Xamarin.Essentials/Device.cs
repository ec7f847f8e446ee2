// Stand-in for the device's implementation of Xamarin.Essentials (Launcher and Browser only).
// This device opens http and https links only in its browser and has an app for every other scheme.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials;

public static class Launcher
{
    public static Task<bool> CanOpenAsync(Uri uri)
    {
        return Task.FromResult(uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps);
    }

    public static Task OpenAsync(Uri uri)
    {
        Console.WriteLine("launch: " + uri);
        return Task.CompletedTask;
    }
}

public static class Browser
{
    public static Task OpenAsync(string uri)
    {
        Console.WriteLine("browse: " + uri);
        return Task.CompletedTask;
    }

    public static Task OpenAsync(Uri uri)
    {
        return OpenAsync(uri.ToString());
    }
}
