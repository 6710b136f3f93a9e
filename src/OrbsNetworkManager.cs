/*
 * Spawns, tracks and removes the collectible orbs of a networked Photon match. The master client
 * fills a square field with orbs. InstantiateOrbs and RemoveOrb RPCs, buffered for all players,
 * mirror each spawn and removal on every client using pooled objects. Each client files its orbs
 * into distance layers. This lets checkStorm, started on the master, scan only the outer layers
 * for orbs outside the shrinking storm, and lets a removal find an orb by id in the layer its
 * distance points to. Removed orbs are counted, and recoveringOrbs respawns some of them inside
 * the storm at intervals. Ultra orbs are Photon scene objects kept in a separate list.
 */
#region

using UnityEngine;
using System.Collections;
using Photon;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using Snake.Managers;



#endregion

public class OrbsNetworkManager : Photon.MonoBehaviour
{
    #region Variables

    [SerializeField]
    private OrbController orb;

    [SerializeField] [Space]
    [Header("Ultra Orbs")]
    private UltraOrbController ultraOrb;

    [SerializeField]
    private float radius = 100f;

    [SerializeField]
    private int count = 10000;

    [SerializeField]
    private float orbsRecoveringTime = 5f;

    [SerializeField]
    private float orbsRecoverStoppingRadius = 50;

    [SerializeField]
    private float checkingUpdateTime = 0.5f;

    [SerializeField]
    private int ultraOrbsCount = 25;

    private List<UltraOrbController> ultraOrbs;
    private Vector3 pos;
    private int layersCount = 100;
    private CompositeDisposable disposables = new CompositeDisposable();
    /// <summary>
    /// One list per distance band, indexed from the centre outward. Layer i holds orbs whose
    /// Distance value is at least distanceBetweenLayers * i and below the next bound; the last
    /// layer takes everything beyond.
    /// </summary>
    private List<List<OrbController>> orderedOrbs;
    /// <summary>
    /// Width of each band, in the same squared units as storm.MaxRadius squared; set by
    /// GenerateOrbs.
    /// </summary>
    private int distanceBetweenLayers;
    private int maxRadius;

    private int orbsCount;
    private StormManager storm;
    /// <summary>
    /// Count of orbs removed through RemoveOrb, which recoveringOrbs turns into respawns.
    /// </summary>
    private int deletedOrbsCount;

    #endregion


    private void Start()
    {
        // The half-width of the square spawn field comes from the storm's maximum radius in the
        // shared configs, replacing the serialized value.
        radius = GameManager.Instance.Configs.stormRadiusMax;
        ultraOrbs = new List<UltraOrbController>();
        // Every client gets the spawn and removal calls; only the master generates the field.
        CreateLayers();
    }


    /// <summary>
    /// Takes count plus 500 orbs from the pool, naming and parenting them here, then hands every
    /// one back inactive.
    /// </summary>
    public void PoolingOrbs()
    {
        var orbs = new List<OrbController>();
        for (var i = 0; i < count + 500; i++)
        {
            var orb = GameManager.Instance.PoolManager.Orb.GetInstance();
            orb.name = "Orb " + i;
            orb.transform.SetParent(transform);
            orbs.Add(orb);
        }

        for (var i = 0; i < orbs.Count; i++)
        {
            GameManager.Instance.PoolManager.Orb.Consume(orbs[i]);
            orbs[i].gameObject.SetActive(false);
        }

        orbs.Clear();
    }

    private void ClearPool()
    {
        GameManager.Instance.PoolManager.Orb.Clear();
    }

    public void AddOrb(float posX, float posZ, SkinStoreConfig.SkinConfig config, bool multiplayOrbFactor = false)
    {
        // Only the master client that owns this view broadcasts; elsewhere the call does nothing.
        // The skin is sent as its index in the skin array (-1 if absent), and the new id is one
        // past the current spawn count.
        if (PhotonNetwork.isMasterClient && photonView.isMine)
        {
            var materialID =
                System.Array.IndexOf(GameManager.Instance.SkinManager.Skins.SkinConfigs, config);
            photonView.RPC("InstantiateOrbs", PhotonTargets.AllBuffered, posX, posZ, orbsCount + 1, materialID,
                multiplayOrbFactor);
        }
    }

