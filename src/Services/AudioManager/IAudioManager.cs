/*
 * Declares playing a sound chosen from the Sound enum, whose only member is ScanBeep.
 */
namespace GarroVia.Core.Services.AudioManager
{
    public enum Sound { ScanBeep };
    public interface IAudioManager
    {
        void PlaySound(Sound Sound);
    }
}
