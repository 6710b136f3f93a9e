// The Unity scene of the game, built in code: the managers, the menu canvas with its views and popups, and the
// prefabs (registered as resources under the names that PhotonNetwork.Instantiate is given). Wire fills the fields
// as the inspector holds them; the art is blank.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using GamePlay.Portal;
using Newtonsoft.Json.Linq;
using Pooling;
using Snake;
using Snake.AI;
using Snake.GUI.Effects;
using Snake.Managers;
using Snake.Multiplayer;
using Snake.Setting;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Scene builds every object of the game in code. Build makes the prefabs first, registers four of
/// them as resources and wires each prefab, then builds the scene roots and wires those together.
/// Fields are set by name through Set, or filled by Wire.
/// </summary>
public static class Scene
{
	/// <summary>
	/// Each layer index is looked up once by name. Mask turns these indices into bit masks for the
	/// LayerMask fields set below.
	/// </summary>
	static readonly int PlayerLayer = LayerMask.NameToLayer("Player"), BodyLayer = LayerMask.NameToLayer("SnakeBody"),
		OrbLayer = LayerMask.NameToLayer("Orb"), StormLayer = LayerMask.NameToLayer("Storm");
	/// <summary>
	/// Holds the parsed Scene resource, keyed by component type name and then by field name. Build
	/// sets it first, and Wire reads it, so Wire can only run after that.
	/// </summary>
	static JObject values;

	/// <summary>
	/// Build is never called directly; EngineLoop.LoadScene receives it and calls it.
	/// </summary>
	public static void Load() => EngineLoop.LoadScene(Build);

