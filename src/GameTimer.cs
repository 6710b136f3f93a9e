using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the match time left as minutes and seconds, rounded up and never below 0:00.
/// </summary>
public class GameTimer : MonoBehaviour
{
    [SerializeField] private Text timerText;

    public void SetTime(float seconds)
    {
        int time = Mathf.CeilToInt(Mathf.Max(seconds, 0f));
        timerText.text = string.Format("{0}:{1:00}", time / 60, time % 60);
    }
}
