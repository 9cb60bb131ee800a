// Stand-in for Plugin.SimpleAudioPlayer: Load reads the sound into memory, Play writes "(beep)"
// to the trace, which the host prints, when a sound is loaded.
using System.Diagnostics;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);
        void Play();
    }

    public class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        byte[] _sound;

        public bool Load(Stream audioStream)
        {
            _sound = null;
            if (audioStream == null) return false;
            var copy = new MemoryStream();
            audioStream.CopyTo(copy);
            _sound = copy.ToArray();
            return true;
        }

        public void Play()
        {
            if (_sound != null) Trace.WriteLine($"(beep, {_sound.Length} bytes)");
        }
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayerImplementation();
    }
}
