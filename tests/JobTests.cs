// One short test a job of the game (README), through the example's scene and frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Snake.Multiplayer;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static G;
using Object = UnityEngine.Object;

/// <summary>
/// Each test builds its profile folder and scene through G's Start, Named or Restart. The assembly
/// runs the tests one at a time because they share static state, such as G.Log and the
/// SNAKE_DATA_PATH environment variable.
/// </summary>
public class JobTests
{
	/// <summary>
	/// Matches a chest countdown that has just restarted: 23:59 and then any seconds from 00 to 59.
	/// The check therefore holds however long the scene takes to start.
	/// </summary>
	static readonly string Countdown = @"^23:59:[0-5]\d$";

	[Fact]
	public void FirstStartAsksForANameAndRefusesAnEmptyOne_LaterStartsOpenTheMenu()
	{
		// No save file in the new profile folder, so the name prompt shows instead of the main
		// menu.
		Start();
		Assert.False(Shown("Canvas/MainMenu"));
		// OK is pressed once with the field still empty, to see it refused, before a name is
		// typed.
		Click("Canvas/UserName/OkButton");
		Assert.Equal("THE NAME CAN'T BE EMPTY", Text("Canvas/UserName/HintText"));
		EngineLoop.Type(Go("Canvas/UserName/NameInput"), "Bob");
		Click("Canvas/UserName/OkButton");
		Assert.True(Shown("Canvas/MainMenu") && !Shown("Canvas/UserName"));

		// Restart resets the engine but keeps Dir. The second start therefore sees only what the
		// quit wrote to the profile folder.
		EngineLoop.Quit();
		Restart();
		Assert.True(Shown("Canvas/MainMenu") && !Shown("Canvas/UserName"));
	}

	[Fact]
	public void MainMenuShowsCoinsTheChestCountdownAndTheLastMatch()
	{
		// PlayerPrefs.json starts with 1234 coins, shown with a thousands separator.
		Named("{\"COIN$\": 1234}");
		Assert.Equal("1,234", Text(Menu + "CoinsText"));
		Assert.Matches(Countdown, Text(Menu + "Chest/ChestText"));
		// No match has been played in this profile yet, so there is no last match to show.
		Assert.False(Shown(Menu + "HighScorePanel"));

		// A match won: every other snake dies.
		Play(ais: 30);
		// All thirty AIs are killed by their own OnAIDie, which leaves the player as the last
		// snake alive.
		Run(0.6f);
		foreach (var ai in AIs) ai.GetComponent<OnlineAISnakeManager>().OnAIDie();
		Until(() => Shown(UI + "LeaveGamePopUp"), 3, "the winner's popup");
		// The length is read before leaving, since the player's snake is gone once the main menu
		// is back.
		int length = Player.SnakeInfo.length;
		Click(UI + "LeaveGamePopUp/MainMenuButton");
		Assert.Equal("SCORE: " + length, Text(Menu + "HighScorePanel/ScoreText"));
		Assert.Equal("RANK: #1", Text(Menu + "HighScorePanel/RankText"));
		Assert.True(Shown(Menu + "HighScorePanel/WinnerBadge"));
		// 1234 from the prefs plus the 300 shown for the first place gives 1,534.
		Assert.Equal("1,534", Text(Menu + "CoinsText")); // and the first place's 300
	}

	[Fact]
	public void DailyChestOpensWhenReady_ThePopupShowsTheDays_ClaimAddsTheDaysCoins()
	{
		// Local-time ticks from one day and five seconds ago, so the chest is already due when the
		// scene starts.
		long dayAgo = DateTime.Now.AddDays(-1).AddSeconds(-5).Ticks;
		// With the last index 2, the popup below marks days one to three and shows DAY 3 at index
		// 2. Claiming then gives that day's 200 coins.
		Named("{\"CHE$TLastTime\": \"" + dayAgo + "\", \"CHE$TLastIndex\": 2}");
		Assert.Equal("OPEN!", Text(Menu + "Chest/ChestText"));

		Click(Menu + "Chest/ActioveChestButton");
		const string days = Menu + "ChestPopUp/ChestItemParent";
		Assert.Equal(7, Go(days).transform.childCount);
		Assert.Equal("DAY 3", Kid(days, 2, "Day").GetComponent<Text>().text);
		Assert.Equal("200", Kid(days, 2, "Coins").GetComponent<Text>().text);
		Assert.Equal(new[] { true, true, true, false, false, false, false }, Enumerable.Range(0, 7).Select(i => Kid(days, i, "CheckBox").activeSelf));
		// The countdown restarts as soon as the chest is opened, before the claim.
		Assert.Matches(Countdown, Text(Menu + "Chest/ChestText"));

		Click(Menu + "ChestPopUp/ClaimButton");
		Assert.False(Shown(Menu + "ChestPopUp"));
		// No COIN$ key in the prefs, so the count starts at 0 and the claim alone makes 200.
		Assert.Equal("200", Text(Menu + "CoinsText"));
	}

