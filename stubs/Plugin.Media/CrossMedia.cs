// Stand-in for Plugin.Media (camera and gallery): the picture is a file the person names in a
// prompt shown through the current page's DisplayPromptAsync; an empty answer is a cancelled pick (null).
// The host has a camera only when GARROVIA_CAMERA names one; the gallery is always there.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small }

    public class StoreCameraMediaOptions { public PhotoSize PhotoSize { get; set; } }

    public class PickMediaOptions { public PhotoSize PhotoSize { get; set; } }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsCameraAvailable => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GARROVIA_CAMERA"));
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Ask("Take photo");
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Ask("Pick photo");

        static async Task<MediaFile> Ask(string title)
        {
            var path = await Application.Current.MainPage.DisplayPromptAsync(title, "Picture file", placeholder: "path");
            return string.IsNullOrWhiteSpace(path) ? null : new MediaFile(Path.GetFullPath(path.Trim()));
        }
    }

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }
}
