/*
 * Runs one snake's portal gun. Init creates an entry and an exit Portal from prefabs, links them
 * to each other and hides them. While aiming, Update raycasts every frame to find an exit point
 * and eases the portalOUT marker toward it; SetPortalsOnPoints then sends the entry and marker
 * positions through syncNetworkPortals. SetPortalsToPoints places the pair, shows it and starts
 * disablePortals, which blocks new shots until the pair times out or the snake has passed through.
 * isCanShot and the loadingIndicator together gate aiming.
 */
using System.Collections;
using DG.Tweening;
using Gameplay;
using UnityEngine;

public class PortalGun : MonoBehaviour, IGameplay
{
    #region Events
    public delegate void GunShotHandler();
    public event GunShotHandler OnGunShot;
    #endregion
    
    [SerializeField] private SyncPortals syncNetworkPortals;

    [SerializeField] private SnakeController snakeController;
    
    [SerializeField] private Portal portalPrefabIN;
    [SerializeField] private Portal portalPrefabOUT;
    [SerializeField] private LoadingIndicator loadingIndicator;
    
    [SerializeField] private SpriteRenderer helmetSprite;
    
    [SerializeField] private LayerMask shotMask;
    [SerializeField] private Camera snakeCamera;
    
    [SerializeField] private GameObject portalIN;
    [SerializeField] private GameObject portalOUT;
    [SerializeField] private GameObject gunParticle;

    private float _timer;
    private bool isDraw;
    
    [Space]
    [Header("Control")]
    [SerializeField] private InputManager inputManager;

    [SerializeField] private float distanceFromHitedBody = 2f;

    private Portal firstPortal;
    private Portal secondPortal;

    private bool isCanShot;

    public string gunID { get; private set; }

    private bool isInStorm;

    [Space]
    [Header("Defaults")]
    [SerializeField] private float defaultDistance = 10f;
    [SerializeField] private float defaultOffset = 4f;
    [SerializeField] private float disactivateTime = 5f;

    [SerializeField] private float lineLength = 10f;
    
    [SerializeField] private float waitForSecondPortal = 2f;

    public bool IsCanShot => isCanShot;
    public float HitDistance => lineLength;

    private void Start()
    {
        // Replaces the serialized default with the configured minimum storm radius; only
        // setDefaultPortals reads it.
        defaultDistance = Snake.Managers.GameManager.Instance.Configs.stormRadiusMin;
    }

    public void Init(string ID, string skinID)
    {
        // A repeat Init with the same ID returns early, so a pair is created once per ID, while a
        // new ID creates a fresh pair.
        if (ID == gunID)
            return;
        
        // Portals are parented to the gun's grandparent transform, not to the gun itself.
        firstPortal = Instantiate(portalPrefabIN, transform.parent.parent);
        secondPortal = Instantiate(portalPrefabOUT, transform.parent.parent);

        firstPortal.Init(secondPortal, ID);
        secondPortal.Init(firstPortal, ID);

        // Must follow portal creation, since ActivatePortals sets the rotation of both instances.
        ActivatePortals(false);

        if (snakeController == null)
            snakeController = GetComponent<SnakeController>();

        isCanShot = true;
        
        loadingIndicator.SetAsFull();

        gunID = ID;
        
        portalIN.SetActive(false);
        portalOUT.SetActive(false);
    }
    
    public void Init(string ID, string skinID, bool isBoosted)
    {
        if (ID == gunID)
            return;
        
        firstPortal = Instantiate(portalPrefabIN, transform.parent.parent);
        secondPortal = Instantiate(portalPrefabOUT, transform.parent.parent);

        firstPortal.Init(secondPortal, ID);
        secondPortal.Init(firstPortal, ID);

        ActivatePortals(false);

        if (snakeController == null)
            snakeController = GetComponent<SnakeController>();

        isCanShot = true;
        
        loadingIndicator.SetAsFull();

        gunID = ID;
        
        portalIN.SetActive(false);
        portalOUT.SetActive(false);

        if (isBoosted)
        {
            // Boosting halves the reload time, for example 6 seconds becomes 3.
            loadingIndicator.SetupTime(loadingIndicator.LoadingTime / 2f);
        }
    }