	[Fact]
	public void SoundAndHandAreSwitched_RestoredAtStart_SavedOnQuit()
	{
		// No PlayerPrefs.json, so sound and hand start at their defaults.
		Named();
		Click(Menu + "SettingsButton");
		Assert.Equal("SOUND: ON", Text("Canvas/Settings/SoundText"));
		Assert.Equal("RIGHT HANDED", Text("Canvas/Settings/HandText"));
		Click("Canvas/Settings/SoundButton");
		Click("Canvas/Settings/HandButton");
		Assert.Equal("SOUND: OFF", Text("Canvas/Settings/SoundText"));
		Assert.Equal("LEFT HANDED", Text("Canvas/Settings/HandText"));

		// Quit writes the prefs, and the restarted scene must read both switches back.
		EngineLoop.Quit();
		Restart();
		Click(Menu + "SettingsButton");
		Assert.Equal("SOUND: OFF", Text("Canvas/Settings/SoundText"));
		Assert.Equal("LEFT HANDED", Text("Canvas/Settings/HandText"));

		// Left-handed, the buttons' holders swap sides in the match; the sound stays off.
		Click("Canvas/Settings/BackButton");
		Play();
		// Left-handed, RightSideHolder has moved to the first child of ButtonsPanel.
		Assert.Equal("RightSideHolder", Go(UI + "ButtonsPanel").transform.GetChild(0).name);
		Assert.DoesNotContain("[audio]", Log.ToString());
	}

	[Fact]
	public void StoreSellsAndSelectsSkinsAndHelmets_TheMatchUsesThem()
	{
		// 500 coins to spend. After the lava skin and the cap helmet, 325 are left, so the two
		// together cost 175.
		Named("{\"COIN$\": 500}");
		Click(Menu + "StoreButton");
		Assert.Equal(4, Go("Canvas/Store/SkinsParent").transform.childCount);
		Assert.Equal(4, Go("Canvas/Store/HelmetsParent").transform.childCount);
		Assert.Equal("SKIN: GREEN  HELMET: NONE", Text("Canvas/Store/CurrentText"));

		// Index 2 of the skins is LAVA and index 1 of the helmets is CAP, as the text after the
		// two clicks shows.
		Click(Kid("Canvas/Store/SkinsParent", 2, "BuyButton"));
		Click(Kid("Canvas/Store/HelmetsParent", 1, "BuyButton"));
		Assert.Equal("SKIN: LAVA  HELMET: CAP", Text("Canvas/Store/CurrentText"));
		Assert.Equal("325", Text("Canvas/Store/CoinsText"));
		Assert.True(Kid("Canvas/Store/SkinsParent", 2, "SelectedImage").activeSelf);

		Click("Canvas/Store/BackButton");
		// A skin of a single colour gives it to every part.
		var skins = GM.SkinManager;
		var lava = skins.GetSkinById("skin_lava").bodyConfig;
		// The lava config's colours are cut down to the first one before the match starts, so
		// every part is expected to carry that colour.
		lava.Colors = new[] { lava.Colors[0] };
		Play();
		Assert.Equal(lava.Colors[0], Get<SpriteRenderer>("Bob1/Head/Sprite").color);
		Assert.All(Player.SnakeBodyPart, p => Assert.Equal(lava.Colors[0], p.Sprite.color));
		// Assert.Same checks that the head uses the config's own sprite object, not just an equal
		// one.
		Assert.Same(skins.GetHelmetByID("helmet_cap").helmetSprite, Get<SpriteRenderer>("Bob1/Head/HelmetSprite").sprite);
	}