	static void Build()
	{
		// This has to come before any Wire call, because Wire looks every field up in values.
		values = JObject.Parse(Resources.Load<TextAsset>("Scene").text);

		// Prefabs
		var body = Prefab("BodyPart", typeof(SnakeBody), typeof(SphereCollider));
		// Prefab has already added the SphereCollider, so Tag can make it a trigger; calling Tag
		// before the collider exists would leave it solid.
		Tag(body, "SnakeBody", BodyLayer);
		Sprite(body.transform, "Body");
		var orb = Orb("Orb", typeof(OrbController));
		var ultraOrb = Orb("UltraOrb", typeof(UltraOrbController), typeof(SyncObject), typeof(PhotonView));
		var portalIn = Portal("PortalIn");
		var portalOut = Portal("PortalOut");
		var label = Prefab("Label", typeof(SnakeInfoDisplay));
		Text(label.transform, "NameText");
		Text(label.transform, "RunkText");

		var storm = Prefab("Storm", typeof(PhotonView), typeof(StormManager));
		var ring = Go(storm.transform, "Ring", typeof(MeshCollider));
		Tag(ring, "DeadZone", StormLayer);
		ring.transform.localScale = new Vector3(160, 1, 160);
		Go(storm.transform, "Particles", typeof(ParticleSystem));
		// Set assigns private fields by name through reflection. Here it hands StormManager the
		// scaled ring, so Wire never has to guess this field by name.
		Set(storm.GetComponent<StormManager>(), "stormCircle", ring.transform);

		var player = Prefab("SnakePlayer", typeof(PhotonView), typeof(SnakeManager), typeof(SyncPortals));
		var head = Head(player.transform, typeof(SnakePlayer), typeof(BleedBehavior));
		// The head's SnakePlayer starts disabled in the prefab.
		head.GetComponent<SnakePlayer>().enabled = false;
		Set(head.GetComponent<BleedBehavior>(), "headSprite", head.transform.Find("Sprite").GetComponent<SpriteRenderer>());
		Go(player.transform, "PortalIN").SetActive(false);
		Go(player.transform, "PortalOUT").SetActive(false);
		var camera = Go(player.transform, "SnakeCamera", typeof(Camera), typeof(SnakeCamera));
		camera.transform.localPosition = new Vector3(0, 30, 0);
		camera.SetActive(false);
		// m_Target is set explicitly here, so Wire, which only fills fields that are still unset,
		// leaves it alone.
		Set(camera.GetComponent<SnakeCamera>(), "m_Target", head.transform);
		MatchUI(player.transform);

		// With a null parent, Head makes the "AISnake" prefab itself, so the AI's root object is
		// its head and carries all the extra components listed.
		var ai = Head(null, typeof(PhotonView), typeof(OnlineAISnakeManager), typeof(SyncPortals), typeof(SyncPosition),
			typeof(NetworkCollision), typeof(SnakeAI_Galdenex.Player), typeof(AIGameplayMechanics), typeof(SnakeAnimationBehaviour));
		Go(ai.transform, "EyesSpineAnimation", typeof(SkeletonAnimation));
		Go(ai.transform, "MouthSpineAnimation", typeof(SkeletonAnimation));
		// Each of the three components gets the AI root itself as its snakeObject.
		foreach (var c in new Component[] { ai.GetComponent<OnlineAISnakeManager>(), ai.GetComponent<SyncPosition>(), ai.GetComponent<NetworkCollision>() })
			Set(c, "snakeObject", ai);
		// snakes combines the Player and SnakeBody bits. Obstacles add the Storm bit on top of
		// that.
		int snakes = Mask(PlayerLayer, BodyLayer);
		Set(ai.GetComponent<AIGameplayMechanics>(), "snakeLayers", (LayerMask)snakes, "obstacles", (LayerMask)(snakes | Mask(StormLayer)),
			"runningObstacles", (LayerMask)(snakes | Mask(StormLayer)));

		var bodyPart = Prefab("AnimatedBodyPart", typeof(AnimatedBodyPart), typeof(Image));
		var animatedSnake = AnimatedSnake(null, bodyPart);
		var skinItem = StoreItem("SkinItem", typeof(SkinStoreItem));
		AnimatedSnake(skinItem.transform, bodyPart);
		var helmetItem = StoreItem("HelmetItem", typeof(HelmetStoreItem));
		var coinsItem = StoreItem("CoinsItem", typeof(CoinsStoreItem));
		Text(coinsItem.transform, "CoinsCount");
		var chestDay = Prefab("ChestDay", typeof(DailyChestItem));
		Text(chestDay.transform, "Day");
		Text(chestDay.transform, "Coins");
		Text(Go(chestDay.transform, "CheckBox").transform, "Text", "CLAIMED");

		// head is a child of the player prefab, while ai is a prefab root. Head gave both of them
		// a SnakeController and a PortalGun, so they share the same label, orb mask and portal
		// prefabs.
		foreach (var p in new[] { head, ai })
		{
			Set(p.GetComponent<SnakeController>(), "infoDisplayPrefab", label.GetComponent<SnakeInfoDisplay>(), "orbsLayar", (LayerMask)Mask(OrbLayer));
			Set(p.GetComponent<PortalGun>(), "portalPrefabIN", portalIn.GetComponent<Portal>(), "portalPrefabOUT", portalOut.GetComponent<Portal>(),
				"shotMask", (LayerMask)Mask(PlayerLayer, StormLayer));
		}
		// Only these four are registered as resources, each under its own object name
		// (SnakePlayer, AISnake, Storm, UltraOrb).
		foreach (var p in new[] { player, ai, storm, ultraOrb }) EngineLoop.AddResource(p.name, p);
		// Each prefab is wired on its own, so Fill's name and only-one-of-its-type fallbacks
		// search within that prefab. The head is covered through player. Values from the Scene
		// resource override even the fields Set already assigned.
		foreach (var p in new[] { body, orb, ultraOrb, portalIn, portalOut, label, storm, player, ai, bodyPart, animatedSnake, skinItem, helmetItem, coinsItem, chestDay })
			Wire(p);

		// The scene
		var gm = Go(null, "GameManager", typeof(GameManager), typeof(PoolManager), typeof(EconomyManager), typeof(SkinManager),
			typeof(AudioManager), typeof(AudioSource), typeof(IAPController));
		var network = Go(gm.transform, "Network", typeof(NetworkManager)).GetComponent<NetworkManager>();
		var orbs = Go(gm.transform, "Orbs", typeof(PhotonView), typeof(OrbsNetworkManager));
		Go(gm.transform, "PortalGuns", typeof(PhotonView), typeof(PortalGunsGenerator));
		var aiManager = Go(gm.transform, "AI", typeof(PhotonView), typeof(AIManager));
		var spawn = Go(gm.transform, "Spawn", typeof(PhotonView), typeof(SpawnManager));
		var ui = Go(gm.transform, "UI", typeof(GameUIManager)).GetComponent<GameUIManager>();
		var points = new List<SpawnPoint>();
		// Forty spawn points lie on a spiral: angle i·2.4 radians, radius 12+1.2i. For example,
		// i=0 gives (12,0,0) and i=39 gives radius 58.8.
		for (int i = 0; i < 40; i++)
		{
			float a = i * 2.4f, r = 12 + i * 1.2f;
			var point = Go(spawn.transform, "SpawnPoint", typeof(SpawnPoint)).GetComponent<SpawnPoint>();
			point.transform.position = new Vector3(Mathf.Cos(a) * r, 0, Mathf.Sin(a) * r);
			Set(point, "layer", (LayerMask)snakes, "stormLayer", (LayerMask)Mask(StormLayer));
			points.Add(point);
		}
		Set(spawn.GetComponent<SpawnManager>(), "snakeSpawnPoints", points);
		Set(gm.GetComponent<PoolManager>(), "m_OrbPrototype", orb.GetComponent<OrbController>(), "m_BodyPartPrototype", body.GetComponent<SnakeBody>());
		Set(orbs.GetComponent<OrbsNetworkManager>(), "orb", orb.GetComponent<OrbController>(), "ultraOrb", ultraOrb.GetComponent<UltraOrbController>());
		// The AI manager's AIObjects array holds only the AI prefab's SnakeController.
		Set(aiManager.GetComponent<AIManager>(), "AIObjects", new[] { ai.GetComponent<SnakeController>() });
		Set(network, "snakePlayer", player, "storm", storm.GetComponent<StormManager>());
		Set(gm.GetComponent<GameManager>(), "stormManager", storm.GetComponent<StormManager>());
		var skins = gm.GetComponent<SkinManager>();
		// The defaults are the first entries of the config lists loaded from Resources. An empty
		// list throws here, which stops Build.
		Set(skins, "defaultBody", Resources.Load<SkinStoreConfig>("SkinStoreConfig").SkinConfigs[0],
			"defaultHelmet", Resources.Load<HelmetStoreConfig>("HelmetStoreConfig").HelmetConfigs[0]);

		var uiCamera = Go(null, "GameUICamera", typeof(Camera));
		var canvas = Go(null, "Canvas", typeof(ViewsManager)).transform;
		Set(ui, "gameUiCamera", uiCamera.GetComponent<Camera>(), "gameUICanvas", canvas.gameObject);

		var name = View<UserNameViewController>(canvas, "UserName");
		// C# evaluates the left side (Go) before the right side, so NameInput already exists when
		// Find looks for it to add its "Text" child.
		Go(name.transform, "NameInput", typeof(InputField)).GetComponent<InputField>().textComponent = Text(name.transform.Find("NameInput"), "Text");
		Text(name.transform, "HintText");
		// The Call component added by Button invokes ConfirmName on the name view when the button
		// is clicked.
		Button(name.transform, "OkButton", "OK", name, "ConfirmName");

		var menu = View<MainMenuViewController>(canvas, "MainMenu");
		Text(menu.transform, "CoinsText");
		// The last-match panel starts hidden, together with all its texts.
		var last = Go(menu.transform, "HighScorePanel");
		last.SetActive(false);
		Text(last.transform, "Title", "LAST MATCH");
		Text(last.transform, "ScoreText");
		Text(last.transform, "RankText");
		Text(Go(last.transform, "WinnerBadge").transform, "Text", "WINNER");
		Button(menu.transform, "PlayOnlineButton", "PLAY ONLINE", menu, "PlayOnline");
		Button(menu.transform, "PlayOfflineButton", "PLAY OFFLINE", menu, "PlayOffline");
		Button(menu.transform, "StoreButton", "STORE", ui, "OpenStore");
		Button(menu.transform, "CoinsStoreButton", "+ COINS", ui, "OpenCoinsStore");
		Button(menu.transform, "SettingsButton", "SETTINGS", ui, "OpenSettingsView");
		Button(menu.transform, "NameButton", "CHANGE NAME", ui, "OpenUserNameView");
		var chest = Go(menu.transform, "Chest", typeof(ChestController), typeof(SkeletonGraphic)).GetComponent<ChestController>();
		// No target is given, so no Call is added; the button's click handler is left to whatever
		// the chest controller sets up.
		Button(chest.transform, "ActioveChestButton", "DAILY CHEST");
		Text(chest.transform, "ChestText");
		var chestPopUp = Go(menu.transform, "ChestPopUp", typeof(DailyChestPopUpController));
		chestPopUp.SetActive(false);
		Text(chestPopUp.transform, "Title", "DAILY CHEST");
		Go(chestPopUp.transform, "ChestItemParent");
		Button(chestPopUp.transform, "ClaimButton", "CLAIM");
		Set(chestPopUp.GetComponent<DailyChestPopUpController>(), "chestItemPrefab", chestDay.GetComponent<DailyChestItem>());

		var settings = View<SettingsViewController>(canvas, "Settings");
		Text(settings.transform, "SoundText");
		Text(settings.transform, "HandText");
		Button(settings.transform, "SoundButton", "SOUND ON/OFF", settings, "SwitchSound");
		Button(settings.transform, "HandButton", "LEFT/RIGHT HAND", settings, "SwitchHand");
		Button(settings.transform, "BackButton", "BACK", ui, "BackToPreviousView");

		var store = View<StoreViewController>(canvas, "Store");
		Text(store.transform, "CoinsText");
		Text(store.transform, "CurrentText");
		Go(store.transform, "SkinsParent");
		Go(store.transform, "HelmetsParent");
		Button(store.transform, "CoinsStoreButton", "+ COINS", ui, "OpenCoinsStore");
		Button(store.transform, "BackButton", "BACK", ui, "BackToPreviousView");
		Set(store, "skinItemPrefab", skinItem.GetComponent<SkinStoreItem>(), "helmetItemPrefab", helmetItem.GetComponent<HelmetStoreItem>());

		var coinsStore = View<CoinsStoreViewController>(canvas, "CoinsStore");
		Text(coinsStore.transform, "CoinsText");
		Go(coinsStore.transform, "ItemsParent");
		Button(coinsStore.transform, "RestoreButton", "RESTORE PURCHASES", coinsStore, "RestorePurchases");
		Button(coinsStore.transform, "BackButton", "BACK", ui, "BackToPreviousView");
		Set(coinsStore, "itemPrefab", coinsItem.GetComponent<CoinsStoreItem>());

		// The waiting view also gets a PhotonView, passed through View's extra types.
		var waiting = View<WaitingViewController>(canvas, "Waiting", typeof(PhotonView));
		var timerPanel = Go(waiting.transform, "TimerPanel");
		timerPanel.SetActive(false);
		Text(timerPanel.transform, "Timer");
		Go(timerPanel.transform, "TimerAnimation", typeof(SkeletonGraphic));
		var overlay = Go(waiting.transform, "SnakeHolesTextOverlay", typeof(SkeletonGraphic));
		Text(overlay.transform, "Text", "GO!");
		overlay.SetActive(false);
		Text(waiting.transform, "PlayerCount");
		Button(waiting.transform, "CancelButton", "CANCEL");
		Go(waiting.transform, "AnimatedSnakeParent");
		Set(waiting, "animatedSnakePrefab", animatedSnake.GetComponent<AnimatedSnake>());

		// PopUp is made with Go rather than View, so it stays active; only its inner panel is
		// hidden.
		var popUp = Go(canvas, "PopUp", typeof(PopUpController)).transform;
		var panel = Go(popUp, "PopUpObject");
		panel.SetActive(false);
		Text(panel.transform, "TitleText");
		Text(panel.transform, "MessageText");
		// With a null text no "Text" child is made, so the label is added separately under the
		// name YesButtonText.
		Text(Button(panel.transform, "YesButton", null).transform, "YesButtonText");
		Text(Button(panel.transform, "NoButton", null).transform, "NoButtonText");
		// The three scene roots are wired in one call, so references between GameManager, the UI
		// camera and the canvas resolve across all of them.
		Wire(gm, uiCamera, canvas.gameObject);
	}