    public void StartGenerateOrbs(StormManager stormManager)
    {
        // Counters reset before the master spawns, so ids restart at zero for a new round.
        deletedOrbsCount = 0;
        orbsCount = 0;

        storm = stormManager;

        if (PhotonNetwork.isMasterClient)
        {
            GenerateOrbs();
            GenerateUltraOrbs();

            Observable.FromCoroutine(() => checkStorm()).Subscribe().AddTo(disposables);
        }
    }

    /// <summary>
    /// Restarts the storm check and takes over every UltraOrbController in the scene, resuming each
    /// one's movement. The list is replaced by what the scene search finds.
    /// </summary>
    public void ContinueCheckingStorm()
    {
        Observable.FromCoroutine(() => checkStorm()).Subscribe().AddTo(disposables);

        var foundUltraOrbs = FindObjectsOfType<UltraOrbController>();
        if (foundUltraOrbs == null) return;
        ultraOrbs = foundUltraOrbs.ToList();
        for (var i = 0; i < ultraOrbs.Count; i++)
        {
            ultraOrbs[i].ContinueMovement();
        }
    }

    private void CreateLayers()
    {
        orderedOrbs = new List<List<OrbController>>();

        for (var i = 0; i < layersCount; i++)
            orderedOrbs.Add(new List<OrbController>());
    }

    private void GenerateOrbs()
    {
        CreateLayers();

        // With MaxRadius 100 and 100 layers, each band is 100 wide in squared units, so a Distance
        // value of 2550 lands in layer 25. The integer division drops any remainder.
        maxRadius = (int) storm.MaxRadius;
        distanceBetweenLayers = maxRadius * maxRadius / layersCount;

        if (photonView.isMine)
        {
            for (var i = 0; i < count; i++)
            {
                // Positions are uniform over the square from -radius to radius on both axes; y
                // stays 0 because no code here sets pos.y.
                var posX = Random.Range(-radius, radius);
                var posZ = Random.Range(-radius, radius);
                var materialID = Random.Range(0, GameManager.Instance.SkinManager.Skins.SkinConfigs.Length);
                // Each orb goes out as a buffered RPC to all players, including this client, with
                // its loop index as the id.
                photonView.RPC("InstantiateOrbs", PhotonTargets.AllBuffered, posX, posZ, i, materialID, false);
            }
        }

        // Recovery starts here, so it runs only where GenerateOrbs runs.
        Observable.FromCoroutine(() => recoveringOrbs()).Subscribe().AddTo(disposables);
    }

    private void GenerateUltraOrbs()
    {
        for (var i = 0; i < ultraOrbsCount; i++)
        {
            pos.x = Random.Range(-radius, radius);
            pos.z = Random.Range(-radius, radius);
            var materialID = Random.Range(0, GameManager.Instance.SkinManager.Skins.SkinConfigs.Length);
            // Ultra orbs are made directly rather than through an RPC; InstantiateUltraOrbs spawns
            // them as Photon scene objects.
            InstantiateUltraOrbs(pos, i, materialID);
        }
    }

    #region RPC

    [PunRPC]
    private void InstantiateOrbs(float posX, float posZ, int id, int materialID, bool multiplayOrbFactor)
    {
        pos.x = posX;
        pos.z = posZ;
        var orb = GameManager.Instance.PoolManager.Orb.GetInstance();
        orb.gameObject.SetActive(true);
        // The layer is copied from the serialized orb, and RemoveOrb later resets it to 0.
        orb.gameObject.layer = this.orb.gameObject.layer;
        orb.gameObject.tag = "Orb";
        orb.transform.position = pos;
        orb.transform.rotation = Quaternion.identity;
        orb.transform.name = "Orb " + id;
        orb.Setup(id, materialID, multiplayOrbFactor, this, storm);

        orb.transform.SetParent(transform);
        // The orb is filed by its Distance once placed. orbsCount then rises on every client,
        // which keeps the ids from AddOrb and recoveringOrbs one past the last spawn.
        AddOrbByDistance(orb);
        orbsCount++;
    }