	[Fact]
	public void CoinsStoreListsTheProducts_AnUnpaidPurchaseAddsNothing_APaidOneItsPayout_RestoreRuns()
	{
		Named();
		Click(Menu + "CoinsStoreButton");
		// Three products, listed in the order the store builds its items.
		Assert.Equal(new[] { "500 COINS", "1,200 COINS", "3,000 COINS" },
			Enumerable.Range(0, 3).Select(i => Kid("Canvas/CoinsStore/ItemsParent", i, "CoinsCount").GetComponent<Text>().text));

		Click(Kid("Canvas/CoinsStore/ItemsParent", 0, "BuyButton"));
		Assert.Contains("Purchase failed: com.snakegame.coins_small", Log.ToString());
		Assert.Equal("0", Text("Canvas/CoinsStore/CoinsText"));

		// The only place where the billing stand-in is made to pay.
		((StandInStore)GM.GetComponent<IAPController>().Controller).CompleteNextPurchaseForTest();
		Click(Kid("Canvas/CoinsStore/ItemsParent", 1, "BuyButton"));
		Assert.Equal("1,200", Text("Canvas/CoinsStore/CoinsText"));
		Assert.Equal(1200, Coins);

		Click("Canvas/CoinsStore/RestoreButton");
		Assert.Contains("Restore purchases: True", Log.ToString());
	}

	[Fact]
	public void RewardedVideoDoublesTheCoinsWon_RateUsIsAskedAfterTheThirdMatch()
	{
		// Two matches are already counted in the save, so this one is the third.
		Start("{\"userName\":\"Bob\",\"playedGamesCount\":2}");
		// The storm prefab's timer is set to one second before Play, so the storm the match
		// creates from it ends almost at once.
		MatchTime(1);
		Play();
		Until(() => Shown(UI + "LeaveGamePopUp"), 5, "time up");
		// int.Parse accepts the leading plus the text carries, as in "+300".
		int won = int.Parse(Text(UI + "LeaveGamePopUp/CoinsText"));
		Click(UI + "LeaveGamePopUp/DoubleCoinsButton");
		Assert.Contains("[ads] showing rewardedVideo", Log.ToString());
		// After the rewarded video the popup shows twice the coins won.
		Assert.Equal("+" + 2 * won, Text(UI + "LeaveGamePopUp/CoinsText"));
		// Rate us must wait until the player returns to the menu.
		Assert.DoesNotContain("[rate us]", Log.ToString());

		Click(UI + "LeaveGamePopUp/MainMenuButton");
		// The profile started with no coins, so the total is exactly the doubled winnings.
		Assert.Equal(2 * won, Coins);
		Assert.Contains("[rate us] RATE US", Log.ToString());
	}

	[Fact]
	public void OfflineMatchCountsDownWithTheAIsThenFillsTheArena_CancelReturns()
	{
		Named();
		// The button is clicked directly, not through Play, so the waiting screen can be checked
		// before the match starts.
		Click(Menu + "PlayOfflineButton");
		Run(1.5f);
		Assert.Matches(@"^\d sec$", Text("Canvas/Waiting/TimerPanel/Timer"));
		Assert.Matches(@"^\d+/30$", Text("Canvas/Waiting/PlayerCount"));
		Assert.True(Go("Canvas/Waiting/AnimatedSnakeParent").transform.childCount > 0);

		// The AI count is never set here, so the scene's own 30 AIs take part.
		Until(() => Shown(UI + "LengthText"), 15, "the match");
		Assert.False(Shown("Canvas"));
		Assert.Equal(30, AIs.Length);
		Assert.Equal(80, Storm.CurrentRadius);
		Assert.Equal(25, Object.FindObjectsOfType<UltraOrbController>().Length);
		Assert.True(Go("GameManager/Orbs").GetComponentsInChildren<OrbController>().Length >= 10000);

		// Named starts a fresh profile folder and scene for the cancel case.
		Named();
		Click(Menu + "PlayOfflineButton");
		Run(1);
		Click("Canvas/Waiting/CancelButton");
		Assert.True(Shown("Canvas/MainMenu") && !Shown("Canvas/Waiting"));
		Assert.False(PhotonNetwork.connected);
		// Twelve seconds is more than the countdown ran above before the match. The player's snake
		// must still not appear after the cancel.
		Run(12);
		Assert.False(Shown("Bob1"));
	}