	// The player's and the AI's snake head: the snake's own sprite, eyes, helmet, portal gun and minimap marker.
	static GameObject Head(Transform parent, params Type[] more)
	{
		// A null parent makes a prefab root named AISnake; otherwise the head is a "Head" child of
		// the given parent.
		var head = parent == null ? Prefab("AISnake") : Go(parent, "Head");
		// The base components go on first and the caller's extra types after them.
		foreach (var t in new[] { typeof(SphereCollider), typeof(Rigidbody), typeof(SnakeController), typeof(PortalGun) }.Concat(more))
			head.AddComponent(t);
		Tag(head, "Player", PlayerLayer);
		Sprite(head.transform, "Sprite");
		// These children are empty objects that only carry a name and a transform.
		foreach (var n in new[] { "PupilLeft", "PupilLeftPivot", "PupilRight", "PupilRightPivot", "GunParticle" }) Go(head.transform, n);
		Sprite(head.transform, "HelmetSprite");
		Set(Go(head.transform, "MiniMapItem", typeof(MeshRenderer), typeof(MiniMapItem)).GetComponent<MiniMapItem>(), "targetTransform", head.transform);
		return head;
	}

	// The match screen of the player's snake, shown only to its owner.
	static void MatchUI(Transform player)
	{
		// The whole match UI starts inactive, with its InputManager and MiniMapFocus on the same
		// object.
		var ui = Go(player, "SnakeUI", typeof(SnakeUIManager), typeof(InputManager), typeof(MiniMapFocus));
		ui.SetActive(false);
		var t = ui.transform;
		var manager = ui.GetComponent<SnakeUIManager>();
		Text(t, "LengthText");
		Text(t, "PlayerRank");
		Text(Go(t, "Timer", typeof(GameTimer)).transform, "TimerText");
		// The Ping text object also carries the PingDisplay component.
		Text(t, "Ping").gameObject.AddComponent<PingDisplay>();
		Go(t, "MiniMapImage", typeof(RawImage));
		Go(t, "MiniMapCamera", typeof(Camera));
		Go(t, "TouchArea", typeof(OneHandController));
		Button(t, "LeaveMatchButton", "EXIT", manager, "LeavGame");
		var buttons = Go(t, "ButtonsPanel").transform;
		Text(Go(Go(buttons, "LeftSideHolder").transform, "Joystick", typeof(JoystickController), typeof(Image)).transform, "Text", "JOYSTICK");
		var right = Go(buttons, "RightSideHolder").transform;
		Text(Go(right, "RunButton", typeof(EventTrigger), typeof(Image)).transform, "Text", "RUN");
		var portal = Go(right, "PortalButton", typeof(EventTrigger), typeof(Image), typeof(LoadingIndicator));
		Text(portal.transform, "Text", "PORTAL");
		var reason = Go(t, "DeadReasonPanel");
		reason.SetActive(false);
		Text(reason.transform, "DeadReasonText");
		Text(t, "KillerNameText").gameObject.SetActive(false);
		// For each overlay, the key is the name with a lowercase first letter. For example,
		// "TopTwo" sets topTwoGameObject, topTwoAnimation, and the string field topTwo to
		// "topTwo".
		foreach (var n in new[] { "Winner", "TopTwo", "TopThree" })
		{
			var overlay = Go(t, n, typeof(SkeletonGraphic));
			Text(overlay.transform, "Text", n == "Winner" ? "WINNER!" : n == "TopTwo" ? "TOP 2!" : "TOP 3!");
			overlay.SetActive(false);
			string key = char.ToLower(n[0]) + n.Substring(1);
			Set(manager, key + "GameObject", overlay, key + "Animation", overlay.GetComponent<SkeletonGraphic>(), key, key);
		}
		var failed = Go(t, "ConnectionFailedPopup");
		failed.SetActive(false);
		Text(failed.transform, "Title", "CONNECTION LOST");
		Button(failed.transform, "ReconnectButton", "RECONNECT");
		Button(failed.transform, "ContinueOfflineButton", "CONTINUE OFFLINE");
		Button(failed.transform, "ExitButton", "EXIT");
		var leave = Go(t, "LeaveGamePopUp", typeof(LeaveGamePopUp));
		leave.SetActive(false);
		foreach (var n in new[] { "ReasonText", "RankText", "EliminationsText", "CoinsText" }) Text(leave.transform, n);
		Button(leave.transform, "DoubleCoinsButton", "DOUBLE COINS (VIDEO)");
		Button(leave.transform, "MainMenuButton", "MAIN MENU", manager, "GoToMainMenu");
		Button(leave.transform, "CloseButton", "KEEP WATCHING", manager, "CloseExitPopUp");
		// The InputManager gets the portal button's Image and the leave popup as its game-over
		// panel.
		Set(ui.GetComponent<InputManager>(), "portalButtonImage", portal.GetComponent<Image>(), "gameOverPanel", leave);
		Set(ui.GetComponent<MiniMapFocus>(), "snakeUI", manager);
	}