    /// <summary>
    /// Unlike the other overloads, this one places the pair under the given parent and leaves the
    /// loading indicator and target markers unchanged.
    /// </summary>
    public void Init(string ID, Transform parent, string skinID)
    {
        if (ID == gunID)
            return;
        
        firstPortal = Instantiate(portalPrefabIN, parent);
        secondPortal = Instantiate(portalPrefabOUT, parent);

        firstPortal.Init(secondPortal, ID);
        secondPortal.Init(firstPortal, ID);

        ActivatePortals(false);

        if (snakeController == null)
            snakeController = GetComponent<SnakeController>();

        isCanShot = true;
        
        gunID = ID;
    }

    private void Update()
    {
        if(isDraw)
            DrawPortalTargetPoint();
    }

    public void SetIsDraw(bool draw = true)
    {
        // The guard also applies to draw set to false, so while the gun cannot shoot or is
        // reloading the call leaves isDraw and the particle as they are.
        if(!isCanShot || !loadingIndicator.IsLoaded)
            return;
        
        gunParticle.SetActive(draw);
        isDraw = draw;
    }
    
    /// <summary>
    /// Finds where the exit portal goes for a shot from 'from' along 'to' (a unit direction in
    /// every caller) within 'distance'. It also finds the yaw the snake should leave with, starting
    /// from the gun's own yaw.
    /// </summary>
    void drawPortalTarget(Vector3 from, Vector3 to, float distance, out Vector3 portalPos, out float exitAngle)
    {
        exitAngle = transform.eulerAngles.y;
        
        if (Physics.Raycast(from, to, out RaycastHit hit, distance, shotMask))
        {
            if (hit.transform.CompareTag("Player"))
            {
                // A hit on a Player puts the exit two units in front of that object and leaves the
                // exit yaw unchanged.
                portalPos = hit.transform.position + hit.transform.forward * 2;
            }
            else
            {
                // ang is the yaw between the reversed aim and the surface normal. It is 0 for a
                // wall faced head-on and grows toward ±90 for a glancing hit. The exit yaw turns
                // by 180 + ang, so a head-on hit sends the snake back the way it came.
                float ang = Vector3.SignedAngle(-transform.forward, hit.normal, Vector3.up);

                exitAngle += 180 + ang;
                
                // Hits within 15 degrees of head-on put the exit behind the hit point at 1.5 times
                // distance. It is offset half a right vector to the right for ang ≥ 0 and to the
                // left otherwise; with distance 10 it lands 15 units back.
                if (ang < 15f && ang > -15f)
                {
                    if (ang >= 0)
                    {
                        portalPos = hit.point - (transform.forward - transform.right / 2).normalized * distance * 1.5f;
                    }
                    else
                    {
                        portalPos = hit.point - (transform.forward + transform.right / 2).normalized * distance * 1.5f;
                    }
                    
                    return;
                }

                // Glancing hits beyond 55 degrees put the exit straight out from the surface along
                // its normal.
                if (ang > 55f || ang < -55f)
                {
                    portalPos = hit.point + hit.normal * distance;
                    return;
                }

                // Between 15 and 55 degrees the aim is mirrored off the surface, and the exit is
                // placed distance units along the bounce.
                to = Vector3.Reflect(to, hit.normal);
            
                portalPos = hit.point + to.normalized * distance;
            }
        }
        else
        {
            // With no hit inside the storm, the exit goes 1.5 times distance toward the world
            // origin, and the yaw turns to face that way.
            if (isInStorm)
            {
                portalPos = transform.position + (Vector3.zero - transform.position).normalized * distance * 1.5f;
                exitAngle += Vector3.SignedAngle(transform.forward, transform.position - Vector3.zero, Vector3.up) + 180;
            }
            else
            {
                // With no hit outside the storm, the exit lies distance units straight ahead.
                portalPos = @from + to * distance;
            }
        }
    }

    public void OnPressOneShotButton()
    {
        // Acts only while the marker is hidden; it shows the marker and snaps it to the target at
        // once instead of easing.
        if (!portalOUT.gameObject.activeInHierarchy)
        {
            portalOUT.gameObject.SetActive(true);
            Vector3 pos;
            var exitAngle = transform.eulerAngles.y;
            drawPortalTarget(transform.position, transform.forward, lineLength, out pos,  out  exitAngle);
            portalOUT.transform.position = pos;
            // Each call writes into the partner portal, so together the two calls give both
            // portals the same exit yaw.
            firstPortal.SetNextPortalRotation(exitAngle);
            secondPortal.SetNextPortalRotation(exitAngle);
        }
    }
    