	[Fact]
	public void OnlineMatchInTheStandInRoom_ADroppedConnectionsPopUpExitsReconnectsOrGoesOffline()
	{
		Named();
		Play(online: true);
		Assert.True(PhotonNetwork.connected && !PhotonNetwork.offlineMode);
		const string popup = UI + "ConnectionFailedPopup/";

		PhotonNetwork.DropConnection();
		// One Step lets the game notice the drop and show the popup before its button is clicked.
		EngineLoop.Step();
		Click(popup + "ExitButton");
		Assert.False(Shown(popup) || PhotonNetwork.connected);

		// A reconnect is needed after Exit, so the next drop happens inside a room again.
		PhotonNetwork.Reconnect();
		Until(() => PhotonNetwork.isMasterClient, 1, "the room again");
		PhotonNetwork.DropConnection();
		EngineLoop.Step();
		Click(popup + "ReconnectButton");
		Assert.False(Shown(popup));
		// The popup closes at once, while rejoining the room can take up to a second of frames.
		Until(() => PhotonNetwork.isMasterClient && !PhotonNetwork.offlineMode, 1, "reconnected to the room");

		PhotonNetwork.DropConnection();
		EngineLoop.Step();
		Click(popup + "ContinueOfflineButton");
		Assert.False(Shown(popup));
		// Continue offline switches to offline mode with this client as master.
		Assert.True(PhotonNetwork.offlineMode && PhotonNetwork.isMasterClient);
		var head = Player.transform.position;
		Run(0.5f);
		// The head still moves, so the match goes on without the room.
		Assert.NotEqual(head, Player.transform.position);
	}

	[Fact]
	public void KeysAndJoystickSteer_RunBoostsAndDropsPartsAsOrbs_DoubleTapRuns()
	{
		Named();
		Play();
		var head = Player.transform;
		EngineLoop.SetAxis("Horizontal", 1);
		Run(0.5f);
		EngineLoop.SetAxis("Horizontal", 0);
		Assert.InRange(head.eulerAngles.y, 250, 270);

		// The joystick pushed toward the arena's centre turns the head that way.
		var inward = -new Vector3(head.position.x, 0, head.position.z).normalized;
		Steer(inward);
		// A dot product above 0.99 means the heading is within about 8 degrees of inward, since
		// acos(0.99) is about 8.1 degrees.
		Assert.True(Vector3.Dot(head.forward, inward) > 0.99f);

		// Running is four times as fast, and drops the tail as an orb (worth four).
		Until(() => Player.SnakeBodyPart.Count > 12, 10, "some growth");
		var from = head.position;
		EngineLoop.Step();
		// The distance one walking frame covers, measured with the fixed frame time.
		float walk = (head.position - from).magnitude;
		Down(UI + "ButtonsPanel/RightSideHolder/RunButton");
		from = head.position;
		EngineLoop.Step();
		// One running frame must cover four times that distance, to three decimals.
		Assert.Equal(4 * walk, (head.position - from).magnitude, 3);
		// Each frame the last part's position is kept. Once that part turns inactive, an orb worth
		// at least 4 must lie within 0.01 of that spot. The loop fails if 30 s of game time pass
		// or the snake dies first.
		for (bool dropped = false; !dropped;)
		{
			var tail = Player.SnakeBodyPart.Last();
			var at = tail.transform.position;
			Assert.True(Time.time < 30 && !Player.IsDead, "no part dropped");
			EngineLoop.Step();
			dropped = !tail.gameObject.activeSelf;
			if (dropped) Assert.Contains(Object.FindObjectsOfType<OrbController>(), o => (o.transform.position - at).sqrMagnitude < 1e-4f && o.Factor >= 4);
		}
		Up(UI + "ButtonsPanel/RightSideHolder/RunButton");
		var input = Get<InputManager>(UI);
		// Letting go of the run button returns the snake to walking.
		Assert.Equal(SnakeController.MovementState.Walking, input.MovementState);

		// A double tap runs for a second.
		Down(UI + "TouchArea");
		// Down steps one frame after each press, so the two presses form a tap one frame apart.
		Down(UI + "TouchArea");
		Assert.Equal(SnakeController.MovementState.Running, input.MovementState);
		Run(1.1f);
		// After 1.1 s the run has ended on its own.
		Assert.Equal(SnakeController.MovementState.Walking, input.MovementState);
	}

