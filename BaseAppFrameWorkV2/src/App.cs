using Xamarin.Forms;

namespace BaseAppFrameWorkV2;

public class App : Application
{
    public App()
    {
        // The only page, set directly with no navigation page around it.
        MainPage = new MainPage();
    }
}