    public void DrawPortalTargetPoint()
    {
        Vector3 pos;
        var exitAngle = transform.eulerAngles.y;
        drawPortalTarget(transform.position, transform.forward, lineLength, out pos, out exitAngle);
        // Each frame the marker moves Time.deltaTime × 7 of the remaining way, about 0.12 at 60
        // frames per second, so it trails a moving target.
        portalOUT.transform.position = Vector3.Lerp(portalOUT.transform.position, pos, Time.deltaTime * 7);
        firstPortal.SetNextPortalRotation(exitAngle);
        secondPortal.SetNextPortalRotation(exitAngle);
    }

    public void SetPortalsOnPoints()
    {
        _timer = 0f;
        portalOUT.gameObject.SetActive(false);
        // Entry is one unit ahead of the gun and exit is wherever the eased marker currently sits;
        // the false flag marks a player shot.
        syncNetworkPortals.CallActivatePortal(transform.position + transform.forward, portalOUT.transform.position, false);
    }

    public void SetInStorm(bool isInStorm)
    {
        this.isInStorm = isInStorm;
    }

    public void DisablePortalTarget()
    {
        portalIN.SetActive(false);
        portalOUT.SetActive(false);
    }

    void ResetGunState()
    {
        _timer = 0f;

        SetIsDraw(false);

        portalIN?.SetActive(false);

        portalOUT?.SetActive(false);
        
        loadingIndicator.ResetIndicator();

        // Reloading restarts only when the gun's GameObject is still active in the hierarchy.
        if (!gameObject.activeInHierarchy)
            return;
        
        loadingIndicator.StartLoading();
    }

    public void SetPortalsOnPointsForAI()
    {
        _timer = 0f;
        // AI shots skip the raycast, so the exit is lineLength units straight ahead.
        syncNetworkPortals.CallActivatePortal(transform.position + transform.forward, transform.position + transform.forward * lineLength, true);
    }

    public void ActivatePortals(bool isActivate)
    {
        // Both portals take the gun's current rotation on every call, including when they are
        // being hidden.
        firstPortal.transform.rotation = transform.rotation;
        secondPortal.transform.rotation = transform.rotation;
        
        firstPortal.gameObject.SetActive(isActivate);
        secondPortal.gameObject.SetActive(isActivate);
    }

    public Vector3 GetSecondPortalPosition()
    {
        return secondPortal.transform.position;
    }
    
    /// <summary>
    /// Any portal other than firstPortal, including null, yields the first portal's position.
    /// </summary>
    public Vector3 GetNextPortalPosition(Portal portal)
    {
        if(portal == firstPortal)
            return secondPortal.transform.position;

        return firstPortal.transform.position;
    }

    public void OnPortalEnter()
    {
        ActivatePortals(true);
        loadingIndicator.ResetIndicator();
        // disablePortals clears isCanShot until the pair closes while the indicator reloads
        // alongside it; SetIsDraw needs both before aiming works again.
        StartCoroutine(disablePortals(disactivateTime));
        loadingIndicator.StartLoading();
    }
    
    public void OnPortalEnterAI()
    {
        // The AI path leaves the loading indicator untouched.
        ActivatePortals(true);
        StartCoroutine(disablePortals(disactivateTime));
    }

    public void SetPortalsToPoints(Vector3 point1, Vector3 point2)
    {
        firstPortal.transform.position = point1;
        secondPortal.transform.position = point2;
        OnPortalEnter();
    }
    
    public void SetPortalsToPoints(Vector3 point1, Vector3 point2, bool isForAI)
    {
        firstPortal.transform.position = point1;
        secondPortal.transform.position = point2;

        if (!isForAI)
        {
            OnPortalEnter();
        }
        else
        {
            OnPortalEnterAI();
        }
    }

