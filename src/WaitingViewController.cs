/*
 * Runs the pre-match waiting screen. The master client counts down, adds AI snakes over time and
 * broadcasts the state each second through the buffered StartGameTimer RPC. Each client then
 * updates the timer, sounds and player count, and spawns animated snakes for newly counted
 * participants. InitPositions must run before the first update, since it builds the spawn slots
 * and the spawn queue. A final RPC with isStart true raises OnTimerCompelete and stops all
 * coroutines on this component.
 */
using System;
using UnityEngine;
using Spine.Unity;
using DG.Tweening;
using Snake.Managers;
using UnityEngine.UI;
using Snake.Setting;
using System.Collections;
using UniRx;
using System.Collections.Generic;

public class WaitingViewController : Photon.MonoBehaviour, IView {

	[SerializeField] private GameUIManager uiManager;
	[Space, SerializeField] private GameObject timerPanel;
	[SerializeField] private Text timer;
	[SerializeField] private SkeletonGraphic timerAnimation;
	[SerializeField, SpineAnimation] private string idleTimer;
	[SerializeField, SpineAnimation] private string burstTimer;

	[SerializeField] private SkeletonGraphic snakeHolesTextOverlay;
	[SerializeField] private Text playerCount;
	[SerializeField] private Button cancelButton;

	[SerializeField] private AnimatedSnake animatedSnakePrefab;
	[SerializeField] private Transform animatedSnakeParent;

	float currentWaitTime;
	int currentAIsCount;
	int currentPlayersCount;
	int maxPlayersCount;

	List<AnimatedSnake> snakes;
	bool isSnakesAddingFinished = false;

	[Header("Waiting for play")]
	[SerializeField] float waitingTimeOnline = 15f;
	[SerializeField] Vector2 waitingTimeOffline = new Vector2(3f, 8f);
	[SerializeField] Vector2 radius = new Vector2(350f, 500f);
	/// <summary>
	/// One spawn slot: a local position on a ring and a Z rotation in degrees.
	/// </summary>
	struct SnakesPositions
	{
		public Vector3 Pos;
		public Vector3 Rot;
	}

	private CoroutineQueue snakesAddingQueue;
	List<SnakesPositions> positions;
	public delegate void TimerCompeleteHandlar();
	public event TimerCompeleteHandlar OnTimerCompelete;

	void Awake()
	{
		cancelButton.onClick.AddListener(CancelWaiting);
	}

	/// <summary>
	/// Places maxCount slots evenly around a circle with a random radius each. For example, with
	/// maxCount 4 and i 1, a is π/2, so the position is (r, 0) and the rotation is 90 - 90 + 180 =
	/// 180. 57.29578 converts radians to degrees.
	/// </summary>
	public void InitPositions(int maxCount)
	{
		currentAIsCount = uiManager.AIsCount();
		currentPlayersCount = 0;
		isSnakesAddingFinished = true;
		maxPlayersCount = maxCount;
		positions = new List<SnakesPositions>();

		for (int i = 0; i < maxCount; i++)
		{
			SnakesPositions pos = new SnakesPositions();
			float a = i * Mathf.PI * 2 / maxCount;
			float r = UnityEngine.Random.Range(radius.x, radius.y);

			pos.Pos.x = Mathf.Sin(a) * r;
			pos.Pos.y = Mathf.Cos(a) * r;
			pos.Rot.z = 90 - (a * 57.29578f) + 180;

			positions.Add(pos);
		}

		// Capacity 1 makes snake batches spawn one after another.
		snakesAddingQueue = new CoroutineQueue(1, this, StartCoroutine);
	}

