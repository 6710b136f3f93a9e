/*
 * Controls one collectible orb. Each Setup overload resets its animation state, records its
 * squared distance from the world origin and assigns an ID; some overloads also set the sprite
 * from a skin and the managers the orb reports to. A reused orb grows back in through AnimateOut.
 * An eaten orb shrinks through AnimateIN and then passes itself to the orbs manager's DeleteOrb.
 * StartGoToSnak separately pulls the orb toward a snake transform until it is close or
 * deactivated.
 */
using Snake.Managers;
using System;
using System.Collections;
using UniRx;
using UnityEngine;

public class OrbController : MonoBehaviour
{
    [SerializeField] private LayerMask orbLayer = 0;
    [SerializeField] private SpriteRenderer m_Sprite = null;
    private Vector2 endSize;
    private OrbsNetworkManager orbsManager;
    private StormManager storm;

    [SerializeField] private int orbFactor = 1;
    /// <summary>
    /// The factor of an orb that a snake leaves (the five-argument Setup with the flag on).
    /// </summary>
    [SerializeField] private int orbFactorMultiplayer = 4;
    [SerializeField] private float checkingUpdateTime = 0.5f;
    /// <summary>
    /// Lets Init skip the grow-in on the first setup, so only a reused orb plays AnimateOut.
    /// </summary>
    private bool firstActivate = true;

    /// <summary>
    /// Squared distance from the world origin, taken at setup or by ColculateDistance, not the true
    /// distance.
    /// </summary>
    public float Distance { get; private set; }
    public int ID { get; private set; }
    public int Factor => orbFactor;

    private CompositeDisposable disposables = new CompositeDisposable();

    private void Awake()
    {
        endSize = m_Sprite.size;
    }

    /// <summary>
    /// The first three overloads find the StormManager with a scene search. The overloads that
    /// don't take orbsManager keep whatever an earlier setup stored, and AnimateIN needs that
    /// manager for DeleteOrb.
    /// </summary>
    public void Setup(int id)
    {
        Init();
        storm = FindObjectOfType<StormManager>();
        ID = id;
    }

    public void Setup(int id, int materialID)
    {
        Init();
        storm = FindObjectOfType<StormManager>();
        ID = id;
        SetMaterialByID(materialID);
    }

    public void Setup(int id, int materialID, OrbsNetworkManager orbsManager)
    {
        Init();
        storm = FindObjectOfType<StormManager>();
        ID = id;
        SetMaterialByID(materialID);
        this.orbsManager = orbsManager;
    }

    public void Setup(int id, int materialID, OrbsNetworkManager orbsManager, StormManager storm)
    {
        Init();
        ID = id;
        SetMaterialByID(materialID);
        this.orbsManager = orbsManager;
        this.storm = storm;
    }

    public void Setup(int id, int materialID, bool multiplayOrbFactor, OrbsNetworkManager orbsManager, StormManager storm)
    {
        Init();
        ID = id;
        SetMaterialByID(materialID);
        this.orbsManager = orbsManager;
        this.storm = storm;
        // Set, not multiplied: a pooled orb reused for the field counts one again.
        orbFactor = multiplayOrbFactor ? orbFactorMultiplayer : 1;
    }

    private void Init()
    {
        // Clearing disposes any animation still running from a previous use before a new one
        // starts.
        disposables.Clear();
        if (!firstActivate)
            Observable.FromCoroutine(AnimateOut).Subscribe().AddTo(disposables);
        firstActivate = false;
        Distance = transform.position.sqrMagnitude;
    }

    private void SetMaterialByID(int id)
    {
        SetupSnakeColor(GameManager.Instance.SkinManager.Skins.SkinConfigs[id].bodyConfig.OrbSprite);
    }

    public void SetupSnakeColor(Sprite sprite)
    {
        m_Sprite.sprite = sprite;
    }

    public void AnimateOnEat()
    {
        Observable.FromCoroutine(AnimateIN).Subscribe().AddTo(disposables);
    }

    public IEnumerator AnimateIN()
    {
        float updateTime = 0.09f;
        float scale = 0;
        Vector2 oneVec = Vector2.one;

        // Starting from 0 the loop runs once: scale becomes -0.18, the size moves 36% of the way
        // toward that, and after the 0.09 s wait the check fails.
        while (scale >= 0)
        {
            scale -= updateTime * 2;
            m_Sprite.size = Vector2.Lerp(m_Sprite.size, oneVec * scale, updateTime * 4);
            yield return Yielders.Get(updateTime);
        }

        if (m_Sprite != null)
            m_Sprite.size = oneVec * 0;

        orbsManager.DeleteOrb(this);
    }

    public IEnumerator AnimateOut()
    {
        m_Sprite.size = Vector2.zero;
        float updateTime = 0.09f;
        float scale = 0;
        Vector2 oneVec = Vector2.one;

        // The this != null check ends the loop if the object is destroyed mid-animation. With
        // endSize.x of 1, scale goes 0.45, 0.9, 1.35, which is three steps, and then the size
        // snaps to endSize.
        while (this != null && scale <= endSize.x)
        {
            scale += updateTime * 5f;
            m_Sprite.size = Vector2.Lerp(m_Sprite.size, oneVec * scale, updateTime * 5);
            yield return Yielders.Get(updateTime);
        }

        if (m_Sprite != null)
            m_Sprite.size = endSize;
    }

    public void ColculateDistance()
    {
        Distance = transform.position.sqrMagnitude;
    }

    private IEnumerator GoToSnake(Transform snakeTransform)
    {
        float dis = (transform.position - snakeTransform.position).sqrMagnitude;
        // Distance is measured before each move, so the loop stops on the step after the squared
        // gap reaches 0.1, roughly 0.32 units.
        while (dis > 0.1f && gameObject.activeInHierarchy)
        {
            dis = (transform.position - snakeTransform.position).sqrMagnitude;
            transform.position = Vector3.Lerp(transform.position, snakeTransform.position, 8 * Time.deltaTime);
            yield return Yielders.FixedUpdate;
        }
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    public void StartGoToSnak(Transform snakeTransform)
    {
        StartCoroutine(GoToSnake(snakeTransform));
    }
}
