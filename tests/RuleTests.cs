// The rules the jobs rest on, related cases grouped: ranks, the purse, the save file, the chest, spawn points, the
// pools, the orb field, the loading bar, collisions, portals, the store's refusals and a lost connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gameplay;
using Newtonsoft.Json;
using Pooling;
using Snake.Multiplayer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static G;
using Object = UnityEngine.Object;

public class RuleTests
{
	static SnakeInfo Info(string id, int length, bool alive = true)
	{
		var info = new SnakeInfo(id, id, alive);
		info.SetLength(length);
		return info;
	}

	[Fact]
	public void MatchInfo_RanksTheLivingByLength_TheDeadKeepTheirRank_TopListsPutTheLivingFirst()
	{
		var match = new MatchInfo();
		Assert.Equal(0, match.GetAliveSnakesCount());
		Assert.Null(match.GetTopSnakesInfos());
		SnakeInfo dead = Info("dead", 10, false), b = Info("b", 8), c = Info("c", 5), d = Info("d", 8);
		dead.SetRunk(4);
		foreach (var info in new[] { dead, b, c, d }) match.AddInfos(info);

		match.UpdateInfos();
		Assert.Equal(new[] { 4, 1, 3, 2 }, new[] { dead.runk, b.runk, c.runk, d.runk });
		Assert.Equal(3, match.GetAliveSnakesCount());
		Assert.Same(dead, match.GetFirstSnakeInfo());
		// A snake's place is by length, the dead counted, not by when it was added.
		Assert.Equal(new[] { 2, 4, 3 }, new[] { b, c, d }.Select(match.GetSnakeRunk));

		// More living snakes than places: the living only, ranked among themselves.
		Assert.Equal(new[] { b, d }, match.GetTopSnakesInfos(2));
		// Otherwise the longest of all, the living first.
		Assert.Equal(new[] { b, d, dead }, match.GetTopSnakesInfos(3));
		Assert.Null(match.GetTopSnakesInfos(5));
	}

	[Fact]
	public void Economy_ThePurseNeverGoesBelowZero_CoinsInTransitionLandOnce_CoinsByPlaceStopAtTheLastPlace()
	{
		Named("{\"COIN$\": 100}");
		var economy = GM.EconomyManager;
		economy.DecreaseCoins(150);
		Assert.Equal(100, Coins);
		economy.DecreaseCoins(100);
		Assert.Equal(0, Coins);

		economy.AddCoinsForTransition(40);
		Assert.Equal(0, Coins);
		economy.AddCoins(0);
		economy.AddCoins(0);
		Assert.Equal(40, Coins);

		Assert.Equal(new[] { 25, 300, 200, 25, 25 }, new[] { 0, 1, 2, 10, 31 }.Select(economy.GetWonCoinsByPlace));
		economy.SetWonCoinsByPlace(0);
		economy.SetWonCoinsByPlace(2);
		Assert.Equal(225, economy.GetCoinsForTransition());

		// The purse is saved at once, not only on quit.
		Restart();
		Assert.Equal(40, Coins);
	}

	[Fact]
	public void SaveFile_IsCreatedEmptyWhenMissing_WrittenWholeWithoutAMark_ReadFromItsLastLine()
	{
		Start();
		string path = Path.Combine(Dir, "SaveData.json");
		File.Delete(path);
		var data = SaveGameManager.GetGameSavedData();
		Assert.Equal(0, new FileInfo(path).Length);
		Assert.Null(data.userName);
		Assert.Null(data.availableSkinsID);

		SaveGameManager.SaveGameData(new SaveGameManager.SaveData { userName = "Ann", availableSkinsID = new List<string> { "skin_lava" },
			mode = SaveGameManager.SaveData.PlayMode.LEFT_HANDED, playedGamesCount = 3 });
		data = SaveGameManager.GetGameSavedData();
		Assert.Equal(("Ann", "skin_lava", SaveGameManager.SaveData.PlayMode.LEFT_HANDED, 3), (data.userName, data.availableSkinsID.Single(), data.mode, data.playedGamesCount));

		SaveGameManager.SaveGameData(new SaveGameManager.SaveData { userName = "B" });
		var bytes = File.ReadAllBytes(path);
		Assert.Equal((byte)'{', bytes[0]);
		Assert.Equal("B", SaveGameManager.GetGameSavedData().userName);
		Assert.Null(SaveGameManager.GetGameSavedData().availableSkinsID);

		File.WriteAllText(path, "{\"userName\":\"old\"}\n" + JsonConvert.SerializeObject(new SaveGameManager.SaveData { userName = "new" }));
		Assert.Equal("new", SaveGameManager.GetGameSavedData().userName);
	}