	[Fact]
	public void EatingGrowsTheSnakeAndShowsTheLength_UltraOrbsMoveAndCountFour()
	{
		Named();
		Play();
		var snake = Player;
		var eaten = new List<int>();
		// Each orb's value is recorded as the snake eats it.
		snake.OnEatOrb += eaten.Add;
		Run(2);
		Assert.True(snake.SnakeInfo.length > 0);
		Assert.Equal(snake.SnakeInfo.length.ToString(), Text(UI + "LengthText"));
		// The body always has ten parts more than the length.
		Assert.Equal(10 + snake.SnakeInfo.length, snake.SnakeBodyPart.Count);

		var ultra = Object.FindObjectsOfType<UltraOrbController>()[0];
		var was = ultra.transform.position;
		Run(0.5f);
		// An ultra orb drifts without being touched.
		Assert.NotEqual(was, ultra.transform.position);

		// Held still (a disable ends its drift), as the head could not be put ahead of a moving orb in one frame.
		ultra.gameObject.SetActive(false);
		ultra.gameObject.SetActive(true);
		int length = snake.SnakeInfo.length;
		eaten.Clear();
		// Each frame the orb is put 0.8 ahead of the head, for up to 30 frames. The loop ends when
		// the orb is destroyed or its layer turns 0, which the test takes as eaten.
		for (int i = 0; ultra != null && ultra.gameObject.layer != 0; i++)
		{
			Assert.True(i < 30, "the ultra orb not eaten");
			ultra.transform.position = snake.transform.position + snake.transform.forward * 0.8f;
			EngineLoop.Step();
		}
		Run(0.2f);
		// One of the values eaten is the ultra orb's 4.
		Assert.Contains(4, eaten);
		// The length grows by exactly the sum of every orb eaten since the count was cleared.
		Assert.Equal(length + eaten.Sum(), snake.SnakeInfo.length);
	}

	[Fact]
	public void PortalGunAimsPlacesAPair_TheSnakeGoesThroughWithItsBody_TheGunRecharges()
	{
		Named();
		Play();
		var snake = Player;
		var gun = snake.GetComponent<PortalGun>();
		const string button = UI + "ButtonsPanel/RightSideHolder/PortalButton";
		// Held, the exit marker shows and follows the aim.
		Down(button);
		var marker = Go("Bob1/PortalOUT").transform;
		var aimed = marker.position;
		Run(0.3f);
		// While the button is held, the exit marker moves more than 0.5 in 0.3 s as the aim
		// sweeps.
		Assert.True((marker.position - aimed).magnitude > 0.5f);
		Up(button);
		var exit = gun.GetSecondPortalPosition();
		Assert.Equal(2, Object.FindObjectsOfType<Portal>().Length);
		// Releasing the button places two portals, and a fill below 1 shows the gun recharging.
		Assert.True(Get<Image>(button).fillAmount < 1);

		Until(() => snake.IsSnakeInPortal, 1, "the snake in the portal");
		// On entering, the head comes out within 1 of the exit portal.
		Assert.True((snake.transform.position - exit).magnitude < 1);
		Until(() => !snake.IsSnakeInPortal, 5, "the body through");
		Until(() => Object.FindObjectsOfType<Portal>().Length == 0, 2, "the pair closed");
		float head = (snake.transform.position - exit).magnitude;
		// Once the pair has closed, every body part is nearer the exit than the head, so the body
		// has followed through.
		Assert.All(snake.SnakeBodyPart, p => Assert.InRange((p.transform.position - exit).magnitude, 0, head));

		Down(button);
		// During the recharge, holding the button shows no marker.
		Assert.False(Shown("Bob1/PortalOUT"));
		Up(button);
		// The recharge may take up to 11 s of game time.
		Until(() => Get<Image>(button).fillAmount >= 1, 11, "the recharge");
		Down(button);
		Assert.True(Shown("Bob1/PortalOUT"));
	}

