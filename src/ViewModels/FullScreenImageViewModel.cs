/*
 * Shows one image full screen and lets the user save it to the device. InitializeAsync configures
 * the shared FFImageLoading ImageService with an HttpClient carrying the current bearer token, so
 * the image URL loads with authorization. It then reads the URL and name from the FileObject
 * passed in. Save hands the same name, URL and token to the platform downloader.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FFImageLoading;
using FFImageLoading.Config;
using GarroVia.Core.Models.Tasks;
using GarroVia.Core.Services.Downloader;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    public class FullScreenImageViewModel : ViewModelBase
    {
        private string _imageUrl;
        private string _imageName;
        private readonly ISettingsService settingsService;
        private readonly IDownloaderService downloaderService = DependencyService.Get<IDownloaderService>();
        
        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                _imageUrl = value;
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        public string ImageName
        {
            get => _imageName;
            set
            {
                _imageName = value; 
                RaisePropertyChanged(() => ImageName);
            }
        }

        public ICommand OnSave => new Command(() => Save());
        
        public FullScreenImageViewModel(ISettingsService settingsService)
        {
            this.settingsService = settingsService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // ImageService.Instance is shared across the app, and this runs on each
            // InitializeAsync, so the client is built with the token current at that moment.
            ImageService.Instance.Initialize(new Configuration
            {
                 HttpClient = CreateHttpClient(settingsService.AuthAccessToken)
            });
            
            var file = (FileObject) navigationData;
            ImageUrl = file.Url;
            ImageName = file.FileName;
            
            return base.InitializeAsync(navigationData);
        }
        
        /// <summary>
        /// A null or empty token gives a client with no Authorization header.
        /// </summary>
        private System.Net.Http.HttpClient CreateHttpClient(string token = "")
        {
            var httpClient = new System.Net.Http.HttpClient();
            if (!string.IsNullOrEmpty(token))
            {
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }

            return httpClient;
        }

        /// <summary>
        /// Any exception from the downloader call is shown in an alert titled Downloader.
        /// </summary>
        private async void Save()
        {
            try
            {
                downloaderService.DownloadFile(ImageName, ImageUrl, settingsService.AuthAccessToken);
            }
            catch (Exception e)
            {
                await DialogService.ShowAlertAsync(e.Message, "Downloader", "Close");
            }
        }
    }
}
