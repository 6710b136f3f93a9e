/*
 * Plays short clips on a single AudioSource; each public method picks one clip and passes it to
 * Play, which checks the saved mute flag before every sound.
 */
using UnityEngine;

namespace Snake.Managers
{
    /// <summary>
    /// Plays the game's one-shot sounds; silent while the player has muted the sound.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        [SerializeField] private AudioSource source;
        [SerializeField] private AudioClip clickSound;
        [SerializeField] private AudioClip selectSkinSound;
        [SerializeField] private AudioClip dieSound;
        [SerializeField] private AudioClip dieStormSound;
        [SerializeField] private AudioClip winnerSound;
        [SerializeField] private AudioClip timerTickSound;
        [SerializeField] private AudioClip timeUpSound;

        public void PlayClickSound() => Play(clickSound);
        public void PlaySelectSkinSound() => Play(selectSkinSound);
        public void PlayDieSound() => Play(dieSound);
        public void PlayDieStormSound() => Play(dieStormSound);
        public void PlayWinnerSound() => Play(winnerSound);
        public void PlayTimerTickSound() => Play(timerTickSound);
        public void PlayTimeUpSound() => Play(timeUpSound);

        private void Play(AudioClip clip)
        {
            // The flag is read on each call rather than cached, so a change made on the settings
            // screen applies from the next sound.
            if (GameManager.Instance.GameData.soundMute) return;
            // PlayOneShot lets clips overlap on the same source without cutting each other off.
            source.PlayOneShot(clip);
        }
    }
}
