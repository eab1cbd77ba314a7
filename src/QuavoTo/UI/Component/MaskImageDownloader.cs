namespace QuavoTo
{
    /**
     * Image downloader for thumbnails shown inside a Mask (drama banners, episode thumbnails):
     * it shows the downloaded image on the RawImage (or Image) of its GameObject, as RawImageDownloader
     **/
    public class MaskImageDownloader : RawImageDownloader
    {
    }
}