	/// <summary>
	/// playersCount is the combined total of players and AIs sent by StartGameTimer.
	/// </summary>
	public void UpdateTimer(float time, int playersCount)
	{
		if (!timer.gameObject.activeInHierarchy) timer.gameObject.SetActive(true);

		TimeSpan timeSpan = TimeSpan.FromSeconds(time);
		string countdown = timeSpan.TotalSeconds.ToString();
		timer.text = countdown + " sec";
		playerCount.text = playersCount + "/" +  maxPlayersCount;
		var clip = idleTimer;

		if (time < 10 && time > 0)
		{
			GameManager.Instance.AudioManager.PlayTimerTickSound();
		}

		// The int cast is 0 for any time above -1 and below 1, so the burst clip also plays on the
		// final calls where time has dropped below 1.
		if ((int)time == 0)
		{
			GameManager.Instance.AudioManager.PlayTimeUpSound();
			clip = burstTimer;
			timer.gameObject.SetActive(false);
		}

		AnimateTimer(clip);

		if (time <= 5)
		{
			timer.transform.DOScale(1.5f, 0.5f).OnComplete(() =>
			{
				timer.transform.DOScale(1f, 0.4f);
			});
		}

		// While a batch is still spawning, growth is ignored. currentPlayersCount only advances
		// when a batch ends, so the next tick spawns the missed difference.
		if (playersCount > currentPlayersCount && isSnakesAddingFinished)
		{
			snakesAddingQueue?.Run(InstantiateAnimatedSnake(playersCount - currentPlayersCount));
		}
	}

	public void AnimateTimer(string state)
	{
		if (timerAnimation.gameObject.activeInHierarchy)
		{
			timerAnimation.AnimationState.SetAnimation(0, state, false);
		}
	}

	public void CreateSnake()
	{
		if (snakes == null)
		{
			snakes = new List<AnimatedSnake>();
		}

		AnimatedSnake animatedSnake = Instantiate(animatedSnakePrefab, animatedSnakeParent);
		animatedSnake.Setup();
		SnakesPositions pos = GetRandomPos();
		animatedSnake.transform.localPosition = pos.Pos;
		animatedSnake.transform.eulerAngles = pos.Rot;
		snakes.Add(animatedSnake);
		animatedSnake.MoveOut();
	}

	public void PlaySnakesMoveIn()
	{
		for (int i = 0; i < snakes.Count; i++)
		{
			snakes[i].MoveIn();
		}
	}

	public void ClearSnakes()
	{
		if (snakes?.Count > 0)
		{
			for (int i = 0; i < snakes.Count; i++)
			{
				Destroy(snakes[i].gameObject);
			}
		}
		snakes?.Clear();
	}

	/// <summary>
	/// Removes the chosen slot so no two snakes share one. Once all slots are used, it returns the
	/// default struct: the origin with zero rotation.
	/// </summary>
	SnakesPositions GetRandomPos()
	{
		SnakesPositions pos = new SnakesPositions();
		if (positions.Count > 0)
		{
			int index = UnityEngine.Random.Range(0, positions.Count);
			pos = positions[index];
			positions.RemoveAt(index);
		}
		return pos;
	}

	/// <summary>
	/// Snakes are destroyed and coroutines stopped before leaving, so no queued spawn runs after
	/// the view is closed.
	/// </summary>
	void CancelWaiting()
	{
		GameManager.Instance.AudioManager.PlayClickSound();
		ClearSnakes();
		StopAllCoroutines();
		uiManager.CancelOnlineGame();
		uiManager.BackToPreviousView();
	}

	/// <summary>
	/// Spreads one batch over about half a second. For example, 4 snakes are 0.125 s apart.
	/// </summary>
	IEnumerator InstantiateAnimatedSnake(int count)
	{
		isSnakesAddingFinished = false;
		float time = 0.5f / count;
		for (int i = currentPlayersCount; i < count + currentPlayersCount; i++)
		{
			CreateSnake();
			yield return Yielders.Get(time);
		}
		currentPlayersCount += count;
		isSnakesAddingFinished = true;
	}

	/// <summary>
	/// Only the master client drives the countdown. Other clients only react to the RPCs.
	/// </summary>
	public void StartWaiting()
	{
		if (PhotonNetwork.isMasterClient)
		{
			if (PhotonNetwork.offlineMode)
			{
				// The int overload of Random.Range excludes its maximum, so (3, 8) gives 3 to 7
				// seconds.
				StartCoroutine(WaitForPlayers(UnityEngine.Random.Range((int) waitingTimeOffline.x, (int) waitingTimeOffline.y)));
				return;
			}

			StartCoroutine(WaitForPlayers(waitingTimeOnline));
		}
	}