	[Fact]
	public void Chest_OpensADayAfterItWasLastOpened_CountsDownTillThen_AndItsDayWrapsAfterTheSeventh()
	{
		Named("{\"CHE$TLastTime\": \"" + DateTime.Now.AddDays(-1).AddSeconds(-5).Ticks + "\", \"CHE$TLastIndex\": 6}");
		const string chest = Menu + "Chest/", days = Menu + "ChestPopUp/ChestItemParent";
		Click(chest + "ActioveChestButton");
		Assert.True(Enumerable.Range(0, 7).All(i => Kid(days, i, "CheckBox").activeSelf));
		Click(Menu + "ChestPopUp/ClaimButton");
		Assert.Equal(1000, Coins);
		Assert.Equal(0, PlayerPrefs.GetInt("CHE$TLastIndex"));

		// Not ready: the popup shows the days taken so far, and claiming adds nothing.
		Click(chest + "ActioveChestButton");
		Assert.True(Enumerable.Range(0, 7).All(i => !Kid(days, i, "CheckBox").activeSelf));
		Click(Menu + "ChestPopUp/ClaimButton");
		Assert.Equal(1000, Coins);
		Assert.Equal(0, PlayerPrefs.GetInt("CHE$TLastIndex"));

		PlayerPrefs.SetString("CHE$TLastTime", DateTime.Now.AddDays(-1).AddSeconds(90).Ticks.ToString());
		var controller = Get<ChestController>(Menu + "Chest");
		Assert.False(controller.CheckChest());
		Assert.Matches("^00:01:(29|30)$", Text(chest + "ChestText"));
		// With the menu open, the countdown turns to OPEN! when its day runs out.
		PlayerPrefs.SetString("CHE$TLastTime", DateTime.Now.AddDays(-1).AddSeconds(-1).Ticks.ToString());
		Run(1.1f);
		Assert.Equal("OPEN!", Text(chest + "ChestText"));
	}

	[Fact]
	public void SpawnPoints_AreGivenOnceEach_ThenRandomPlacesOffThem_TillTheyAreReset()
	{
		Named();
		var spawn = Get<SpawnManager>("GameManager/Spawn");
		var points = Go("GameManager/Spawn").GetComponentsInChildren<SpawnPoint>().Select(p => p.transform.position).ToList();
		var given = points.Select(_ => spawn.GetFreePositionSnake()).ToList();
		Assert.Equal(points.Count, given.Distinct().Count());
		Assert.All(given, p => Assert.Contains(p, points));

		var more = spawn.GetFreePositionSnake();
		Assert.DoesNotContain(more, points);
		Assert.True(more.y == 0 && more.x >= -200 && more.x < 200 && more.z >= -200 && more.z < 200);
		Assert.Null(spawn.GetFreePointSnake());

		spawn.ResetPoints();
		Assert.Contains(spawn.GetFreePositionSnake(), points);
		// The scene has no gun points.
		Assert.Equal(Vector3.zero, spawn.GetFreePositionGun());
		Assert.Null(spawn.GetFreePointGun());

		// In the room, the points drawn in turn follow one another.
		Click(Menu + "PlayOfflineButton");
		Assert.Equal(3, Enumerable.Range(0, 3).Select(_ => spawn.GetRandomPosition()).Distinct().Count());

		// In the seconds after they wake, the points check the area: one with a snake on it is taken, the others free.
		var spawnPoints = Go("GameManager/Spawn").GetComponentsInChildren<SpawnPoint>();
		var point = spawnPoints.First(p => p.isFree);
		var body = new GameObject("Body").AddComponent<SphereCollider>();
		body.gameObject.layer = LayerMask.NameToLayer("SnakeBody");
		body.transform.position = point.transform.position;
		Run(1.1f);
		Assert.Equal(new[] { point }, spawnPoints.Where(p => !p.isFree));
	}

