/*
 * Ties one networked snake object to its controller, camera, UI and game manager, and relays its
 * events over Photon RPCs. The owning client sets the snake up, reports collisions, deaths and
 * game over as buffered RPCs sent to all, and each client runs the matching [PunRPC] method. Once
 * set up, a coroutine waits for the storm to start and shows its remaining time, then ends the
 * game when the time runs out. When the snake dies the camera follows its killer, or the leading
 * snake, and the game is over when no snake is left to follow.
 */
using UnityEngine;
using Snake.Managers;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class SnakeManager : Photon.MonoBehaviour, IGameplay
{
    public delegate void onGameOver();

    public event onGameOver OnGameOver;

    public bool IsWinner { get; private set; }

    public SnakeInfo Info { get { return snakeController.SnakeInfo; } }

    [SerializeField]
    private List<SnakeBodyConfig> m_SnakeBodyConfigs;


    [SerializeField]
    private GameManager gameManager;


    [SerializeField]
    private Snake.SnakePlayer snakePlayer;


    [SerializeField]
    private SnakeController snakeController;


    [SerializeField]
    private SnakeCamera snakeCamera;


    /// <summary>
    /// BleedBehavior script of snake head
    /// </summary>
    [SerializeField]
    private BleedBehavior bleedBehavior;

    [SerializeField]
    private SyncPortals syncPortals;

    [SerializeField]
    SnakeUIManager snakeUIManager;

    public SnakeUIManager SnakeUIManager { get { return snakeUIManager; } }

    [SerializeField]
    private GameObject snakeUI;

    /// <summary>
    /// Snake player script of snake
    /// </summary>
    public Snake.SnakePlayer SnakePlayer { get { return snakePlayer; } }

    /// <summary>
    /// Other scripts uses this references to get id of different players
    /// </summary>
    [SerializeField]
    private string snakeID = "0"; 
    /// <summary>
    /// Stays "0" until the SetupSnake RPC builds it from the nickname and the Photon player ID.
    /// </summary>
    public string SnakeID { get { return snakeID; } }

    public SnakeCamera SnakeCamera { get { return snakeCamera; } }

    public BleedBehavior BleedBehavior { get { return bleedBehavior; } }

    public SnakeInfo SnakeInfo { get { return snakeController.SnakeInfo; } }

    private string nickName;
    private string skinID;

    /// <summary>
    /// Only set by the public SetupSnake overload, and the SetupSnake RPC passes this field on, so
    /// each client uses its own copy of it rather than a sent value.
    /// </summary>
    private bool isBoosted;

    private void Awake()
    {
        gameManager = GameManager.Instance;
    }

    public void SetupSnake(string nickName, int index, string skinID)
    {
        this.nickName = nickName;
        this.skinID = skinID;

        // Only the owning client turns on player control, the camera and the UI, and announces the
        // snake; other clients get its setup from the buffered RPC.
        if (photonView.isMine)
        {
            snakePlayer.enabled = true;
            snakeCamera.gameObject.SetActive(true);
            snakeUI.SetActive(true);

            string helmetID = GameManager.Instance.SkinManager.GetCurrentHelmetID();

            photonView.RPC("ChangeSnakeID", PhotonTargets.AllBuffered, PhotonNetwork.player.ID.ToString(), nickName, index, skinID, helmetID);
        }
        snakeController.SetupSyncRate();
    }

    public void SetupSnake(string nickName, int index, string skinID, bool isBoosted)
    {
        this.nickName = nickName;
        this.skinID = skinID;
        this.isBoosted = isBoosted;

        if (photonView.isMine)
        {
            snakePlayer.enabled = true;
            snakeCamera.gameObject.SetActive(true);
            snakeUI.SetActive(true);

            string helmetID = GameManager.Instance.SkinManager.GetCurrentHelmetID();

            // Sent buffered to all, so players who join later still receive this snake's ID, name,
            // color index, skin and helmet.
            photonView.RPC("SetupSnake", PhotonTargets.AllBuffered, PhotonNetwork.player.ID.ToString(), nickName, index, skinID, helmetID);
        }
        snakeController.SetupSyncRate();
    }


    private void Update()
    {
        snakeController.UpdatePositionSync();
    }

    /// <summary>
    /// Setup Snake Id and skin section.
    /// </summary>
    /// <param name="id"> id of photon </param>
    /// <param name="nickName"> nick name </param>
    /// <param name="index"> index of selected color </param>
    /// <param name="skinID"> id of selected skin </param>
    /// <param name="helmetID"> id of selected helmet </param>
    [PunRPC]
    void SetupSnake(string id, string nickName, int index, string skinID, string helmetID)
    {
        IsWinner = false;

        // The ID joins the nickname and the Photon player ID, so "Snake" for player 2 becomes
        // "Snake2"; the object is renamed to match.
        snakeID = nickName + id;
        transform.name = snakeID;

        syncPortals.SetHelmet(helmetID);

        snakePlayer.Init(photonView, snakeID, index, skinID, !photonView.isMine, isBoosted);


        // Every client that runs the RPC starts its own match timer for this snake.
        StartCoroutine(timer());
    }



    [PunRPC]
    void GameOverOnline(string snakeID, bool isWin)
    {
        // All clients raise OnGameOver and destroy the snake, but only the owner records the match
        // result and runs the game manager's game over.
        if (OnGameOver != null)
        {
            OnGameOver();
        }
        // Only the owner's client takes this snake's match as its own result.
        if (photonView.isMine)
        {
            gameManager.GameOver();
            gameManager.SetLastMatchInfo(Info.length, Info.runk,isWin);
        }
        Destroy(gameObject);
    }

    [PunRPC]
    void OnDie()
    {
        snakePlayer.OnDie();
    }

    [PunRPC]
    void OnCollision(string colTag)
    {
        // The overload without an orb factor passes 0 to OnTrigger.
        snakeController.OnTrigger(colTag, 0);
    }
    [PunRPC]
    void OnCollision(string colTag, int orbFactor)
    {
        snakeController.OnTrigger(colTag, orbFactor);
    }

    public void Play()
    {
    }

    // This method is called when player clicks Replay button
    public void Replay()
    {
        snakePlayer.Replay();
    }

    public void SetIsWinner(bool isWinner)
    {
        IsWinner = isWinner;
    }

    public void OnSnakeDie(Transform killerTransform, string deadReason)
    {

        // No killer means the death came from the storm, which plays its own sound.
        if (killerTransform == null)
        {
            GameManager.Instance.AudioManager.PlayDieStormSound();
        }
        else
        {
            GameManager.Instance.AudioManager.PlayDieSound();
        }

        // A winning snake skips the death animation.
        if (!IsWinner)
        {
            snakeUIManager.ShowDieAnimation(deadReason);
        }

        FollowToSnake(killerTransform, deadReason);


        // Only the owner broadcasts the death, so each client runs OnDie once per death.
        if (photonView.isMine)
            photonView.RPC("OnDie", PhotonTargets.AllBuffered);

        // When a remote snake dies, the master, who may clear another's RPCs, clears that snake's
        // buffered RPCs.
        if (PhotonNetwork.isMasterClient && !photonView.isMine)
            PhotonNetwork.RemoveRPCs(photonView);
    }

    public void OnCollisionHelper(string colTag)
    {
        if (photonView.isMine)
            photonView.RPC("OnCollision", PhotonTargets.AllBuffered, colTag);
    }

    public void OnCollisionHelper(string colTag, int orbFactor)
    {
        if (photonView.isMine)
            photonView.RPC("OnCollision", PhotonTargets.AllBuffered, colTag, orbFactor);
    }

    public void FollowToSnake(Transform killerTransform, string title)
    {

        if (killerTransform == null)
        {
            // With no killer the camera switches to the leading snake; if there is none, the game
            // ends here.
            SnakeController firstSnake = GameManager.Instance.MatchInfo.GetFirstSnake();
            if (firstSnake == null)
            {
                GameOver();
                return;
            }
            killerTransform = firstSnake.transform;
            title = "FIRST SNAKE " + firstSnake.SnakeID;
        }

        SnakeCamera.SetupTarget(killerTransform);

        // Following continues until the followed snake is gone, then the target is chosen again.
        StartCoroutine(followToKiller(killerTransform));


    }



    public void LeaveGame()
    {
        gameManager.LeaveGame();

        // Stopping coroutines before Destroy ends the timer and the follow loop at once.
        StopAllCoroutines();

        Destroy(gameObject);
    }

    public void GameOver()
    {
        if (photonView.isMine)
        {
            // Only the owner sends the result; the RPC then destroys the snake on every client.
            photonView.RPC("GameOverOnline", PhotonTargets.AllBuffered, snakeID, IsWinner);
        }

        // The match timer and the follow loop stop even on clients that do not own this snake.
        StopAllCoroutines();
    }

    public void OpenGameOverPopUp()
    {
        snakeUIManager.OnGameOver();
        snakeController.GameOver();
    }


    private IEnumerator timer()
    {

        // The storm is created later by the master, so the timer polls once per frame until it
        // exists.
        StormManager storm = FindObjectOfType<StormManager>();
        while (storm == null)
        {
            yield return Yielders.EndOfFrame;
            storm = FindObjectOfType<StormManager>();
        }



        yield return new WaitUntil(() => { return storm.isStormStarted; });
        float seconds = storm.CurrentTime;

        // Each frame the display takes the storm's current time; once it reaches 0 or below, the
        // match ends for this snake, and if it is already 0 the loop is skipped.
        while (seconds > 0)
        {
            seconds = storm.CurrentTime;
            snakeUIManager.Timer.SetTime(seconds);
            yield return Yielders.EndOfFrame;
        }

        if (IsWinner)
        {
            GameManager.Instance.AudioManager.PlayWinnerSound();
        }
        // The controller's GameOver runs here and again inside OpenGameOverPopUp.
        snakeController.GameOver();
        OpenGameOverPopUp();
    }

    /// <summary>
    /// Server sends data based of time sync rate to other clients
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Photon's stream reading and writing for this view is handled entirely by the snake
        // controller.
        snakeController.OnPhotonSerializeView(stream, info);
    }

    IEnumerator followToKiller(Transform killer)
    {
        // When the followed snake goes inactive or is destroyed, following restarts with no killer,
        // which moves to the leading snake or ends the game.
        yield return new WaitUntil(() => { return killer == null || !killer.gameObject.activeInHierarchy; });
        FollowToSnake(null, null);
    }
}
