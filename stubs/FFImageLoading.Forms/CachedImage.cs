// Stand-in for FFImageLoading.Forms: CachedImage is a plain Xamarin.Forms Image (its Source,
// Aspect and sizes), and ImageService keeps the configuration (the HttpClient) the app gives it.
using System.Net.Http;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using Xamarin.Forms;

namespace FFImageLoading.Cache
{
    public enum CacheType { All, None }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public HttpClient HttpClient { get; set; }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();
        public Configuration Config { get; private set; } = new Configuration();
        public void Initialize(Configuration configuration) => Config = configuration;
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public CacheType CacheType { get; set; } = CacheType.All;
    }
}
