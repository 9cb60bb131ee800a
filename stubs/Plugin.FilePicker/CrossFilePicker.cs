// Stand-in for Plugin.FilePicker: the file is one the person names in a prompt shown through the
// current page's DisplayPromptAsync; an empty answer is a cancelled pick (null).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using Xamarin.Forms;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath) { FilePath = filePath; }
        public string FilePath { get; }
        public string FileName => Path.GetFileName(FilePath);
        public byte[] DataArray => File.ReadAllBytes(FilePath);
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public class FilePickerImplementation : IFilePicker
    {
        public async Task<FileData> PickFile(string[] allowedTypes = null)
        {
            var path = await Application.Current.MainPage.DisplayPromptAsync("Pick file", "File", placeholder: "path");
            return string.IsNullOrWhiteSpace(path) ? null : new FileData(Path.GetFullPath(path.Trim()));
        }
    }

    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new FilePickerImplementation();
    }
}
