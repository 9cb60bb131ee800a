using Plugin.SimpleAudioPlayer;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace GarroVia.Core.Services.AudioManager
{
    public class AudioManager : IAudioManager
    {
        private ISimpleAudioPlayer player;
        private Stream ScanSoundStream;

        public AudioManager() => player = CrossSimpleAudioPlayer.Current;

        public void PlaySound(Sound Sound)
        {
            string filename = "";

            // Only ScanBeep plays anything. Other values do nothing.
            switch (Sound)
            {
                case Sound.ScanBeep:
                    filename = "scan_sound.wav";
                    // The stream is reopened from the embedded resource on every play and replaces
                    // the previous one, which the player has already read and which is disposed.
                    ScanSoundStream?.Dispose();
                    ScanSoundStream = GetStreamFromFile(filename);
                    player.Load(ScanSoundStream);

                    player.Play();

                    break;
            }
        }



        private Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            // The wav must be embedded under Assets in this assembly. Otherwise
            // GetManifestResourceStream returns null.
            return assembly.GetManifestResourceStream("GarroVia.Core.Assets." + filename);
        }
    }
}
