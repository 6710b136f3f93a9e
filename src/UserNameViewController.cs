/*
 * Fills the name field from the game data, then on confirm trims the entry, writes it back through
 * SetGameData and opens the main menu.
 */
using Snake.Managers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks for the player's name (on the first start, or to change it); a blank name is refused.
/// </summary>
public class UserNameViewController : MonoBehaviour, IView
{
    [SerializeField] private GameUIManager uiManager;
    [SerializeField] private InputField nameInput;
    [SerializeField] private Text hintText;

    public void Open()
    {
        gameObject.SetActive(true);
        // A player with no saved name gets an empty field.
        nameInput.text = GameManager.Instance.GameData.userName ?? string.Empty;
        // Resets the hint so an earlier refusal message is gone when the view reopens.
        hintText.text = "ENTER YOUR NAME";
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void ConfirmName()
    {
        GameManager.Instance.AudioManager.PlayClickSound();
        // Trimming makes a name of only spaces count as empty, and keeps outer spaces out of the
        // saved name.
        string name = nameInput.text?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            hintText.text = "THE NAME CAN'T BE EMPTY";
            return;
        }

        SaveGameManager.SaveData data = GameManager.Instance.GameData;
        data.userName = name;
        GameManager.Instance.SetGameData(data);
        uiManager.OpenMainMenu();
    }
}
