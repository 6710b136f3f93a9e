/*
 * Drives the Photon connection for one match: connecting, or staying local in offline mode, then
 * joining one fixed room and spawning the local snake. When the master client connects it also
 * starts the shared storm, the AIs and the orbs. Room join pools orbs and AI body parts first, and
 * JoinGame spawns afterwards; two flags tell a room-joined client from one already in play.
 * Disconnects, connection failures and app pauses hand the master role to the next player, and
 * connection loss is reported through OnConnectionFailed or the UI depending on the phase.
 */
using Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Snake.Managers
{
    public class NetworkManager : PunBehaviour
    {
        public delegate void JoinHandler();
        public delegate void OnConnectionFailedHandler();

        public event JoinHandler OnRoomJoined;
        public event JoinHandler OnGameJoined;
        public event OnConnectionFailedHandler OnConnectionFailed;

        public bool Connected
        {
            get
            {
                return PhotonNetwork.connected;
            }
        }

        [SerializeField]
        private string versionCode = "v0.1";

        [SerializeField]
        private GameObject snakePlayer;

        [SerializeField]
        private OrbsNetworkManager orbsGenerator;

        [SerializeField]
        private StormManager storm;

        [SerializeField]
        private AIManager aiManager;

        [SerializeField]
        private SpawnManager spawnManager;

        [SerializeField]
        private GameUIManager uiManager;


        /// <summary>
        /// Filled by OnReceivedRoomListUpdate with the room list Photon reports.
        /// </summary>
        private RoomInfo[] rooms;

        private string testRoomName = "GameplayTest";
        private string nickName = "Snake";

        private string skinID;
        private bool isBoosted;

        /// <summary>
        /// True from OnJoinedRoom until JoinGame; while it is true a client that becomes master
        /// does not take over the storm, orbs or AIs.
        /// </summary>
        private bool isTimerStarted;
        private bool isPlayerInRoom;

        private bool isOffline;
        private bool isOfflineGameStarted;

        /// <summary>
        /// True only online between joining the room and JoinGame, and only in that phase is a lost
        /// connection reported to the UI.
        /// </summary>
        private bool isWaitingForPlayers;

        public void ConnectToServer()
        {
            PhotonNetwork.ConnectUsingSettings(versionCode);
        }

        private void Start()
        {
            // With lobby auto-join off, reaching the master server leads straight to
            // OnConnectedToMaster, which joins the room.
            PhotonNetwork.autoJoinLobby = false;
            // Scene loads started by the master client are followed by every client in the room.
            PhotonNetwork.automaticallySyncScene = true;
            isTimerStarted = false;
        }

        private void OnGUI()
        {
        }

        public void Connect()
        {
            // Offline mode is applied before anything else, so an offline Connect starts no
            // network connection.
            PhotonNetwork.offlineMode = isOffline;

            if (PhotonNetwork.offlineMode)
            {
                return;
            }

            // Only a client neither connected nor connecting starts a connection.
            if (!PhotonNetwork.connected && !PhotonNetwork.connecting)
                PhotonNetwork.ConnectUsingSettings(versionCode);
            Debug.Log("Offline mode is :" + isOffline);
        }

        public override void OnConnectedToPhoton()
        {
            Debug.Log("Connected to photon");
        }

        public void Disconnect()
        {
            if (PhotonNetwork.connected)
            {
                // Handing the master role to the next player before leaving lets the room keep a
                // master that can run shared objects.
                if (PhotonNetwork.masterClient?.GetNext() != null)
                {
                    PhotonNetwork.SetMasterClient(PhotonNetwork.masterClient.GetNext());
                }

                PhotonNetwork.Disconnect();
                isPlayerInRoom = false;
                // Stops this component's coroutines, such as JoinRandomRoom still waiting for a
                // connection.
                StopAllCoroutines();
                isOfflineGameStarted = false;
            }
        }

        public override void OnJoinedLobby()
        {
            Debug.Log("JoinRandom");
        }

        public override void OnConnectedToMaster()
        {
            Debug.Log("Connected to master");
            var roomOptions = new RoomOptions();
            // Every online player joins or creates the same named room with default options, so
            // all matches share that room.
            PhotonNetwork.JoinOrCreateRoom(testRoomName, roomOptions, TypedLobby.Default);
        }


        public override void OnJoinedRoom()
        {
            isPlayerInRoom = true;
            Debug.Log("Connected to the room");

            // The offline game counts as started as soon as the room is joined; online, the client
            // first waits for players.
            isOfflineGameStarted = isOffline;
            isWaitingForPlayers = !PhotonNetwork.offlineMode;

            if (OnRoomJoined != null)
                OnRoomJoined();

            isTimerStarted = true;

            // Orbs and AI body parts are pooled on room join, before JoinGame can start generating
            // them.
            orbsGenerator.PoolingOrbs();
            aiManager.PoolBodyParts();
        }

        public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
        {
            if (PhotonNetwork.isMasterClient)
            {
                // A client that has joined the room but not yet called JoinGame only logs the
                // switch and takes on no master duties.
                if (isTimerStarted == true)
                {
                    Debug.Log("Master client is switched");
                    return;
                }

                // The storm is found in the scene rather than through the serialized field,
                // because JoinGame creates a new storm as a room scene object.
                StormManager storm = FindObjectOfType<StormManager>();
                if (storm.isStormStarted)
                {
                    storm.ContinueStorm();
                }
                orbsGenerator.ContinueCheckingStorm();
                aiManager.ActivateMasterAIs();
            }
        }

        public override void OnDisconnectedFromPhoton()
        {
            Debug.Log("player was disconnected from photon");

            // The master role is handed on in the same way as in Disconnect.
            if (PhotonNetwork.masterClient?.GetNext() != null)
            {
                PhotonNetwork.SetMasterClient(PhotonNetwork.masterClient.GetNext());
            }

            // OnConnectionFailed is raised only if this client had reached a room, and the UI is
            // told only while it was still waiting for players.
            if (isPlayerInRoom)
                OnConnectionFailed?.Invoke();

            if (isWaitingForPlayers)
            {
                uiManager.OnConnectionLose();
            }
        }

        public override void OnConnectionFail(DisconnectCause cause)
        {
            Debug.Log("Connection Fail");

            if (PhotonNetwork.masterClient?.GetNext() != null)
            {
                PhotonNetwork.SetMasterClient(PhotonNetwork.masterClient.GetNext());
            }

            if (isPlayerInRoom)
                OnConnectionFailed?.Invoke();

            if (isWaitingForPlayers)
            {
                uiManager.OnConnectionLose();
            }
        }

        public void SetupSnakeInfo(string nickName, string skinID)
        {
            this.nickName = nickName;
            this.skinID = skinID;
        }

        public void SetupSnakeInfo(string nickName, string skinID, bool isBoosted)
        {
            this.nickName = nickName;
            this.skinID = skinID;
            this.isBoosted = isBoosted;
        }

        public void JoinGame()
        {
            // The prefab is instantiated by its object name, so a networked resource with that
            // same name must exist.
            GameObject snake = PhotonNetwork.Instantiate(snakePlayer.transform.name, spawnManager.GetFreePositionSnake(), Quaternion.identity, 0);
            SnakeManager snakeManager = snake.GetComponent<SnakeManager>();
            snakeManager.SetupSnake(nickName, 0, skinID, isBoosted);

            if (PhotonNetwork.isMasterClient)
            {
                // Only the master creates the storm, as a scene object owned by the room, then
                // starts it and feeds that same instance to the orb generator.
                GameObject stormObject = PhotonNetwork.InstantiateSceneObject(storm.transform.name, Vector3.zero, Quaternion.identity, 0, null);
                StormManager newStorm = stormObject.GetComponent<StormManager>();
                newStorm.StartStorm();
                aiManager.StartGenerateAIs(isBoosted);
                orbsGenerator.StartGenerateOrbs(newStorm);
            }

            if (OnGameJoined != null)
            {
                OnGameJoined();
            }
            // After joining the game, later master switches make this client continue the storm,
            // orbs and AIs, and connection loss no longer goes to the UI.
            isTimerStarted = false;
            isWaitingForPlayers = false;

        }

        public void Reconnect()
        {
            PhotonNetwork.Reconnect();
            // Reconnecting is followed by an attempt to rejoin the same fixed room.
            PhotonNetwork.ReJoinRoom(testRoomName);
        }

        public void PlayOffline()
        {
            Disconnect();
            PhotonNetwork.offlineMode = true;
        }

        public void SetOffline(bool isOffline)
        {
            this.isOffline = isOffline;
        }

        public int GetConnectedPlayersCount()
        {
            // The list Photon keeps includes the local player, so an in-room client counts at
            // least 1.
            return PhotonNetwork.playerList.Length;
        }

        public void SetBoosted(bool isBoosted)
        {
            this.isBoosted = isBoosted;
        }

        /// <summary>
        /// Waits until the connection is up and one more fixed update has passed before asking
        /// Photon for a random room.
        /// </summary>
        private IEnumerator JoinRandomRoom()
        {
            // Only called in online mode
            yield return new WaitUntil(() => PhotonNetwork.connected);
            yield return new WaitForFixedUpdate();

            PhotonNetwork.JoinRandomRoom();
        }

        public void OnPhotonRandomJoinFailed()
        {
            // Called when there is no match and creating a room
            PhotonNetwork.CreateRoom(null);
        }

        private void OnReceivedRoomListUpdate()
        {
            // In this function you can get list of rooms and join one randomly or join specific room
            rooms = PhotonNetwork.GetRoomList();
        }
        private void OnApplicationQuit()
        {
            if (PhotonNetwork.connected)
                Disconnect();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Only a pause while connected hands the master role on; resuming does nothing here.
            if (pauseStatus && PhotonNetwork.connected)
            {
                if (PhotonNetwork.masterClient?.GetNext() != null)
                {
                    PhotonNetwork.SetMasterClient(PhotonNetwork.masterClient.GetNext());
                }
            }
        }
    }
}