    private void InstantiateUltraOrbs(Vector3 position, int id, int materialID)
    {
        position.y = 0;
        // Spawned as a room scene object by the prefab's name, with y forced to 0.
        var ultraOrbObj = PhotonNetwork.InstantiateSceneObject(this.ultraOrb.name, position, Quaternion.identity, 0, null);
        var ultraOrb = ultraOrbObj.GetComponent<UltraOrbController>();
        ultraOrb.transform.name = "UltraOrb " + id;
        ultraOrb.Setup(id, materialID, this, storm);

        ultraOrb.transform.SetParent(transform);
        ultraOrbs.Add(ultraOrb);
    }

    /// <summary>
    /// Scans from the outermost layer down and files the orb in the first layer whose lower bound
    /// its truncated Distance reaches. A negative value matches no layer, so the orb is not filed.
    /// </summary>
    private void AddOrbByDistance(OrbController orbCtrl)
    {
        var sqrDistance = (int) orbCtrl.Distance;
        for (var i = orderedOrbs.Count - 1; i >= 0; i--)
        {
            if (sqrDistance >= distanceBetweenLayers * i)
            {
                orderedOrbs[i].Add(orbCtrl);

                break;
            }
        }
    }

    /// <summary>
    /// Starts at the layer the distance maps to and, if the id is missing there, keeps searching
    /// inner layers; outer layers are never searched. A found orb is taken out of its layer;
    /// otherwise null comes back.
    /// </summary>
    private OrbController GetOrbByDistance(int id, float distance)
    {
        var sqrDistance = (int) distance;
        OrbController result = null;
        for (var i = orderedOrbs.Count - 1; i >= 0; i--)
        {
            if (sqrDistance < distanceBetweenLayers * i) continue;

            var index = orderedOrbs[i].FindIndex(o => o.ID == id);
            if (index == -1) continue;
            result = orderedOrbs[i][index];
            orderedOrbs[i].RemoveAt(index);
            return result;
        }

        return result;
    }

    /// <summary>
    /// Destroys all child objects, stops coroutines and UniRx subscriptions, and empties the pool
    /// and layer lists. It also drops the storm, so checkStorm's loop condition fails.
    /// </summary>
    public void Replay()
    {
        storm = null;
        for (var i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }

        StopAllCoroutines();
        disposables.Clear();
        ClearPool();

        orderedOrbs.ForEach(layer => layer.Clear());
        ultraOrbs.Clear();
    }

    #endregion

    #region Iumerators

    private IEnumerator recoveringOrbs()
    {
        // Runs until the storm shrinks below orbsRecoverStoppingRadius, waking every
        // orbsRecoveringTime seconds.
        while (storm.CurrentRadius >= orbsRecoverStoppingRadius)
        {
            yield return Yielders.Get(orbsRecoveringTime);

            // Spreads respawns over one period. With 5 s, a 0.02 s fixed step and 500 deleted
            // orbs, count is 500 / 250 = 2 per fixed step, and the loop runs until amount passes
            // 250: 126 steps and 252 orbs. With nothing deleted, count becomes 1 and one orb still
            // spawns.
            var count = deletedOrbsCount / (int) (orbsRecoveringTime / Time.fixedDeltaTime);
            if (count == 0) count = 1;

            var amount = 0;
            var deletedCount = deletedOrbsCount / 2;
            while (amount <= deletedCount)
            {
                for (int i = 0; i < count; i++)
                {
                    // New orbs land inside a circle 10 units within the current storm radius.
                    var rad = storm.CurrentRadius - 10;

                    var point = Random.insideUnitCircle * rad;
                    var posX = point.x;
                    var posZ = point.y;
                    var materialID = Random.Range(0, GameManager.Instance.SkinManager.Skins.SkinConfigs.Length);
                    photonView.RPC("InstantiateOrbs", PhotonTargets.AllBuffered, posX, posZ, orbsCount + 1, materialID,
                        false);

                    amount++;
                }

                yield return Yielders.FixedUpdate;
            }

            deletedOrbsCount -= 2 * amount;
        }
    }