	[Fact]
	public void DeathOnAnotherSnake_TheKillerIsCredited_TheBodyLeavesOrbs_TheReasonShows_TheCameraFollows()
	{
		Named();
		Play(ais: 30);
		var snake = Player;
		var killer = AIs.First(a => !a.IsDead);
		var parts = snake.SnakeBodyPart.Select(p => p.transform.position).ToList();
		// The head is placed on the tail of a living AI. One frame is then enough to kill the
		// player and credit that AI.
		snake.transform.position = killer.SnakeBodyPart.Last().transform.position;
		EngineLoop.Step();
		Assert.True(snake.IsDead);
		Assert.Equal(1, killer.SnakeInfo.eliminationsCount);
		// The dead reason panel shows the killer's id in upper case. The popup at 966 shows it as
		// it is.
		Assert.Equal("SNAKED BY " + killer.SnakeID.ToUpper(), Text(UI + "DeadReasonPanel/DeadReasonText"));
		var camera = Go("Bob1/SnakeCamera").transform;
		// Flat ignores height, since the camera sits above the arena.
		Assert.True(Flat(camera.position, killer.transform.position) < 1);

		Run(0.5f);
		var orbs = Object.FindObjectsOfType<OrbController>().Where(o => o.Factor >= 4).ToList();
		// At least a third of the dead snake's part positions have an orb worth 4 or more within
		// 0.5. For example, 12 parts need 4 such spots.
		Assert.True(parts.Count(p => orbs.Any(o => (o.transform.position - p).magnitude < 0.5f)) >= parts.Count / 3);

		Until(() => Shown(UI + "LeaveGamePopUp"), 3, "the popup");
		Assert.Equal("SNAKED BY " + killer.SnakeID, Text(UI + "LeaveGamePopUp/ReasonText"));
		// The player killed nobody.
		Assert.Equal("ELIMINATIONS 0", Text(UI + "LeaveGamePopUp/EliminationsText"));

		// The killer dies too: the camera goes to the leading snake.
		killer.GetComponent<OnlineAISnakeManager>().OnAIDie();
		Until(() => !killer.gameObject.activeInHierarchy, 3, "the killer gone");
		// The camera slides after a leader that a portal takes away.
		Until(() => GM.MatchInfo.GetTopSnakes(3).Any(s => Flat(camera.position, s.transform.position) < 2.5f), 1, "the camera on a leading snake");
		// The snakes alive still count down while the match is watched.
		Until(() => Text(UI + "PlayerRank") == "SNAKES: " + GM.MatchInfo.GetAliveSnakesCount(), 1, "the count of the living");

		// A followed snake destroyed, as a game over does, not switched off: the camera moves on, or the match ends.
		var followed = Private(Get<SnakeCamera>("Bob1/SnakeCamera"), "m_Target");
		// The GameObject is destroyed outright rather than switched off.
		Object.Destroy(((Transform)followed).gameObject);
		// The check passes once the scene's Bob1 is gone or the camera has a different target.
		Until(() => !Shown("Bob1") || !ReferenceEquals(Private(Get<SnakeCamera>("Bob1/SnakeCamera"), "m_Target"), followed), 1, "the camera off the destroyed snake");
	}

	[Fact]
	public void StormShrinksToTheMinimumOverTheTimer_OrbsOutsideGo_NewOnesCome_TheTimerShowsTheTimeLeft_AMasterTakingOverContinuesIt()
	{
		Named();
		// A 12 s storm, so the shrink and the end fit into the test.
		MatchTime(12);
		Play();
		var orbs = Go("GameManager/Orbs");
		var start = orbs.GetComponentsInChildren<OrbController>().Select(o => o.transform.position.magnitude).ToList();
		Run(2.5f);
		// The timer rounds the time left up. For example, 9.5 s shows "0:10".
		Assert.Equal("0:" + Mathf.CeilToInt(Storm.CurrentTime), Text(UI + "Timer/TimerText"));
		// The ring's x scale is its diameter, twice the storm radius.
		Assert.Equal(2 * Storm.CurrentRadius, Go("Storm(Clone)/Ring").transform.localScale.x, 3);

		Run(2.4f);
		float radius = Storm.CurrentRadius + 3;
		// After 4.9 s, fewer orbs lie more than 3 beyond the storm than a fifth of those that lay
		// there at the start.
		Assert.True(orbs.GetComponentsInChildren<OrbController>().Count(o => o.transform.position.magnitude > radius) < start.Count(d => d > radius) / 5);
		Run(1);
		// More than 500 orbs now carry a number above 10000 in their name, so new orbs have been
		// added since the start.
		Assert.True(orbs.GetComponentsInChildren<OrbController>().Count(o => o.name.StartsWith("Orb ") && int.Parse(o.name.Substring(4)) > 10000) > 500);

		// A master that takes over (its storm's shrinking not running) continues it from the radius and time left: the
		// ring still reaches the minimum as the time runs out, and stops there.
		Storm.enabled = false;
		// The comment above gives the reason: the disable and enable pair stops the running
		// shrink, and ContinueStorm below restarts it.
		Storm.enabled = true;
		float from = Storm.CurrentRadius, time = Storm.CurrentTime;
		Storm.ContinueStorm();
		Until(() => Storm.CurrentTime <= 1, 10, "a second left");
		// The expected radius falls in a straight line to the minimum of 5 as the time left runs
		// out. For example, from a radius of 40 with 6 s left, one second before the end it is 5 +
		// 35/6, about 10.83.
		float ring = 5 + (from - 5) * Storm.CurrentTime / time;
		Assert.InRange(Storm.CurrentRadius, ring - 0.5f, ring + 0.5f);
		Until(() => Text(UI + "Timer/TimerText") == "0:00", 10, "time up");
		Assert.Equal(5, Storm.CurrentRadius);
		// A ring of radius 5 has an x scale of 10.
		Assert.Equal(10, Go("Storm(Clone)/Ring").transform.localScale.x, 3);
		float left = Storm.CurrentTime;
		Run(0.5f);
		// After the end, the storm's time left no longer changes.
		Assert.Equal(left, Storm.CurrentTime);
	}

