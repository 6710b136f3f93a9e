/*
 * Spawns and resets the AI snakes of a match. StartGenerateAIs and generateAIsOverFrames ask
 * SpawnManager for a free snake point for each AI. They spawn a random AI prefab there as a Photon
 * scene object, give it an id, a random skin id and a boost flag, and keep its
 * OnlineAISnakeManager. AIGenerator does the same with local instances. Pooled bodies and AI
 * parents become children of this object, which Replay destroys before clearing the body pool.
 */
using Snake.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIManager : Photon.MonoBehaviour
{
    public int AICount { get => count; }

    [SerializeField] private SnakeController[] AIObjects = null;
    [SerializeField] private List<SnakeBodyConfig> m_SnakeBodyConfigs;
    [SerializeField] private SpawnManager spawnManager = null;
    [SerializeField] private float radius = 100;
    [SerializeField] private int count = 50;
    private List<SnakeController> controllers;
    private List<Snake.Multiplayer.OnlineAISnakeManager> aiManagers;

    private void Awake()
    {
        controllers = new List<SnakeController>();
        aiManagers = new List<Snake.Multiplayer.OnlineAISnakeManager>();
    }

    public void SetCount(int count)
    {
        this.count = count;
    }

    /// <summary>
    /// Takes 7000 bodies from the pool and parents them here before returning any. It then
    /// deactivates and consumes each one, and logs the pool's count afterwards.
    /// </summary>
    public void PoolBodyParts()
    {
        List<SnakeBody> snakeBodies = new List<SnakeBody>();

        int bodyCount = 7000;

        for (int i = 0; i < bodyCount; i++)
        {
            SnakeBody body = GameManager.Instance.PoolManager.SnakeBodyPart.GetInstance();
            body.transform.SetParent(transform);
            snakeBodies.Add(body);
        }

        for (int i = 0; i < snakeBodies.Count; i++)
        {
            snakeBodies[i].gameObject.SetActive(false);
            GameManager.Instance.PoolManager.SnakeBodyPart.Consume(snakeBodies[i]);
        }

        Debug.Log("Pooled bodies :" + GameManager.Instance.PoolManager.SnakeBodyPart.GetCount());
    }
    private void ClearPool()
    {
        GameManager.Instance.PoolManager.SnakeBodyPart.Clear();
    }

    private void AIGenerator()
    {
        GameObject aiSnakeParent;

        Vector3 pos;

        // Each AI gets its own "AI Snake" parent under this object, so Replay removes it along
        // with the other children.
        for (int i = 0; i < count; i++)
        {
            aiSnakeParent = new GameObject("AI Snake");
            aiSnakeParent.transform.SetParent(transform);
            pos = spawnManager.GetFreePositionSnake();
            SnakeController controller = Instantiate(AIObjects[Random.Range(0, AIObjects.Length)], pos, Quaternion.identity);
            controller.transform.SetParent(aiSnakeParent.transform);
            controllers.Add(controller);
        }
    }

    public void StartGenerateAIs(bool isBoosted = false)
    {
        Debug.Log("AIManager StartGenerateAIs " + count + " CONNECTED " + PhotonNetwork.connected + " GAME OVER " + GameManager.Instance.isGameOver);
        // RestartGame runs first and clears the game-over flag; without a Photon connection the
        // method then stops before spawning anything.
        GameManager.Instance.RestartGame();
        if (!PhotonNetwork.connected) { return; }
        if (GameManager.Instance.isGameOver) { return; }

        Vector3 pos;
        int typeIndex;
        int skinIndex;

        GameObject obj;
        Snake.Multiplayer.OnlineAISnakeManager ai;

        for (int i = 0; i < count; i++)
        {
            pos = spawnManager.GetFreePositionSnake();
            typeIndex = UnityEngine.Random.Range(0, AIObjects.Length);
            // The skin index covers every configured skin, and only that skin's id is passed on.
            skinIndex = UnityEngine.Random.Range(0, GameManager.Instance.SkinManager.Skins.SkinConfigs.Length);

            // Photon is given the prefab's name rather than the object, and spawns the prefab of
            // that name as a scene object.
            obj = PhotonNetwork.InstantiateSceneObject(AIObjects[typeIndex].transform.name, pos, Quaternion.identity, 0, null);
            ai = obj.GetComponent<Snake.Multiplayer.OnlineAISnakeManager>();
            // Ids run from 0 to count - 1. Boost needs isBoosted and a roll of 41 to 99, so about
            // 59 in 100 AIs are boosted when it is set.
            ai.SetupID(i, GameManager.Instance.SkinManager.Skins.SkinConfigs[skinIndex].id, (Random.Range(0, 100) > 40 && isBoosted));
            aiManagers.Add(ai);
        }
    }
    /// <summary>
    /// Spawns the same way as StartGenerateAIs, but one AI per frame and never boosted, which
    /// spreads the work over count frames.
    /// </summary>
    private IEnumerator generateAIsOverFrames()
    {
        Debug.Log("AIManager StartGenerateAIs " + count + " CONNECTED " + PhotonNetwork.connected + " GAME OVER " + GameManager.Instance.isGameOver);
        GameManager.Instance.RestartGame();
        if (!PhotonNetwork.connected) { yield break; }
        if (GameManager.Instance.isGameOver) { yield break; }

        for (int i = 0; i < count; i++)
        {
            Vector3 pos = spawnManager.GetFreePositionSnake();
            int typeIndex = UnityEngine.Random.Range(0, AIObjects.Length);
            int skinIndex = UnityEngine.Random.Range(0, GameManager.Instance.SkinManager.Skins.SkinConfigs.Length);
            GameObject obj = PhotonNetwork.InstantiateSceneObject(AIObjects[typeIndex].transform.name, pos, Quaternion.identity, 0, null);
            Snake.Multiplayer.OnlineAISnakeManager ai = obj.GetComponent<Snake.Multiplayer.OnlineAISnakeManager>();
            ai.SetupID(i, GameManager.Instance.SkinManager.Skins.SkinConfigs[skinIndex].id, false);
            aiManagers.Add(ai);
            yield return Yielders.EndOfFrame;
        }
    }

    [PunRPC]
    private void InstantiateNetworkAI(int typeIndex, string skinID, int id, float posX, float posZ)
    {
        // Only the master client spawns; every other receiver ignores the call.
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // An out-of-range type index is dropped rather than throwing.
        if (AIObjects == null || typeIndex < 0 || typeIndex >= AIObjects.Length)
        {
            return;
        }

        Vector3 pos = new Vector3(posX, 0, posZ);
        GameObject obj = PhotonNetwork.InstantiateSceneObject(AIObjects[typeIndex].transform.name, pos, Quaternion.identity, 0, null);
        Snake.Multiplayer.OnlineAISnakeManager ai = obj.GetComponent<Snake.Multiplayer.OnlineAISnakeManager>();
        ai.SetupID(id, skinID, false);
        aiManagers.Add(ai);
    }

    public void ActivateMasterAIs()
    {
        // Activates every Player component in the scene, not only the ones this manager spawned.
        var ais = FindObjectsOfType<SnakeAI_Galdenex.Player>();

        if (ais == null) { return; }

        for (int i = 0; i < ais.Length; i++)
        {
            ais[i].ActivateAI();
        }
    }

    public void Replay()
    {
        aiManagers.Clear();

        // Destroy takes effect at the end of the frame, so childCount stays fixed while this loop
        // walks the children.
        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }

        // The pool is cleared as well, because the bodies it handed out were parented here and are
        // being destroyed.
        ClearPool();
    }
}
