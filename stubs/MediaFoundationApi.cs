// Windows の Media Foundation を起動する NAudio.MediaFoundation.MediaFoundationApi の代替。
// Linux では起動するものがないので何もしない。
namespace NAudio.MediaFoundation
{
    public static class MediaFoundationApi
    {
        public static void Startup()
        {
        }
    }
}