	static GameObject AnimatedSnake(Transform parent, GameObject bodyPart)
	{
		// A null parent makes the AnimatedSnake prefab; otherwise a "Snake" child under the
		// parent.
		var root = parent == null ? Prefab("AnimatedSnake", typeof(AnimatedSnake)) : Go(parent, "Snake", typeof(AnimatedSnake));
		var head = Go(root.transform, "Head", typeof(SnakeAnimatedMovement), typeof(Image));
		Go(head.transform, "Helmet", typeof(Image));
		Set(head.GetComponent<SnakeAnimatedMovement>(), "bodyPartPrefab", bodyPart.GetComponent<AnimatedBodyPart>());
		return root;
	}

	static GameObject StoreItem(string name, Type type)
	{
		var item = Prefab(name, type, typeof(Button), typeof(Image));
		Text(item.transform, "NameText");
		Go(item.transform, "ItemImage", typeof(Image));
		Go(item.transform, "NameImage", typeof(Image));
		Text(Go(item.transform, "SelectedImage", typeof(Image)).transform, "Text", "SELECTED");
		Text(Go(item.transform, "PricePanel").transform, "PriceText");
		Button(item.transform, "BuyButton", "BUY");
		// Prefab has added a Button to the item itself, so the item's own Call finds it in Awake
		// and invokes OnItemSelect on the item component.
		Set(item.AddComponent<Call>(), "target", item.GetComponent(type), "method", "OnItemSelect");
		return item;
	}

