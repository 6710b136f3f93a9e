/*
 * Runs a daily reward chest whose availability is a countdown from a tick timestamp stored in
 * PlayerPrefs. CheckChest, called on enable and on each press, compares elapsed ticks with
 * chestWaitingSeconds and calls SetActiveChest, which either shows the ready state or starts a
 * coroutine that redraws the countdown each second. A press on a ready chest takes the reward at a
 * saved cycling index, passes it to the pop-up and restamps the time.
 */
using Snake.Managers;
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ChestController : MonoBehaviour
{
    public bool IsActive { get; private set; }

    [SerializeField] private Button actioveChestButton;

    /// <summary>
    /// These keys persist across sessions: the timer key holds DateTime.Now.Ticks as a decimal
    /// string, and the index key holds the next dailyChests slot.
    /// </summary>
    private readonly string ChestTimerKey = "CHE$TLastTime";
    private readonly string ChestIndexKey = "CHE$TLastIndex";
   
    [SerializeField] private Text chestText;    
    [SerializeField] private DailyChest[] dailyChests;
    [SerializeField] private DailyChestPopUpController chestsPopUp;
    [SerializeField] private MainMenuViewController mainMenu;

    [Header("Animations"), SerializeField] private SkeletonGraphic chestAnimation;
    [SpineAnimation, SerializeField] private string idleChest;
    [SpineAnimation, SerializeField] private string openChest;
    [SpineAnimation, SerializeField] private string idleOpenedChest;  
    
    [SerializeField] private int chestWaitingSeconds = 86400; //1 day

    void Start()
    {
        actioveChestButton.onClick.AddListener(OnActiveButton);
    }

    public bool CheckChest()
    {
        // The int wait times the long TicksPerSecond is computed in long, so the default 86400
        // gives 864,000,000,000 ticks that elapsed time must reach.
        bool isActive = (GetTicksSinceLastChest() - chestWaitingSeconds * TimeSpan.TicksPerSecond) >= 0 ? true : false;
        SetActiveChest(isActive);

        return isActive;
    }

    public long GetTicksSinceLastChest()
    {
        string lastTimeString = PlayerPrefs.GetString(ChestTimerKey);

        // With no stored time, the current time is saved and 0 is returned, so a first launch
        // begins a full wait.
        if (string.IsNullOrEmpty(lastTimeString))
        {
            long lastTime = DateTime.Now.Ticks;
            PlayerPrefs.SetString(ChestTimerKey, lastTime.ToString());
            PlayerPrefs.Save();
            return 0;
        }

        long oldTime = long.Parse(lastTimeString);
        long newTime = DateTime.Now.Ticks;
        long timeDiff = newTime - oldTime;

        return timeDiff;
    }

    public void SetActiveChest(bool isActive)
    {
        IsActive = isActive;
        if (isActive)
        {
            chestAnimation.AnimationState.SetAnimation(0, idleChest, true);
            chestText.text = "OPEN!";

            StopAllCoroutines();
        }
        else
        {
            chestAnimation.AnimationState.SetAnimation(0, idleOpenedChest, true);
            // Stopping first keeps a single UpdateTimer running.
            StopAllCoroutines();
            StartCoroutine(UpdateTimer());
        }
    }

    public void SetChestUseTime()
    {
        long currTime = DateTime.Now.Ticks;
        PlayerPrefs.SetString(ChestTimerKey, currTime.ToString());
        PlayerPrefs.Save();
    }

    public void OnActiveButton()
    {
        GameManager.Instance.AudioManager.PlayClickSound();
        int index = PlayerPrefs.GetInt(ChestIndexKey);

        chestsPopUp.gameObject.SetActive(true);

        if (CheckChest())
        {
            chestAnimation.AnimationState.SetAnimation(0, openChest, false);
            // The open animation plays once, then the queued looping copy holds on it.
            chestAnimation.AnimationState.AddAnimation(0, openChest, true, 0);
            int addcoins = dailyChests[index].Coins;
            // Setup gets the advanced index before it wraps: with seven chests and a stored index
            // of 6, it gets slot 6's coins and index 7, while 0 is saved.
            index++;

            chestsPopUp.Setup(dailyChests, this, index, addcoins);

            if (index >= dailyChests.Length)
            {
                index = 0;
            }
            
            PlayerPrefs.SetInt(ChestIndexKey, index);
            PlayerPrefs.Save();

            SetChestUseTime();
            SetActiveChest(false);

            Debug.Log("Activate Chest, Add Coins :" + addcoins);
        }
        else
        {
            chestsPopUp.Setup(dailyChests, this, index, 0);
        }
    }

    public void UpdateCoins()
    {
        mainMenu.CheckCoins();
    }

    #region Private
    private IEnumerator UpdateTimer()
    {
        // When elapsed ticks reach the wait, SetActiveChest(true) sets IsActive and stops
        // coroutines, which ends this loop.
        while (!IsActive)
        {
            long ticks = GetTicksSinceLastChest();
            if (ticks >= chestWaitingSeconds * TimeSpan.TicksPerSecond) SetActiveChest(true);
            else UpdateChestTimer(ticks);
            yield return Yielders.Get(1f); 
        }
    }

    private void UpdateChestTimer(long ticks)
    {

        // One hour into an 86400-second wait leaves 23:00:00.
        TimeSpan timeSpan = TimeSpan.FromTicks(chestWaitingSeconds * TimeSpan.TicksPerSecond - ticks);

        string remaining = string.Format("{0:00}:{1:00}:{2:00}",
              (int)timeSpan.TotalHours,
              timeSpan.Minutes,
              timeSpan.Seconds
                );

        chestText.text = remaining;
    }

    private void OnEnable()
    {
        CheckChest();
    }
    #endregion

    [Serializable]
    public struct DailyChest
    {
        public int Coins;
    }
}