	[Fact]
	public void Pools_TheObjectPoolCyclesItsRing_TheListPoolReusesTheFirstFree_TheLinkedListPoolGivesBackTheOldestReturned()
	{
		int made = 0;
		Func<object> make = () => { made++; return new object(); };
		var ring = new ObjectPool<object>(make, 3);
		var first = ring.GetInstance();
		ring.GetInstance();
		ring.GetInstance();
		Assert.Same(first, ring.GetInstance());
		Assert.Equal((3, 3), (made, ring.GetCount()));
		// Cleared, the ring makes its objects anew.
		ring.Clear();
		Assert.NotSame(first, ring.GetInstance());
		Assert.Equal((4, 3), (made, ring.GetCount()));

		var used = new HashSet<object>();
		var list = new ListPool<object>(make, 2, used.Contains, false);
		var a = list.GetInstance();
		used.Add(a);
		used.Add(list.GetInstance());
		Assert.Null(list.GetInstance());
		used.Remove(a);
		Assert.Same(a, list.GetInstance());
		var growing = new ListPool<object>(make, 1, used.Add, true);
		growing.GetInstance();
		growing.GetInstance();
		Assert.Equal(2, growing.GetCount());

		made = 0;
		var fifo = new LinkedListPool<object>(make);
		object p = fifo.GetInstance(), q = fifo.GetInstance();
		fifo.Consume(q);
		fifo.Consume(p);
		Assert.Equal(2, fifo.GetCount());
		Assert.Same(q, fifo.GetInstance());
		Assert.Same(p, fifo.GetInstance());
		fifo.Consume(p);
		fifo.Clear();
		Assert.NotSame(p, fifo.GetInstance());
		Assert.Equal(3, made);
	}

	/// <summary>An orb put on the field as a snake's (the scene's own call), found by its place.</summary>
	static OrbController Orb(float x, float z, bool snakes = false)
	{
		GM.OrbManager.AddOrb(x, z, GM.SkinManager.Skins.SkinConfigs[0], snakes);
		return Go("GameManager/Orbs").GetComponentsInChildren<OrbController>().Last(o => Flat(o.transform.position, new Vector3(x, 0, z)) < 1e-3f);
	}