	static GameObject Orb(string name, params Type[] types)
	{
		// The SphereCollider is appended after the caller's types, and it exists before Tag makes
		// it a trigger.
		var orb = Prefab(name, types.Append(typeof(SphereCollider)).ToArray());
		Tag(orb, "Orb", OrbLayer);
		Sprite(orb.transform, "Sprite");
		return orb;
	}

	static GameObject Portal(string name)
	{
		var portal = Prefab(name, typeof(Portal), typeof(SphereCollider));
		// Portals get the Portal tag and layer 0.
		Tag(portal, "Portal", 0);
		Sprite(portal.transform, "Sprite");
		return portal;
	}

	static T View<T>(Transform canvas, string name, params Type[] more) where T : Component
	{
		// The view's own component comes first, then any extras. The view starts inactive until it
		// is opened.
		var view = Go(canvas, name, more.Prepend(typeof(T)).ToArray());
		view.SetActive(false);
		return view.GetComponent<T>();
	}

	static GameObject Prefab(string name, params Type[] types)
	{
		// EngineLoop supplies the prefab root, and the component types are added onto it in the
		// order given.
		var prefab = EngineLoop.NewPrefab(name);
		foreach (var t in types) prefab.AddComponent(t);
		return prefab;
	}

	static GameObject Go(Transform parent, string name, params Type[] types)
	{
		var go = new GameObject(name);
		// worldPositionStays is false, so the new object keeps its local position under the
		// parent.
		if (parent != null) go.transform.SetParent(parent, false);
		foreach (var t in types) go.AddComponent(t);
		return go;
	}

