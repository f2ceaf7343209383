/*
 * Short notification sounds of the app itself.
 */
using System.Media;

namespace ObreFen.WPF
{
    public static class CommonSoundPlayer
    {
        public static void PlayNotificationParametersSavedSound() => SystemSounds.Asterisk.Play();
    }
}
