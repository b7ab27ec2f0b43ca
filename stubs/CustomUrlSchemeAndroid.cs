// Stand-in for the Android side's custom URL scheme: the link the app was opened with, which the
// start hands over, or nothing.
public static class CustomUrlSchemeAndroid
{
    public static string LaunchedUrl;

    public static string GetLaunchedUrl()
    {
        return LaunchedUrl;
    }
}