	[Fact]
	public void TheSnakesAliveAndTheRankShow_TopThreeTopTwoAndWinnerOverlaysPlay()
	{
		Named();
		Play(ais: 30);
		Run(1.1f);
		// 31 is the 30 AIs plus the player.
		Assert.Equal("SNAKES: 31", Text(UI + "PlayerRank"));
		// The label above the player shows its rank, which can be anywhere from 1 to 31.
		Assert.InRange(int.Parse(Text("Bob1/Label(Clone)/RunkText")), 1, 31);

		var ais = AIs.Select(a => a.GetComponent<OnlineAISnakeManager>()).ToList();
		// Killing all but the first two AIs leaves three snakes, counting the player.
		foreach (var ai in ais.Skip(2)) ai.OnAIDie();
		Run(0.6f);
		Assert.Equal("SNAKES: 3", Text(UI + "PlayerRank"));
		Assert.True(Shown(UI + "TopThree"));
		ais[1].OnAIDie();
		Run(0.6f);
		Assert.True(Shown(UI + "TopTwo"));
		ais[0].OnAIDie();
		Run(0.6f);
		Assert.True(Shown(UI + "Winner"));
		Assert.Equal("WINNER", Text(UI + "LeaveGamePopUp/ReasonText"));
		Assert.Equal("RANK #1", Text(UI + "LeaveGamePopUp/RankText"));
	}

	[Fact]
	public void TimeUpOpensThePopUpWithTheCoinsWon_BackInTheMenuTheyAreAddedAndTheMatchShown_ALeftMatchIsNot()
	{
		Named();
		int allDead = 0;
		// The handler counts every time the game reports all snakes dead. The last line of the
		// test expects no such report.
		GM.OnAllSnakesDie += () => allDead++;
		MatchTime(2);
		Play();
		// A 2 s match gets up to 6 s to reach the popup.
		Until(() => Shown(UI + "LeaveGamePopUp"), 6, "time up");
		Assert.Equal("0:00", Text(UI + "Timer/TimerText"));
		// The storm stops with the time.
		float left = Storm.CurrentTime;
		Run(0.5f);
		Assert.Equal(left, Storm.CurrentTime);
		// Alone in the arena: the first place.
		Assert.Equal("RANK #1", Text(UI + "LeaveGamePopUp/RankText"));
		// Alone in the arena, the player takes the first place and its 300 coins.
		Assert.Equal("+300", Text(UI + "LeaveGamePopUp/CoinsText"));
		Assert.Equal("ELIMINATIONS 0", Text(UI + "LeaveGamePopUp/EliminationsText"));
		int length = Player.SnakeInfo.length;

		Click(UI + "LeaveGamePopUp/MainMenuButton");
		Assert.False(Shown("Bob1"));
		// The profile started at 0, so the menu shows the 300 just won.
		Assert.Equal("300", Text(Menu + "CoinsText"));
		Assert.Equal("RANK: #1", Text(Menu + "HighScorePanel/RankText"));
		Assert.Equal("SCORE: " + length, Text(Menu + "HighScorePanel/ScoreText"));
		// Unlike a match won by every other snake dying (the badge test above), time running out
		// alone shows no winner badge.
		Assert.False(Shown(Menu + "HighScorePanel/WinnerBadge"));

		// A second match, left by EXIT: no last match shown, and its snakes, taken away, are not all dead for its check.
		Play();
		Click(UI + "LeaveMatchButton");
		Run(1);
		// The match left by the button is not shown as the last match.
		Assert.False(Shown(Menu + "HighScorePanel"));
		Assert.Equal(0, allDead);
	}

