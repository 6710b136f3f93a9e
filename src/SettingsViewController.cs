/*
 * Shows and flips two saved settings, sound mute and the play hand. Each switch reads the current
 * GameData, flips one field, hands the data back through SetGameData and then redraws both labels
 * from GameData again, so the labels show what GameManager returns after the change.
 */
using Snake.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Snake.Setting
{
    /// <summary>
    /// Sound on/off and the hand the controls are laid out for, kept in GameData (saved on quit).
    /// </summary>
    public class SettingsViewController : MonoBehaviour, IView
    {
        [SerializeField] private Text soundText;
        [SerializeField] private Text handText;

        public void Open()
        {
            gameObject.SetActive(true);
            SetupSavedSettings();
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        public void SetupSavedSettings()
        {
            SaveGameManager.SaveData data = GameManager.Instance.GameData;
            soundText.text = data.soundMute ? "SOUND: OFF" : "SOUND: ON";
            // Any mode other than LEFT_HANDED, including an unset default, is shown as right
            // handed.
            handText.text = data.mode == SaveGameManager.SaveData.PlayMode.LEFT_HANDED ? "LEFT HANDED" : "RIGHT HANDED";
        }

        public void SwitchSound()
        {
            SaveGameManager.SaveData data = GameManager.Instance.GameData;
            data.soundMute = !data.soundMute;
            GameManager.Instance.SetGameData(data);
            // The click comes after the new setting is stored, and AudioManager checks soundMute
            // on each play, so turning sound on is heard and turning it off is silent.
            GameManager.Instance.AudioManager.PlayClickSound();
            SetupSavedSettings();
        }

        public void SwitchHand()
        {
            GameManager.Instance.AudioManager.PlayClickSound();
            SaveGameManager.SaveData data = GameManager.Instance.GameData;
            data.mode = data.mode == SaveGameManager.SaveData.PlayMode.LEFT_HANDED
                ? SaveGameManager.SaveData.PlayMode.RIGHT_HANDED : SaveGameManager.SaveData.PlayMode.LEFT_HANDED;
            GameManager.Instance.SetGameData(data);
            SetupSavedSettings();
        }
    }
}