	IEnumerator WaitForPlayers(float waitingTime)
	{
		timerPanel.SetActive(true);

		float time = waitingTime;
		int playerCount = 0;
		int aiCount = 0;

		// AIs are added at a fixed step per second and capped at the total. For example, 20 AIs
		// over 15 s gives a step of 1 + 1 = 2 per tick.
		int amount = (int) (uiManager.AIsCount() / waitingTime) + 1;

		while (time > 0)
		{
			playerCount = PhotonNetwork.playerList.Length;

			aiCount += amount;

			if (aiCount > uiManager.AIsCount()) aiCount = uiManager.AIsCount();

			if (photonView.isMine)
				photonView.RPC("StartGameTimer", PhotonTargets.AllBuffered, time, playerCount, aiCount, false);

			yield return Yielders.Get(1.0f);
			time--;
		}
		// After the countdown, the final full count is sent, the snakes move in, and the overlay
		// grows then shrinks. Only then does the isStart RPC start the game.
		PlaySnakesMoveIn();
		if (photonView.isMine)
			photonView.RPC("StartGameTimer", PhotonTargets.AllBuffered, time, playerCount, uiManager.AIsCount(), false);

		yield return Yielders.Get(1.8f);
		snakeHolesTextOverlay.transform.localScale = Vector3.one;
		snakeHolesTextOverlay.gameObject.SetActive(true);
		yield return Yielders.Get(0.5f);
		timerPanel.SetActive(false);
		snakeHolesTextOverlay.transform.DOScale(0, 0.4f);
		yield return Yielders.Get(0.5f);
		if (photonView.isMine)
			photonView.RPC("StartGameTimer", PhotonTargets.AllBuffered, time, playerCount, uiManager.AIsCount(), true);
		snakeHolesTextOverlay.gameObject.SetActive(false);
	}

	/// <summary>
	/// Resumes a countdown from a given time and AI count. The AI step here always uses
	/// waitingTimeOnline. The player count is read after each tick, so the first broadcast sends 0
	/// players.
	/// </summary>
	IEnumerator ContinueWaitForPlayers(float timer, int connectedAICount)
	{
		float time = timer;
		int playerCount = 0;
		int aiCount = connectedAICount;

		int amount = (int)(uiManager.AIsCount() / waitingTimeOnline) + 1;
		while (time > 0)
		{
			aiCount += amount;

			if (aiCount > uiManager.AIsCount()) aiCount = uiManager.AIsCount();

			if (photonView.isMine)
				photonView.RPC("StartGameTimer", PhotonTargets.AllBuffered, time, playerCount, aiCount, false);

			yield return Yielders.Get(1.0f);
			time--;
			playerCount = PhotonNetwork.playerList.Length;
		}

		if (photonView.isMine)
		{
			photonView.RPC("StartGameTimer", PhotonTargets.AllBuffered, time, playerCount, uiManager.AIsCount(), false);
		}
		yield return Yielders.Get(1.0f);

		if (photonView.isMine)
			photonView.RPC("StartGameTimer", PhotonTargets.AllBuffered, time, playerCount, uiManager.AIsCount(), true);
	}

	[PunRPC]
	void StartGameTimer(float time, int playersCount, int aiCount, bool isStart)
	{
		if (isStart)
		{
			OnTimerCompelete?.Invoke();
			StopAllCoroutines();
			return;
		}

		currentWaitTime = time;
		currentAIsCount = aiCount;
		UpdateTimer(time, playersCount + aiCount);
	}

	public void Open()
	{
		this.gameObject.SetActive(true);
		timer.gameObject.SetActive(true);
	}

	public void Close()
	{
		this.gameObject.SetActive(false);
	}
}