	[Fact]
	public void AISnakesAreNamedFromTheList_WanderInsideTheStorm_Run_AndDieInIt()
	{
		Named();
		Play(ais: 30);
		// The same name list the game reads, loaded straight from the output folder.
		var names = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources/AINames.json"))).Select(n => (string)n).ToList();
		var ais = AIs;
		// Every one of the 30 AIs has a different name taken from that list.
		Assert.Equal(30, ais.Select(a => a.SnakeID).Distinct().Count(a => names.Contains(a)));
		// The name label sits on the head's parent and shows the snake's id.
		Assert.All(ais, a => Assert.Equal(a.SnakeID, a.transform.parent.Find("Label(Clone)/NameText").GetComponent<Text>().text));

		var headings = ais.Select(a => a.transform.forward).ToList();
		bool ran = false;
		// 180 frames of play, watching for any AI that runs at least once. That is about six
		// seconds at the 30 fps the ping line reports.
		for (int i = 0; i < 180; i++) { EngineLoop.Step(); ran |= ais.Any(a => a.SnakeMovementState == SnakeController.MovementState.Running); }
		Assert.True(ran);
		// More than ten AIs have turned by over 10 degrees from their first heading.
		Assert.True(ais.Where((a, i) => Vector3.Angle(headings[i], a.transform.forward) > 10).Count() > 10);
		Assert.All(ais.Where(a => !a.IsDead), a => Assert.True(a.transform.position.magnitude < Storm.CurrentRadius));

		var ai = ais.First(a => !a.IsDead);
		var outward = ai.transform.position.normalized;
		// The AI is put 10 outside the storm, facing further out.
		Place(ai.transform, outward * (Storm.CurrentRadius + 10), outward);
		Run(1.8f);
		Assert.False(ai.IsDead);
		Run(0.4f);
		// It is still alive after 1.8 s outside but dead by 2.2 s.
		Assert.True(ai.IsDead);
	}

	[Fact]
	public void MiniMapFollowsTheStorm_ThePingLineShows()
	{
		Named();
		Play();
		Run(3);
		var map = Get<Camera>(UI + "MiniMapCamera");
		Assert.True(Storm.CurrentRadius < 80);
		// The minimap's size tracks the storm radius, at most 0.1 above it.
		Assert.InRange(map.orthographicSize, Storm.CurrentRadius, Storm.CurrentRadius + 0.1f);
		// The minimap image shows the very texture the minimap camera renders into.
		Assert.Same(map.targetTexture, Get<RawImage>(UI + "MiniMapImage").texture);
		Assert.Equal("Ping 0 none, FPS 33.3 ms (30 fps)", Text(UI + "Ping"));
		// The snake's marker follows its head above the arena.
		var head = Player.transform.position;
		// The marker keeps the head's x and z at a height of 2.
		Assert.Equal(new Vector3(head.x, 2, head.z), Go("Bob1/Head/MiniMapItem").transform.position);
	}

	[Fact]
	public void SaveDataIsReadAtStartAndWrittenOnQuitOrInTheBackground()
	{
		// The save names Ann and makes lava both the owned and the current skin.
		Start("{\"userName\":\"Ann\",\"currentSkinID\":\"skin_lava\",\"availableSkinsID\":[\"skin_lava\"]}");
		Click(Menu + "StoreButton");
		Assert.Equal("SKIN: LAVA  HELMET: NONE", Text("Canvas/Store/CurrentText"));
		Click("Canvas/Store/BackButton");
		Click(Menu + "NameButton");
		Assert.Equal("Ann", Get<InputField>("Canvas/UserName/NameInput").text);
		EngineLoop.Type(Go("Canvas/UserName/NameInput"), "Zed");
		Click("Canvas/UserName/OkButton");
		string file = Path.Combine(Dir, "SaveData.json");
		// Right after the rename the file still holds Ann, so a new name is not written on the
		// spot.
		Assert.Contains("Ann", File.ReadAllText(file));

		EngineLoop.Quit();
		var saved = JObject.Parse(File.ReadAllText(file));
		Assert.Equal("Zed", (string)saved["userName"]);
		// The quit wrote the owned skins along with the new name.
		Assert.Equal("skin_lava", (string)saved["availableSkinsID"][0]);
		Restart();
		Click(Menu + "NameButton");
		Assert.Equal("Zed", Get<InputField>("Canvas/UserName/NameInput").text);

		// Sent to the background, then killed there without a quit.
		EngineLoop.Type(Go("Canvas/UserName/NameInput"), "Kim");
		Click("Canvas/UserName/OkButton");
		// Pause(true) without Quit, then a restart: Kim must come back, so going to the background
		// wrote the save.
		EngineLoop.Pause(true);
		Restart();
		Click(Menu + "NameButton");
		Assert.Equal("Kim", Get<InputField>("Canvas/UserName/NameInput").text);
	}
}