	[Fact]
	public void Orbs_OutsideTheRingAreSwept_TheOnesInsideStay_ARemovedOrbGoesBackToThePool_AReusedOrbCountsAsItsNewSetup_AClientThatDidNotGenerateTheFieldTracksIt()
	{
		Named();
		MatchTime(1);
		// Before this client generates the field (a non-master never does), the master's calls put orbs on it and take
		// them off: in the room before the first match, and before the next.
		void BeforeTheField()
		{
			Click(Menu + "PlayOfflineButton");
			var early = Orb(5, 5);
			GM.OrbManager.DeleteOrb(early);
			Assert.False(early.gameObject.activeSelf);
			Click("Canvas/Waiting/CancelButton");
		}
		BeforeTheField();
		Play();
		Until(() => Storm.CurrentRadius == 5, 5, "the ring at its minimum");
		OrbController inside = Orb(3, 0), near = Orb(7, 0), next = Orb(0, 7), far = Orb(0, 30);
		// One sweep (every 0.5 s) takes them all, the two side by side in one layer too; a swept orb may be on the
		// field again elsewhere, taken from the pool.
		bool Stays(OrbController orb, Vector3 at) => orb.gameObject.activeSelf && Flat(orb.transform.position, at) < 1e-3f;
		Until(() => !Stays(near, new Vector3(7, 0, 0)) || !Stays(next, new Vector3(0, 0, 7)), 1, "a sweep");
		Assert.False(Stays(near, new Vector3(7, 0, 0)) || Stays(next, new Vector3(0, 0, 7)), "an orb 2 units outside the ring stays");
		Assert.False(Stays(far, new Vector3(0, 0, 30)), "an orb 25 units outside the ring stays");
		Assert.True(inside.gameObject.activeSelf);

		var pool = GM.PoolManager.Orb;
		int idle = pool.GetCount();
		GM.OrbManager.DeleteOrb(inside);
		Assert.False(inside.gameObject.activeSelf);
		Assert.Equal(idle + 1, pool.GetCount());

		// A snake's orb counts four; taken again from the pool for the field, it counts one.
		var dropped = Orb(2, 2, true);
		Assert.Equal(4, dropped.Factor);
		pool.Clear();
		GM.OrbManager.DeleteOrb(dropped);
		Assert.Same(dropped, Orb(1, 1));
		Assert.Equal(1, dropped.Factor);

		// The scene-object spawner (not in this scene) puts its count of orbs in the room, the orb prefab in Resources.
		var prefab = (OrbController)Private(GM.OrbManager, "orb");
		EngineLoop.AddResource(prefab.name, prefab.gameObject);
		var spawner = new GameObject("OrbsRandom").AddComponent<OrbsRandomGeneration>();
		SetPrivate(spawner, "orb", prefab);
		SetPrivate(spawner, "count", 3f);
		spawner.Replay();
		Assert.Equal(3, spawner.GetComponentsInChildren<OrbController>().Length);

		Until(() => Shown(UI + "LeaveGamePopUp"), 5, "time up");
		Click(UI + "LeaveGamePopUp/MainMenuButton");
		BeforeTheField();
	}

	[Fact]
	public void LoadingIndicator_FillsOverItsTime_IgnoresASecondStart_IsFilledOrEmptiedAtOnce()
	{
		Named();
		Play();
		const string button = UI + "ButtonsPanel/RightSideHolder/PortalButton";
		var bar = Get<LoadingIndicator>(button);
		var image = Get<Image>(button);
		int completed = 0;
		bar.OnComplete += () => completed++;
		bar.ResetIndicator();
		Assert.Equal((false, 0f), (bar.IsLoaded, image.fillAmount));
		bar.SetAsFull();
		Assert.Equal((true, 1f, 0), (bar.IsLoaded, image.fillAmount, completed));

		bar.StartLoading(2);
		bar.StartLoading(10);
		Run(1);
		Assert.InRange(image.fillAmount, 0.45f, 0.55f);
		Assert.False(bar.IsLoaded);
		Run(1.1f);
		Assert.True(bar.IsLoaded && image.fillAmount >= 1);
		Run(1);
		Assert.Equal(1, completed);
	}

