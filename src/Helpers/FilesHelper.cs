/*
 * Reads a picked media file's stream fully into memory and returns the bytes, or their Base64
 * text.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace GarroVia.Core.Helpers
{
    public static class FilesHelper
    {
        public static async Task<byte[]> MediaFileToBytes(MediaFile file)
        {
            using (var stream = file.GetStream())
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                // ToArray copies the buffer, so the returned array stays valid after the
                // MemoryStream is disposed.
                return memory.ToArray();
            }
        }

        public static async Task<string> MediaFileToBase64(MediaFile file) => Convert.ToBase64String(await MediaFileToBytes(file));
    }
}