    private IEnumerator checkStorm()
    {
        while (storm != null)
        {
            // rad is a squared radius plus 10, matching the squared units of the layers and
            // Distance; for CurrentRadius 50 it is 2510.
            float rad = (int) (storm.CurrentRadius * storm.CurrentRadius) + 10;
            for (var i = orderedOrbs.Count - 1; i >= 0; i--)
            {
                // Layers are sorted by distance, so once a layer's outer bound falls inside the
                // storm, all inner layers do too and the scan stops.
                if (distanceBetweenLayers * (i + 1) >= rad)
                {
                    for (var j = orderedOrbs[i].Count - 1; j >= 0; j--)
                    {
                        if (orderedOrbs[i][j].Distance >= rad)
                        {
                            // The sender runs its own RemoveOrb RPC at once, which takes the orb
                            // out of this list, so the list is walked from its end.
                            DeleteOrb(orderedOrbs[i][j]);
                        }
                    }
                }
                else break;

                // A layer whose lower bound lies beyond rad and that is now empty is dropped from
                // the list; layer 0 is kept.
                if (i > 0 && distanceBetweenLayers * i - 1 >= rad && orderedOrbs[i].Count == 0)
                    orderedOrbs.RemoveAt(i);
            }

            yield return Yielders.Get(checkingUpdateTime);
        }
    }

    #endregion

    /// <summary>
    /// Only the owner of this view sends removals. An orb that also carries UltraOrbController goes
    /// through RemoveUltraOrb. Other orbs go through RemoveOrb with their Distance, which receivers
    /// use to find the right layer.
    /// </summary>
    public void DeleteOrb(OrbController orbCollider)
    {
        if (orbCollider == null) return;

        var ultraOrb = orbCollider.GetComponent<UltraOrbController>();
        if (ultraOrb != null)
        {
            var id = ultraOrb.ID;
            if (photonView.isMine)
            {
                photonView.RPC("RemoveUltraOrb", PhotonTargets.AllBuffered, id);
            }

            return;
        }

        var orbID = orbCollider.ID;
        if (photonView.isMine)
        {
            photonView.RPC("RemoveOrb", PhotonTargets.AllBuffered, orbID, orbCollider.Distance);
        }
    }

    #region RPC

    [PunRPC]
    private void RemoveOrb(int id, float distance)
    {
        var orbCollider = GetOrbByDistance(id, distance);
        // A removal for an orb this client never filed, or has already removed, is ignored.
        if (orbCollider == null) return;

        orbCollider.gameObject.layer = 0;
        GameManager.Instance.PoolManager.Orb.Consume(orbCollider);
        orbCollider.gameObject.SetActive(false);
        // The master's recoveringOrbs reads this count to decide how many orbs to respawn.
        deletedOrbsCount++;
    }

    [PunRPC]
    private void RemoveUltraOrb(int id)
    {
        // Only the master destroys the networked object; PhotonNetwork.Destroy then removes it for
        // the other clients.
        if (!PhotonNetwork.isMasterClient) return;
        var ultraOrb = ultraOrbs.FirstOrDefault(i => i.ID == id);

        PhotonNetwork.Destroy(ultraOrb.gameObject);
        ultraOrbs.Remove(ultraOrb);
    }

    #endregion
}