	[Fact]
	public void Collisions_BoostingStopsAtTheStartLength_OwnBodyIsHarmless_HeadOnTheSnakeHitFirstDies_TheStormKillsAfterItsTime()
	{
		Named();
		Play(ais: 2);
		var snake = Player;
		var head = snake.transform;

		// Boosting drops the tail only above the start length, then the snake walks.
		Until(() => snake.SnakeBodyPart.Count > 11, 10, "some growth");
		snake.SetMovementState(SnakeController.MovementState.Running);
		for (int i = 0; i < 60 * snake.SnakeBodyPart.Count; i++) snake.MoveForward();
		Assert.Equal(10, snake.SnakeBodyPart.Count);
		Assert.Equal(SnakeController.MovementState.Walking, snake.SnakeMovementState);
		var from = head.position;
		snake.SetMovementState(SnakeController.MovementState.Running);
		snake.MoveForward();
		Assert.Equal(GM.Configs.snakeSpeed * Time.deltaTime, (head.position - from).magnitude, 3);

		head.position = snake.SnakeBodyPart[7].transform.position;
		EngineLoop.Step();
		Assert.False(snake.IsDead);

		// Head-on, the snake hit first dies and the other, still living, is credited.
		var ais = AIs;
		ais[0].transform.position = ais[1].transform.position;
		EngineLoop.Step();
		var dead = ais.Single(a => a.IsDead);
		var survivor = ais.Single(a => !a.IsDead);
		Assert.Equal((0, 1), (dead.SnakeInfo.eliminationsCount, survivor.SnakeInfo.eliminationsCount));

		// In the storm for less than its time, then out: alive. In it for longer: dead, nobody credited.
		var outward = new Vector3(head.position.x, 0, head.position.z).normalized;
		Place(head, outward * (Storm.CurrentRadius + 5), outward);
		Run(1.5f);
		Place(head, outward * (Storm.CurrentRadius - 30), -outward);
		Run(1);
		Assert.False(snake.IsDead);
		Place(head, outward * (Storm.CurrentRadius + 5), outward);
		Run(1.9f);
		Assert.False(snake.IsDead);
		Run(0.2f);
		Assert.True(snake.IsDead);
		Assert.Equal("CAUGHT BY THE STORM", Text(UI + "DeadReasonPanel/DeadReasonText"));
		Assert.Equal(1, survivor.SnakeInfo.eliminationsCount);

		// Replayed, the snake dies again through the whole teardown.
		Until(() => !snake.gameObject.activeSelf, 3, "the teardown");
		Get<InputManager>("Bob1/SnakeUI").Replay();
		Assert.False(snake.IsDead);
		snake.OnTrigger("Wall");
		Until(() => !snake.gameObject.activeSelf, 3, "the second teardown");
	}

	[Fact]
	public void PortalGun_AimsStraightAhead_AheadOfASnakeInTheWay_OrBackFromTheStormWall_AndACancelledShotPlacesNothing()
	{
		Named();
		Play(ais: 1);
		var head = Player.transform;
		var ai = AIs[0];
		const string button = UI + "ButtonsPanel/RightSideHolder/PortalButton";
		var marker = GameObject.Find("Bob1").transform.Find("PortalOUT");
		void Aim(Vector3 expected)
		{
			EngineLoop.PointerDown(Go(button));
			Assert.True(Flat(marker.position, expected) < 1e-3f, "the exit at " + marker.position + ", not " + expected);
			EngineLoop.PointerExit(Go(button));
			Up(button);
			Assert.False(marker.gameObject.activeSelf);
		}

		Aim(head.position + head.forward * 10);
		Place(ai.transform, head.position + head.forward * 6, Vector3.right);
		Aim(ai.transform.position + ai.transform.forward * 2);

		var outward = new Vector3(head.position.x, 0, head.position.z).normalized;
		Place(head, outward * (Storm.CurrentRadius - 5), outward);
		Aim(outward * Storm.CurrentRadius - (head.forward - head.right / 2).normalized * 15);
		Assert.Empty(Object.FindObjectsOfType<Portal>());
		// The pointer comes back onto the button to press it: the shot is no longer cancelled.
		Down(button);
		Run(0.3f);
		Up(button);
		Assert.NotEmpty(Object.FindObjectsOfType<Portal>());
	}