    void setDefaultPortals()
    {
        Vector3 point1 = transform.position + transform.forward * defaultDistance;
        
        // point2 is an offset, not a world position. The call resolves to setPortals(Vector3,
        // Vector3), which places the pair at point1 minus and plus that offset.
        Vector3 point2 = transform.forward * defaultOffset;

        setPortals(point1, point2);
    }

    void setDefaultPortals(Vector3 position)
    {
        Vector3 point2 = transform.forward * defaultOffset;

        setPortals(position, point2);
    }

    /// <summary>
    /// The entry sits two units short of hitPoint on the line from the gun. The exit is hitPoint
    /// mirrored through the world origin and shifted two units along that same line.
    /// </summary>
    void setPortals(Vector3 hitPoint)
    {
        firstPortal.transform.position = hitPoint - (hitPoint - transform.position).normalized * 2;
        secondPortal.transform.position = Vector3.zero - hitPoint + (hitPoint - transform.position).normalized * 2;
        
        OnPortalEnter();
    }

    void setPortals(Vector3 hitPoint, Vector3 size, float disctance)
    {
        // Flattening hitPoint to the gun's height keeps both portals level with the snake.
        hitPoint.y = transform.position.y;
        
        // The entry sits half the distance before hitPoint, and the exit sits
        // distanceFromHitedBody + size.y beyond it, e.g. 2 + 1 = 3 units for a body one unit tall.
        firstPortal.transform.position = hitPoint - (hitPoint - transform.position).normalized * disctance / 2;
        secondPortal.transform.position = hitPoint + (hitPoint - transform.position).normalized * (distanceFromHitedBody + size.y);
        
        OnPortalEnter();
    }
    
    void setPortals(Vector3 hitPoint, Vector3 size)
    {
        hitPoint.y = transform.position.y;
        
        // The pair straddles hitPoint symmetrically, one size offset on each side.
        firstPortal.transform.position = hitPoint - size;
        secondPortal.transform.position = hitPoint + size;
        
        OnPortalEnter();
    }

    IEnumerator disablePortals(float waitTime = 5f)
    {
        // Shooting stays blocked for as long as this coroutine runs.
        isCanShot = false;
        var timer = 0f;

        // Polled at each frame end. If the snake hasn't entered by waitTime seconds, the pair
        // closes and shooting reopens without the waits below.
        while (!snakeController.IsSnakeInPortal)
        {
            yield return Yielders.EndOfFrame;
            timer += Time.deltaTime;
            if (timer >= waitTime)
            {
                ActivatePortals(false);
                isCanShot = true;
                yield break;
            }
        }

        // Once the snake is inside, the pair stays open until it is fully out, then for one more
        // second.
        yield return new WaitUntil(() => snakeController.SnakeOutOfPortal());

        yield return Yielders.Get(1f);
        
        ActivatePortals(false);

        isCanShot = true;
    }

    public void SetHelmet(Sprite helmetSprite, HelmetStoreConfig.HelmetConfig.HelmetLayer layer)
    {
        // The sorting layer name is taken from the enum member's name.
        this.helmetSprite.sortingLayerName = layer.ToString();
        this.helmetSprite.sprite = helmetSprite;
    }

    public void Play()
    {
    }

    public void Replay()
    {
        // Restores a loaded, shootable gun with the pair hidden, without touching the helmet.
        loadingIndicator.SetAsFull();
        
        ActivatePortals(false);

        isCanShot = true;
    }

    public void AnimateHelmetOnDie()
    {
        // Detached from the gun, the helmet is tweened by DOTween over one second to a random
        // local point whose x and z are each an integer from 0 to 4.
        helmetSprite.transform.SetParent(transform.parent);
        helmetSprite.transform.DOLocalMove(new Vector3(Random.Range(0, 5), 0, Random.Range(0, 5)), 1f);
        helmetSprite.transform.localRotation = Quaternion.Euler(0, 0, 0);
    }
    
    public void OnDie()
    {
        AnimateHelmetOnDie();
        
        // Hides the target markers and restarts reloading; the portal pair is left as it was.
        ResetGunState();
    }

    public void GameOver()
    {
    }

    private void OnDisable()
    {
        // The pair exists only once Init has run.
        if (firstPortal != null)
            ActivatePortals(false);
        
        // The helmet is hidden on every disable.
        helmetSprite.gameObject.SetActive(false);
    }
}
