/*
 * Shows a confirm dialog in front of its siblings with the given title, message and button texts.
 * Either button runs its optional action and then Close, which removes both buttons' listeners and
 * hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUpController : MonoBehaviour
{
    [SerializeField] private Text titleText;
    [SerializeField] private Text messageText;
    
    [SerializeField] private Button yesButton;
    [SerializeField] private Text yesButtonText;
    
    [SerializeField] private Button noButton;
    [SerializeField] private Text noButtonText;
    
    [SerializeField] private GameObject popUpObject;

    public void Show(string title, string message, string confirmBtnText, 
        string cancelBtnText, System.Action confirmAction, System.Action cancelAction)
    {
        // As the last sibling, the popup draws over the other children of the same parent.
        transform.SetAsLastSibling();
        popUpObject.SetActive(true);
        titleText.text = title;
        messageText.text = message;
        yesButtonText.text = confirmBtnText;
        noButtonText.text = cancelBtnText;
        // actions
        yesButton.onClick.AddListener(() => { confirmAction?.Invoke(); Close(); });
        noButton.onClick.AddListener(() => { cancelAction?.Invoke(); Close(); });
    }

    public void Close()
    {
        yesButton.onClick.RemoveAllListeners();
        noButton.onClick.RemoveAllListeners();
        popUpObject.SetActive(false);
    }
}