	[Fact]
	public void Portals_TheAIsPairTakesItThrough_APairOpensOnlyToItsOwnSnake_BlocksTheGunWhileUp_ClosesUnusedAfterItsTime()
	{
		Named();
		Play(ais: 1);
		var snake = Player;
		var gun = snake.GetComponent<PortalGun>();
		var ai = AIs[0];
		var aiHead = ai.transform;
		var exit = aiHead.position + aiHead.forward * 10;
		ai.GetComponent<PortalGun>().SetPortalsOnPointsForAI();
		Run(0.1f);
		Assert.True(ai.IsSnakeInPortal);
		Assert.True(Flat(aiHead.position, exit) < 1);
		// The player taken across the arena from the AI, out of its way, while a pair is up.
		void Across(Vector3 from) { var at = -new Vector3(from.x, 0, from.z).normalized * 40; Place(snake.transform, at, Vector3.Cross(Vector3.up, at)); }
		Across(exit);
		Until(() => Object.FindObjectsOfType<Portal>().Length == 0, 5, "the AI's pair closed");

		// The player's pair placed, the snake taken aside and the AI put into its entry instead.
		const string button = UI + "ButtonsPanel/RightSideHolder/PortalButton";
		Down(button);
		EngineLoop.PointerUp(Go(button));
		Place(aiHead, snake.transform.position + snake.transform.forward, snake.transform.forward);
		Across(aiHead.position);
		EngineLoop.Step();
		Assert.False(snake.IsSnakeInPortal || ai.IsSnakeInPortal);
		Assert.Equal(2, Object.FindObjectsOfType<Portal>().Length);
		Assert.False(gun.IsCanShot);
		Run(4.5f);
		Assert.Equal(2, Object.FindObjectsOfType<Portal>().Length);
		Run(0.6f);
		Assert.Empty(Object.FindObjectsOfType<Portal>());
		Assert.True(gun.IsCanShot);
	}

	[Fact]
	public void Store_RefusesAShortPurseAndSelectingWhatIsNotOwned_AnOwnedItemCostsNothingAgain()
	{
		Named("{\"COIN$\": 100}");
		Click(Menu + "StoreButton");
		const string skins = "Canvas/Store/SkinsParent", helmets = "Canvas/Store/HelmetsParent", popup = "Canvas/PopUp/PopUpObject/";
		Click(Kid(skins, 3, "BuyButton"));
		Assert.Equal("NOT ENOUGH COINS", Text(popup + "TitleText"));
		Assert.Equal("You need 400 coins.", Text(popup + "MessageText"));
		Assert.Equal(100, Coins);
		Click(popup + "NoButton");
		Assert.False(Shown(popup));

		Click(Kid(skins, 3));
		Assert.False(Kid(skins, 3, "SelectedImage").activeSelf);
		Assert.Equal("SKIN: GREEN  HELMET: NONE", Text("Canvas/Store/CurrentText"));

		Click(Kid(skins, 3, "BuyButton"));
		Click(popup + "YesButton");
		Assert.True(Shown("Canvas/CoinsStore") && !Shown("Canvas/Store"));
		Click("Canvas/CoinsStore/BackButton");

		Click(Kid(helmets, 1, "BuyButton"));
		Click(Kid(helmets, 1, "BuyButton"));
		Assert.Equal(75, Coins);
		Click(Kid(skins, 1));
		Assert.Equal("SKIN: OCEAN  HELMET: CAP", Text("Canvas/Store/CurrentText"));
	}

	[Fact]
	public void LostConnection_TheLostRoomsObjectsGoWithANewMatch_ADropInTheCountdownCancelsTheOnlineGame()
	{
		Named();
		Play(online: true);
		PhotonNetwork.DropConnection();
		EngineLoop.Step();
		Click(UI + "ConnectionFailedPopup/ExitButton");
		Click(UI + "LeaveMatchButton");
		Until(() => Shown(Menu + "PlayOnlineButton"), 2, "the menu");
		Play(online: true);
		Assert.Single(Object.FindObjectsOfType<StormManager>());
		Until(() => Text(UI + "Timer/TimerText") != "", 3, "the timer");
		Assert.Equal("1:30", Text(UI + "Timer/TimerText"));
		Click(UI + "LeaveMatchButton");
		Until(() => Shown(Menu + "PlayOnlineButton"), 2, "the menu");

		Click(Menu + "PlayOnlineButton");
		Until(() => Shown("Canvas/Waiting/TimerPanel"), 3, "the countdown");
		PhotonNetwork.DropConnection();
		Assert.Contains("Cancle Online game.", Log.ToString());
		Click("Canvas/Waiting/CancelButton");
		Play(online: true);
	}
}