	static Text Text(Transform parent, string name, string text = "")
	{
		// The text defaults to empty, and Program's show skips empty texts until the game fills
		// them.
		var label = Go(parent, name, typeof(Text)).GetComponent<Text>();
		label.text = text;
		return label;
	}

	static SpriteRenderer Sprite(Transform parent, string name) => Go(parent, name, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();

	// A button with its label; the onClick call the scene holds (target and method), if any.
	static Button Button(Transform parent, string name, string text, Object target = null, string method = null)
	{
		var button = Go(parent, name, typeof(Button), typeof(Image));
		if (text != null) Text(button.transform, "Text", text);
		// The Call stores the target and method and adds the click listener itself when it wakes.
		if (target != null) Set(button.gameObject.AddComponent<Call>(), "target", target, "method", method);
		return button.GetComponent<Button>();
	}

	static void Tag(GameObject go, string tag, int layer)
	{
		go.tag = tag;
		go.layer = layer;
		// Colliders on tagged objects become triggers; a MeshCollider is made a trigger as well.
		if (go.GetComponent<SphereCollider>() is SphereCollider c) c.isTrigger = true;
		if (go.GetComponent<MeshCollider>() is MeshCollider m) m.isTrigger = true;
	}

	/// <summary>
	/// Each layer sets its own bit. For example, layers 8 and 9 give 256|512 = 768.
	/// </summary>
	static int Mask(params int[] layers) => layers.Aggregate(0, (m, l) => m | 1 << l);

	static void Set(object target, params object[] pairs)
	{
		// pairs alternates field name and value and is read two at a time, using the target's
		// runtime type.
		for (int i = 0; i < pairs.Length; i += 2) Field(target.GetType(), (string)pairs[i]).SetValue(target, pairs[i + 1]);
	}

	static FieldInfo Field(Type type, string name)
	{
		// DeclaredOnly together with the base-type walk is what finds private fields declared on
		// base classes, which a plain lookup on the derived type doesn't return.
		for (var t = type; t != null; t = t.BaseType)
			if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
		// A name that no class in the chain declares stops Build with this exception.
		throw new MissingFieldException(type.Name, name);
	}

	// What the inspector holds for the game's components of these hierarchies: the scene values of Resources/Scene.json
	// by component type, then each unset serialized reference: the object named like the field (nearest first), or
	// the component on the same object, or the only one of its type; a ScriptableObject from Resources by its type
	// name; a blank sprite, material or sound named after the field; as Unity's serializer does, empty strings, lists
	// and arrays and new [Serializable] objects.
	static void Wire(params GameObject[] roots)
	{
		// Passing true includes inactive objects, and most views and panels here are inactive.
		var all = roots.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).ToList();
		// Components from the same assembly as Text (such as Button and Image) are skipped. The
		// inner loop stops at MonoBehaviour, so Unity's own base fields are never touched.
		foreach (var c in all.SelectMany(g => g.GetComponents<MonoBehaviour>()).Where(c => c.GetType().Assembly != typeof(Text).Assembly))
			for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// The condition groups as (neither public nor SerializeField) or a delegate
					// field; both kinds are skipped, as Unity's serializer would skip them.
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					// The lookup uses the concrete component type's name even for fields declared
					// on a base class. A match overwrites any value already set.
					if (values[c.GetType().Name]?[f.Name] is JToken v) f.SetValue(c, v.ToObject(f.FieldType));
					else if (f.GetValue(c) is var now && (now is Object o ? o == null : now == null)) f.SetValue(c, Fill(f, c, all));
				}
	}

	static object Fill(FieldInfo f, Component c, List<GameObject> all)
	{
		var type = f.FieldType;
		if (typeof(ScriptableObject).IsAssignableFrom(type))
			return typeof(Resources).GetMethod("Load").MakeGenericMethod(type).Invoke(null, new object[] { type.Name });
		if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
		{
			string key = Key(f.Name);
			Func<GameObject, Object> get = g => type == typeof(GameObject) ? g : g.GetComponent(type);
			var near = c.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject);
			// The search order is: a same-keyed object under this component (nearest first), then
			// this component's own object if it has the type (not for GameObject fields), then any
			// same-keyed object in the wired hierarchies.
			var found = near.FirstOrDefault(g => Key(g.name) == key && get(g) != null) ?? (type != typeof(GameObject) && get(c.gameObject) != null ? c.gameObject : null)
				?? all.FirstOrDefault(g => Key(g.name) == key && get(g) != null);
			// Take(2) is enough to tell whether exactly one object has the type. Without a match
			// by name, that sole object is used, and otherwise the field stays null.
			var only = all.Where(g => get(g) != null).Take(2).ToList();
			return found != null ? get(found) : only.Count == 1 ? get(only[0]) : null;
		}
		if (type == typeof(AudioClip) || type == typeof(Sprite) || type == typeof(Material))
		{
			// A blank asset is created and named after the field, so it still shows which field it
			// came from.
			var art = (Object)Activator.CreateInstance(type);
			art.name = f.Name;
			return art;
		}
		if (type == typeof(string)) return "";
		if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
		// Value types, classes that aren't serializable, and other Unity objects stay null; the
		// Unity objects fall here when no branch above matched them.
		if (!type.IsClass || !type.IsSerializable || typeof(Object).IsAssignableFrom(type)) return null;
		// A type without a parameterless constructor is created with no constructor run and all
		// its fields at their defaults.
		return type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
	}

	/// <summary>
	/// For example, both the field "m_Target" and an object named "Target" reduce to "target".
	/// </summary>
	static string Key(string name) => name.Replace("m_", "").Replace("_", "").ToLowerInvariant();

	// An onClick entry as the inspector keeps it (a target and a method): copied with its prefab, the target pointing
	// at the copy, and added to the Button when the object wakes.
	public class Call : MonoBehaviour
	{
		/// <summary>
		/// Both fields are serialized, so copies of the prefab carry them along.
		/// </summary>
		[SerializeField] Object target;
		[SerializeField] string method;

		void Awake()
		{
			// The method is looked up once, by name, among the target type's public methods.
			var m = target.GetType().GetMethod(method);
			// A Button must be on the same object. DoNotWrapExceptions lets an exception from the
			// handler come out as itself rather than wrapped in a TargetInvocationException.
			GetComponent<Button>().onClick.AddListener(() => m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null));
		}
	}
}
