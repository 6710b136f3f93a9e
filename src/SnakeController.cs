/*
 * Drives one snake: a head that moves forward at walking or running speed and turns toward a
 * target, plus a list of pooled SnakeBody parts, each set up with the transform of the part before
 * it. Init builds the starting body and starts two coroutines, one scanning for orbs in front of
 * the head and one refreshing the info display. Eating orbs and hitting snakes or walls go through
 * CallCollisionRPC. It either calls OnTrigger directly or, when this client owns the network view,
 * sends an OnCollision RPC to all clients; OnTrigger then grows the body or ends the game. Running
 * sheds tail parts as orbs and shrinks the scale, and dying breaks the body into orbs over several
 * physics frames. For remote copies, OnPhotonSerializeView stores the received position, rotation
 * and state, and UpdatePositionSync extrapolates toward them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using Snake.Managers;
using UniRx;
using UnityEngine;
using Photon;
using Gameplay;
using Snake.GUI.Effects;

public class SnakeController : Photon.MonoBehaviour, IGameplay
{
	#region Events

	public event GameOverHandler OnSnakeDie;

	public event GameOverHandler OnGameOver;

	public event GameOverKillerHandler OnGameOverKiller;

    public event AddBodyPartHandler OnAddBodyPart;

	public event TeleportHandler OnTeleport;

	public event AddBodyPartHandler OnEatOrb;

	public event DamageHandler OnDamage;

	public event DamageHandler OnRecover;
	#endregion Events

	#region Delegates

	public delegate void GameOverHandler();

	public delegate void GameOverKillerHandler(Transform killerTransform, string killerName);

	public delegate void AddBodyPartHandler(int length);

	public delegate void TeleportHandler();

	/// <summary>
	/// Stoped is set only by the death sequence, and MoveForward keeps Running only while the body
	/// is longer than the start count.
	/// </summary>
	public enum MovementState
	{
		Walking,
		Running,
		Stoped
	}

    public delegate void DamageHandler();
    #endregion

    #region Members

    /// <summary>
    /// Also used as the display name and SnakeInfo id, to ignore collisions with this snake's own
    /// body, and to match portals belonging to this snake.
    /// </summary>
    public string SnakeID { get; private set; }

    public MovementState SnakeMovementState { get; private set; }

	public List<SnakeBody> SnakeBodyPart { get; private set; }

    public bool IsSnakeInPortal { get; private set; }

    /// <summary>
    /// Set on teleport so that the next RotateDirection call skips its turn once, keeping the exit
    /// rotation applied by goToNextPortal.
    /// </summary>
    public bool IsBonuncByPortal { get; private set; }

    public bool IsDead { get; private set; }

	public SnakeInfo SnakeInfo => snakeInfo;

	public float RotationSpeed => rotationSpeed;

	public float RunMultiplier => m_RunMultiplier;

    Vector3 pos;

	[Space]
	[Header("Snake Movement")]
	[SerializeField]
	float m_Speed = 3.5f;
	[SerializeField]
	float rotationSpeed = 5.0f;
	[SerializeField]
	float m_RunMultiplier = 4;
	/// <summary>
	/// Computed in Init as m_Speed * m_RunMultiplier, for example 3.5 * 4 = 14. Setup does not
	/// touch it, so Setup must come before Init for new values to affect running.
	/// </summary>
	float _runningSpeed = 5.0f;

	[Space]
	[Header("Snake Body")]
	[SerializeField]
	SnakeBody m_SnakeBodyPart;
	/// <summary>
	/// Number of parts createSnakeBody builds. Running cannot shed parts once the body is down to
	/// this count. A boosted Init adds 10 to it.
	/// </summary>
	[Range(2, 100)]
    [SerializeField]
    int m_StartBodyPartsCount = 1;
	[SerializeField]
	SphereCollider headCollider;
	[SerializeField]
	SpriteRenderer sprite;
	/// <summary>
	/// Counts eaten units between head scale-ups in chageBodyScale, and lost parts between
	/// scale-downs in loseBodyPart.
	/// </summary>
	[Range(0, 100)]
    [SerializeField]
    int m_ScaleAfter = 40;
    /// <summary>
    /// Scale step. With 0.01 and m_ScaleAfter at 40, every 40 orb units eaten raise currentScale by
    /// 0.01.
    /// </summary>
    [Range(0, 1)]
    [SerializeField]
    float m_HeadScaleFactor = 0.01f;
	
    [SerializeField]
    float maxScale = 5;
	[SerializeField]
	int maxBodyLength = 1000;
	[SerializeField]
	int m_LastPartScaleCount = 3;
	[SerializeField]
	SnakeInfo snakeInfo;
	[SerializeField]
	SnakeInfoDisplay infoDisplayPrefab;
	[SerializeField]
	SkinStoreConfig.SkinConfig m_SnakeBodyConfig;
	[Space]
	[Header("Movement Synching")]
	[SerializeField]
	float movementSmoothness = 5.0f;
	[SerializeField]
	float rotationSmoothness = 180.0f;
	/// <summary>
	/// Distance beyond which a remote copy jumps straight to the received position instead of
	/// blending toward it.
	/// </summary>
	[SerializeField]
	float teleport = 3.0f;

	/// <summary>
	/// SetupSyncRate writes these to the global PhotonNetwork settings, so the last snake to call
	/// it sets the rate for the whole client.
	/// </summary>
	[SerializeField]
	int sendRate = 20;
    [SerializeField]
    int sendRateOnSerialize = 20;

	[Space]
	[Header("Orbs Eating and Losing")]
	[SerializeField]
	float m_RemovePartTime = 1.0f;
	[SerializeField]
	float orbsCheckingUpdateTime = 0.1f;
	/// <summary>
	/// Added to _hitDistance, which is half the head scale, to give the orb scan radius.
	/// </summary>
	[SerializeField]
	float m_OrbEatingRadius = 0.7f;

	[SerializeField]
	GameObject pupilLeft;
	[SerializeField]
	Transform pupilLeftPivot;
	[SerializeField]
	GameObject pupilRight;
	[SerializeField]
	Transform pupilRightPivot;

	SnakeBodyConfig.GradientMove _snakeGradient;

	SnakeInfoDisplay display;
	/// <summary>
	/// Holds the orb-check, info-update and death coroutines. It is cleared in OnDisable and at the
	/// end of bodyDie.
	/// </summary>
	CompositeDisposable disposables = new CompositeDisposable();

	int _currentMaterialIndex;
	bool isCanAddBodyPart;
    int _lastPartCurrentScale;
    float _lastPartScaleFactor;
    /// <summary>
    /// One counter serves both directions: chageBodyScale counts it up and loseBodyPart counts it
    /// down.
    /// </summary>
    int _scaleAfter;
    Vector3 _lastPartScaleVector;
    Portal _currentPortal;
    /// <summary>
    /// False while teleportBodyParts carries the body through a portal; portal hits are ignored
    /// until the tail starts teleporting.
    /// </summary>
    bool _isCanTeleport;
    Vector3 _rotVector;
    /// <summary>
    /// Counts eaten orb units, not parts. Parts lost while running do not lower it, and it keeps
    /// rising past maxBodyLength.
    /// </summary>
    int length;

    RaycastHit _hit;
    /// <summary>
    /// Half the head scale. It widens the orb scan and sets the spread of death orbs.
    /// </summary>
    float _hitDistance;

    bool isInited;

	[SerializeField] private LayerMask collisionLayers;

	private Vector3 networkPosition;
	private Quaternion networkRotation;
	private double lastNetworkDataReceivedTime;
	private float pingInSeconds;
	private float timeSinceLastUpdate;
	private float totalTimePassed;
	private float speed;
	private Vector3 exterpolateTargetPosition;
	private Vector3 newPosition;
	/// <summary>
	/// Set by the first received network update. Until then UpdatePositionSync does nothing, so a
	/// remote copy never extrapolates from an unset position.
	/// </summary>
	private bool isStartedMovement;
	private PhotonView view;

	public double NetworkDeltaTime { get; private set; }

	[SerializeField] private float _removeTime;

	private float overTime = 6;

	private float followSpeed;
	private OrbController orb;
	
	[SerializeField] private LayerMask orbsLayar;
	private Vector3 _orbSpeed;
	private Vector3 _headStartScale;
	private float currentScale;
	
	private float runMultiplier = 1.8f;
	private SnakeBody snakeBody;
	private SnakeController snake;

    #endregion Members

    #region Methods
    /// <summary>
    /// Return true if head keeps continuous movement
    /// </summary>
    public bool SnakeOutOfPortal()
    {
        return _isCanTeleport;
    }

    public void SetMovementState(MovementState state)
    {
        this.SnakeMovementState = state;
    }
	/// <summary>
	/// For the run multiplier to reach _runningSpeed, this must run before Init.
	/// </summary>
	public void Setup(float speed, float rotSpeed, float runMultiplier)
	{
		m_Speed = speed;
		rotationSpeed = rotSpeed;
		m_RunMultiplier = runMultiplier;
	}
	
    /// <summary>
    /// Order matters: the body list and colour state must exist before createSnakeBody, and
    /// snakeInfo must exist before createSnakeBody sets its length. Each boosted call adds ten more
    /// to the serialized start count on this component.
    /// </summary>
    public void Init(PhotonView view, string snakeID, SkinStoreConfig.SkinConfig bodyConfig,bool isBoosted = false)
    {
	    this.view = view;
		m_SnakeBodyConfig = bodyConfig;
		if (isBoosted) {
			m_StartBodyPartsCount += 10;
		}
        SnakeID = snakeID;
		headCollider = GetComponent<SphereCollider> ();
        SnakeBodyPart = new List<SnakeBody>();
        _rotVector = new Vector3();
        // These are the quaternion's x and y components, not Euler angles; MoveRotation later
        // overwrites y with an angle in degrees.
        _rotVector.x = transform.rotation.x;
        _rotVector.y = transform.rotation.y;
		_headStartScale = transform.localScale;
		currentScale = transform.localScale.x;
		SnakeMovementState = MovementState.Walking;
		_runningSpeed = m_Speed * m_RunMultiplier;
		_currentMaterialIndex = 0;
		_snakeGradient = SnakeBodyConfig.GradientMove.up;
		setBodyColor(sprite);
		snakeInfo = new SnakeInfo(snakeID, snakeID, true);
		length = 0;
		createSnakeBody();
		isCanAddBodyPart = true;
		_isCanTeleport = true;
		_hitDistance = transform.localScale.x / 2;
		isInited = true;
        // Both coroutines are added to disposables, so clearing it stops them.
        Observable.FromCoroutine(checkingOrbs).Subscribe().AddTo(disposables);
        display = Instantiate<SnakeInfoDisplay>(infoDisplayPrefab, transform.parent);
        display.Setup(transform, SnakeID, SnakeInfo.runk.ToString());
        Observable.FromCoroutine(updateInfo).Subscribe().AddTo(disposables);
    }
    
    /// <summary>
    /// Same setup without a network view or boost. With view null, CallCollisionRPC applies
    /// collisions locally through OnTrigger.
    /// </summary>
    public void Init(string snakeID, SkinStoreConfig.SkinConfig bodyConfig)
    {
	    m_SnakeBodyConfig = bodyConfig;
        SnakeID = snakeID;
		headCollider = GetComponent<SphereCollider> ();
        SnakeBodyPart = new List<SnakeBody>();
        _rotVector = new Vector3();
        _rotVector.x = transform.rotation.x;
        _rotVector.y = transform.rotation.y;
		_headStartScale = transform.localScale;
		currentScale = transform.localScale.x;
		SnakeMovementState = MovementState.Walking;
		_runningSpeed = m_Speed * m_RunMultiplier;
		_currentMaterialIndex = 0;
		_snakeGradient = SnakeBodyConfig.GradientMove.up;
		setBodyColor(sprite);
		snakeInfo = new SnakeInfo(snakeID, snakeID, true);
		length = 0;
		createSnakeBody();
		isCanAddBodyPart = true;
		_isCanTeleport = true;
		_hitDistance = transform.localScale.x / 2;
		isInited = true;
        Observable.FromCoroutine(checkingOrbs).Subscribe().AddTo(disposables);
        display = Instantiate<SnakeInfoDisplay>(infoDisplayPrefab, transform.parent);
        display.Setup(transform, SnakeID, SnakeInfo.runk.ToString());
        Observable.FromCoroutine(updateInfo).Subscribe().AddTo(disposables);
    }

    public void UpdateBodyParts()
    {
        if (IsDead) return;
        // Count is read once, and parts move in list order starting from the one attached to the
        // head.
        for (int count = SnakeBodyPart.Count, j = 0; j < count; j++)
        {
			SnakeBodyPart[j].Move();
        }
    }

    public void MoveForward()
    {
        if (IsDead) return;
		pos = transform.position;
		// Running needs more parts than the start count. Otherwise the state drops back to Walking
		// and the part-drop timer restarts from zero.
		if (SnakeMovementState == MovementState.Running)
		{
			if (SnakeBodyPart.Count > m_StartBodyPartsCount)
			{
				pos += transform.forward * _runningSpeed * Time.deltaTime;
                // Movement stays on the y = 0 plane.
                pos.y = 0;
				transform.position = pos;
				loseBodyPart();
				return;
			}
		}
		SnakeMovementState = MovementState.Walking;
		pos += transform.forward * m_Speed * Time.deltaTime;
        pos.y = 0;
        transform.position = pos;
		_removeTime = 0;
    }

	public void Rotate(Vector3 targetPos)
	{
        if (IsDead) return;
		targetPos.y = transform.position.y;
		RotatePupils(targetPos);
		var targetDirection = (targetPos - transform.position).normalized;
		float rSpeed = rotationSpeed * Time.deltaTime;
		// RotateTowards limits each frame's turn to rotationSpeed * deltaTime radians; with 5 and
		// 0.02 s that is 0.1 rad.
		var newDirection = Vector3.RotateTowards(transform.forward, targetDirection, rSpeed, 0.0f);
		transform.rotation = Quaternion.LookRotation(newDirection);
    }

    public void RotateDirection(Vector3 direction)
    {
        if (IsDead) return;
        direction.y = transform.position.y;
        RotatePupils(direction);
        // After a teleport, the first call only moves the pupils, so the exit heading survives one
        // frame of input.
        if (IsBonuncByPortal)
        {
            IsBonuncByPortal = false;
            return;
        }
        float rSpeed = rotationSpeed * Time.deltaTime;
        var newDirection = Vector3.RotateTowards(transform.forward, direction, rSpeed, 0.0f);
        transform.rotation = Quaternion.LookRotation(newDirection);
    }

    public void MoveRotation(InputManager input)
    {
        if (IsDead) return;
        if (input.IsHorizontalKeyPressed())
        {
            // The negated input rotation is used as the Euler yaw, replacing the heading outright
            // rather than turning gradually.
            _rotVector.y = -input.Rotation;
            transform.rotation = Quaternion.Euler(_rotVector);
        }
    }

    public void MoveRotation(float angle)
    {
        if (IsDead) return;
        _rotVector.y = angle;
        transform.rotation = Quaternion.Euler(_rotVector);
    }

    public void RotatePupils(Vector3 rotateDirection)
	{
		// Both pupils get the same local offset, at most 0.1 units along the direction, with z
		// taken from the head's world y.
		var pupilPosition = rotateDirection.normalized * 0.1f;
		pupilPosition = Vector3.ClampMagnitude(pupilPosition, 0.1f);
		pupilPosition.z = transform.position.y;
		pupilRight.transform.localPosition = pupilPosition;
		pupilLeft.transform.localPosition = pupilPosition;
	}

    /// <summary>
    /// Index 0, or any lower index, returns the head; index n returns part n-1, which the new part
    /// follows.
    /// </summary>
    public Transform GetPriviusBodyPartTransform(int index)
    {
        if (index <= 0) 
            return transform;

        return SnakeBodyPart[index - 1].transform;
    }

    public Vector3 GetPriviusBodyPartPosition(int index)
    {
        // An index equal to Count returns the last part; only indexes above Count fall back to the
        // head.
        if (index > SnakeBodyPart.Count) return transform.position;
        if (index == 0)
            return transform.position;

        return SnakeBodyPart[index - 1].transform.position;
    }

    /// <summary>
    /// Returns null for the head slot 0 and for indexes above Count. Negative indexes index the
    /// list at -2 or lower and throw.
    /// </summary>
    public SnakeBody GetPriviusBodyPart(int index)
    {
        if (index > SnakeBodyPart.Count)
            return null;
        if (index == 0)
            return null;

        return SnakeBodyPart[index - 1];
    }

    public Vector3 GetHeadPosition()
    {
        return transform.position;
    }

    void createSnakeBody()
	{
		if (SnakeBodyPart == null) 
			SnakeBodyPart = new List<SnakeBody>();
		
        for (int i = 0; i < m_StartBodyPartsCount; i++) {

			createBodyPart(i);
		}

        // length is still 0 here, so listeners are told 0 even though the starting parts exist.
        snakeInfo.SetLength(length);

        OnAddBodyPart?.Invoke(length);
	}

    void CleanSnakeBody()
    {
        SnakeBodyPart.Clear();
    }

    /// <summary>
    /// Paints with the current colour, then steps the index, bouncing between the ends of the
    /// array. With three colours, successive parts get 0, 1, 2, 1, 0, 1.
    /// </summary>
    void setBodyColor(SpriteRenderer renderer)
    {
		renderer.color = m_SnakeBodyConfig.bodyConfig.Colors [_currentMaterialIndex];

		switch (_snakeGradient)
		{
			case SnakeBodyConfig.GradientMove.up: 
				// A single colour leaves nowhere to step to.
				if (_currentMaterialIndex < m_SnakeBodyConfig.bodyConfig.Colors.Length - 1)
					_currentMaterialIndex++; 
				break;
			
			case SnakeBodyConfig.GradientMove.dowm: 
				_currentMaterialIndex--; 
				break;
		}

		if (_currentMaterialIndex <= 0)
		{ 
			_snakeGradient = SnakeBodyConfig.GradientMove.up;
		} 
		else if (_currentMaterialIndex >= m_SnakeBodyConfig.bodyConfig.Colors.Length - 1)
		{
			_snakeGradient = SnakeBodyConfig.GradientMove.dowm;
		}
    }

    void createBodyPart(int index)
    {
        SnakeBody part = GameManager.Instance.PoolManager.SnakeBodyPart.GetInstance();
		part.gameObject.SetActive(true);
		part.transform.SetParent(transform.parent);
		
		setBodyColor(part.Sprite);
		// The part is linked to the current last entry before being appended, so parts chain head,
		// 0, 1 and so on.
		part.Init(index, SnakeID, this, GetPriviusBodyPartTransform(SnakeBodyPart.Count), false);
        SnakeBodyPart.Add(part);
    }

    void addBodyPart()
    {
		// Beyond maxBodyLength no parts are added, although eatOrb still scales the head and
		// counts length.
		if (IsDead || SnakeBodyPart.Count >= maxBodyLength) 
			return;
		
        SnakeBody part = GameManager.Instance.PoolManager.SnakeBodyPart.GetInstance();
        part.gameObject.SetActive(true);
        part.transform.SetParent(transform.parent);

        setBodyColor(part.Sprite);
        part.Init(SnakeBodyPart.Count, SnakeID, this, GetPriviusBodyPartTransform(SnakeBodyPart.Count), true);
        // New parts take the current scale so they match a grown head.
        part.ScaleBody(currentScale);
        // During a teleport, the new tail is chained to the old tail's teleport action so that it
        // follows the body through the portal.
        if (IsSnakeInPortal)
        {
            SnakeBodyPart[SnakeBodyPart.Count - 1].AddTeleportAction(part.Teleport);
        }
        SnakeBodyPart.Add(part);
    }

    void loseBodyPart()
	{
		// Advances by fixedDeltaTime per call. With 0.02 and m_RemovePartTime at 1, a part drops
		// after about 50 running calls.
		_removeTime += Time.fixedDeltaTime;
        isCanAddBodyPart = true;
        if (_removeTime <= m_RemovePartTime) return;
		
        removeLastPart();
        _removeTime = 0;
        _scaleAfter--;
        // Scale shrinks only after every m_ScaleAfter lost parts and is never set below 1.
        if (_scaleAfter > 0 || currentScale <= 1) return;
	
        _lastPartCurrentScale = 0;
        _scaleAfter = m_ScaleAfter;
        currentScale -= m_HeadScaleFactor;
        if (currentScale < 1)
            currentScale = 1f;
        transform.localScale = Vector3.one * currentScale;
        _hitDistance = currentScale / 2;
        for (int i = 0; i < SnakeBodyPart.Count; i++)
        {
            SnakeBodyPart[i].ScaleBody(currentScale);
        }
    }

    void createOrb(Vector3 orbPos, bool isOnline = true)
    {
        // Only x and z reach the orb manager, and the orb uses this snake's skin config.
        GameManager.Instance.OrbManager.AddOrb(orbPos.x, orbPos.z , m_SnakeBodyConfig, true );
	}
	
    Transform getLastPart()
    {
        return SnakeBodyPart[SnakeBodyPart.Count - 1].transform;
    }
	
    /// <summary>
    /// Needs a non-empty list. The tail becomes an orb at its position, then goes back to the pool
    /// hidden.
    /// </summary>
    void removeLastPart()
	{
		var part = SnakeBodyPart[SnakeBodyPart.Count - 1];
		createOrb(part.transform.position);
		SnakeBodyPart.RemoveAt (SnakeBodyPart.Count-1);
		GameManager.Instance.PoolManager.SnakeBodyPart.Consume (part);
		part.gameObject.SetActive(false);
   }

    void chageBodyScale()
    {
        if (currentScale > maxScale) return;

        isCanAddBodyPart = false;
        isCanAddBodyPart = true;
        _scaleAfter++;
        // With m_ScaleAfter at 40, the 40th call resets the counter and adds m_HeadScaleFactor to
        // the head and every part.
        if (_scaleAfter < m_ScaleAfter) return;

        _scaleAfter = 0;
        currentScale += m_HeadScaleFactor;
        transform.localScale = Vector3.one * currentScale;
        _hitDistance = currentScale /2;
        for (int i = 0;i < SnakeBodyPart.Count; i++)
        {
            SnakeBodyPart[i].ScaleBody(currentScale);
		}
    }

	void chageLastPartScale()
	{
		_lastPartScaleFactor = transform.localScale.x / m_LastPartScaleCount;
		_lastPartCurrentScale++;
		getLastPart ().localScale = Vector3.one * (_lastPartScaleFactor * _lastPartCurrentScale);
    }

    void checkForEatingOrbs()
    {
		// The scan radius grows with head size, and only orbs within 60 degrees either side of
		// forward are eaten.
		var orbs = Physics.OverlapSphere (transform.position, m_OrbEatingRadius + _hitDistance, orbsLayar);
        for (int i = 0; i < orbs.Length; i++)
        {
            float angle = Vector3.SignedAngle(transform.forward, orbs[i].transform.position - transform.position, Vector3.up);
            if (angle < 60 && angle > -60)
                EatThisOrb(orbs[i].gameObject);
        }
    }

    public void EatThisOrb(GameObject orbCtrl)
    {
		// Setting layer 0 keeps later scans from picking up the orb again, as long as orbsLayar
		// excludes layer 0.
		orbCtrl.layer = 0;
        var orb = orbCtrl.GetComponent<OrbController>();
        orb.AnimateOnEat();
        orb.StartGoToSnak(transform);
        OnEatOrb?.Invoke(orb.Factor);
        // Growth happens when the collision reaches OnTrigger; OnEatOrb only notifies listeners.
        CallCollisionRPC(orb.tag, orb.Factor);
    }

    IEnumerator checkingOrbs()
    {
        // Runs every orbsCheckingUpdateTime seconds while active and stops on death.
        while (gameObject.activeInHierarchy)
        {
            if (IsDead) yield break;
            checkForEatingOrbs();
            yield return Yielders.Get(orbsCheckingUpdateTime);
        }
    }

    void eatOrb()
    {
        if (isCanAddBodyPart)
            addBodyPart();
        chageBodyScale();
		length++;
		snakeInfo.SetLength(length);
		OnAddBodyPart?.Invoke(length);
    }
    /// <summary>
    /// Applies one growth step per orb unit. A factor of 0 grows nothing but still updates
    /// SnakeInfo and raises OnAddBodyPart.
    /// </summary>
    void eatOrb(int orbFactor)
    {
        for(int i = 0; i < orbFactor; i++)
        {
            if (isCanAddBodyPart)
                addBodyPart();
            chageBodyScale();
            length++;
        }
        snakeInfo.SetLength(length);
        OnAddBodyPart?.Invoke(length);
    }
    /// <summary>
    /// The head jumps first. Setting IsSnakeInPortal makes parts added meanwhile join the teleport
    /// chain.
    /// </summary>
    void goToNextPortal()
    {
        OnTeleport?.Invoke();
        IsSnakeInPortal = true;
        IsBonuncByPortal = true;
        transform.position = _currentPortal.NextPortal;
        MoveRotation(_currentPortal.NextPortalRotation);
        StartCoroutine(teleportBodyParts());
    }

    IEnumerator teleportBodyParts()
    {
        _isCanTeleport = false;
        for (int i = 0; i < SnakeBodyPart.Count; i++)
        {
            // Only the first part is teleported here. Each part gets the next part's Teleport as
            // an action, forming a chain down to the tail.
            if (i == 0)
            {
                SnakeBodyPart[i].Teleport(_currentPortal.transform.position, _currentPortal.NextPortal);
            }
            if (i + 1 < SnakeBodyPart.Count)
            {
                SnakeBodyPart[i].AddTeleportAction(SnakeBodyPart[i + 1].Teleport);
            }
        }
        // Waits one physics step at a time until the tail reports StartTeleporting, which needs at
        // least one part to exist.
        while (SnakeBodyPart[SnakeBodyPart.Count - 1].BodyTeleportState != SnakeBody.TeleportState.StartTeleporting)
        {
            yield return Yielders.FixedUpdate;
        }
        IsSnakeInPortal = false;
        _isCanTeleport = true;
    }
    public void Play()
    {

    }

    /// <summary>
    /// Restores the starting head scale, activates the object and clears IsDead.
    /// </summary>
    public void Replay()
	{
		transform.localScale = _headStartScale;
		gameObject.SetActive (true);
		IsDead = false;
    }

    public void GameOver()
    {
        OnDie();
    }

    public void OnDie()
    {
        // The guard makes repeated collisions start only one death sequence.
        if (IsDead) return;
        snakeInfo.SetIsAlive(false);
        IsDead = true;
        Observable.FromCoroutine(bodyDie).Subscribe().AddTo(disposables);
    }
    
    IEnumerator bodyDie()
    {
        sprite.gameObject.SetActive(false);
        headCollider.enabled = false;
        createOrb(transform.position, true);
        OnSnakeDie?.Invoke();
        SnakeMovementState = MovementState.Stoped;
        
        int index = 0;
        // Removes roughly fixedDeltaTime times the body length per physics frame. For example,
        // 0.02 * 120 parts = 2.4, truncated to 2 parts a frame, with a minimum of 1.
        int deleteCount = (int) (Time.fixedDeltaTime * SnakeBodyPart.Count);
        if (deleteCount == 0) deleteCount = 1;
        while (index < SnakeBodyPart.Count)
        {
            var batchEnd = index + deleteCount;
            if (batchEnd > SnakeBodyPart.Count)
            {
                // The last batch is trimmed to the parts that remain.
                deleteCount = SnakeBodyPart.Count - index;
                batchEnd = SnakeBodyPart.Count;
            }
            for (int i = index; i < batchEnd; i++)
            {
                // Every third part leaves an orb, shifted along its forward-plus-right direction
                // by a random amount of up to half _hitDistance either way.
                if (i % 3 == 0)
                {
                    float rand = UnityEngine.Random.Range(-_hitDistance / 2, _hitDistance / 2);
                    createOrb(SnakeBodyPart[i].transform.position - (SnakeBodyPart[i].transform.forward + SnakeBodyPart[i].transform.right) * rand);
                }
                // Parts stay in the list, pooled and hidden, until CleanSnakeBody runs a second
                // after OnGameOver.
                GameManager.Instance.PoolManager.SnakeBodyPart.Consume (SnakeBodyPart[i]);
				SnakeBodyPart[i].gameObject.SetActive(false);
            }

            index += deleteCount;
            yield return Yielders.FixedUpdate;

        }
        OnGameOver?.Invoke();
        yield return new WaitForSeconds(1);
        CleanSnakeBody();
		gameObject.SetActive(false);

        // Clearing stops the orb check and info coroutines but keeps the disposable usable, as
        // OnDisable's does, so a replayed or new snake's coroutines run.
        disposables.Clear();
    }

    void OnTriggerEnter(Collider col)
    {
        if (!isInited) return;
        if (IsDead) return;
        checkCollision(col.transform);
    }

    /// <summary>
    /// Raises OnDamage on every physics step spent inside a DeadZone; leaving it raises OnRecover
    /// in OnTriggerExit.
    /// </summary>
    void OnTriggerStay(Collider col)
    {
	    if (col.CompareTag("DeadZone"))
	    {
		    OnDamage?.Invoke();
	    }
    }
    
    void OnTriggerExit(Collider col)
    {
        if (!isInited) return;

        if (IsDead) return;
        switch (col.tag)
        {
	        case "DeadZone":
		        OnRecover?.Invoke();
		        break;
        }
    }
    
    /// <summary>
    /// Applies a collision outcome. Orb grows the snake by orbFactor, Player, Wall and SnakeBody
    /// end the game, and other tags do nothing.
    /// </summary>
    public void OnTrigger(string colTag, int orbFactor = 0)
    {
        if (!isInited) return;
        if (IsDead) return;
        switch (colTag)
        {
            case "Orb": 
                eatOrb(orbFactor);
                break;

            case "Player":
	            GameOver();
                break;

            case "Wall":
                GameOver();
                break;
                
            case "SnakeBody":
	            GameOver();
                break;
        }
    }

    private void checkCollision(Transform hitTransform)
    {
        string tag = hitTransform.tag;
        switch (tag)
	    {
		    case "SnakeBody":
			    snakeBody = hitTransform.GetComponent<SnakeBody>();
			    if (snakeBody != null)
			    {
				    // Contact with this snake's own body is ignored. Otherwise the other snake's
				    // head is credited an elimination, and this snake reports its killer.
				    if (snakeBody.SnakeID != SnakeID) {
					    snakeBody.Head.SnakeInfo.AddEliminationsCount(1);
					    OnGameOverKiller?.Invoke(snakeBody.HeadTransform, "SNAKED BY " + snakeBody.SnakeID);
					    CallCollisionRPC(tag);
				    }
			    }
			    break;
		    
		    case "Player":
			    snake = hitTransform.GetComponent<SnakeController>();
			    if (snake != null)
			    {
				    // Dead snakes and this snake itself do not count as killers.
				    if (snake.SnakeID != SnakeID && !snake.IsDead)
				    {
					    snake.SnakeInfo.AddEliminationsCount(1);
					    OnGameOverKiller?.Invoke(snake.transform, "SNAKED BY " + snake.SnakeID);
					    CallCollisionRPC(tag);
				    }
			    }
			    break;
		    
		    case "Wall":
			    OnGameOverKiller?.Invoke(null, "Caught By The Storm".ToUpper());
				CallCollisionRPC(tag);
		        break;

		    case "Portal":

			    // Only open portals carrying this snake's ID are used, and the portal is closed
			    // before the jump.
			    if (!_isCanTeleport) return;
			    
			    Portal portal = hitTransform.GetComponent<Portal>();
			    if (portal.PortalID != SnakeID) return;
			    if (!portal.IsOpen) return;
			    portal.ClosePortal();
			    _currentPortal = portal;
			    goToNextPortal();
			    break;
	    }
    }
    
    /// <summary>
    /// AllBuffered keeps the call for clients that join later. Clients that do not own the view
    /// send nothing.
    /// </summary>
    void CallCollisionRPC(string colTag)
    {
	    // A snake set up without a network view applies its collision itself.
	    if (view == null) OnTrigger(colTag);
		else if(view.isMine)
	    view.RPC("OnCollision", PhotonTargets.AllBuffered, colTag);
    }
	
    void CallCollisionRPC(string colTag, int orbFactor)
    {
	    if (view == null) OnTrigger(colTag, orbFactor);
	    else if(view.isMine)
	    view.RPC("OnCollision", PhotonTargets.AllBuffered, colTag, orbFactor);
    }
	
	
	public void SetupSyncRate()
	{
		PhotonNetwork.sendRate = sendRate;
		PhotonNetwork.sendRateOnSerialize = sendRateOnSerialize;
	}
	
	/// <summary>
	/// Does nothing on inactive objects or before the first network update arrives.
	/// </summary>
	public void UpdatePositionSync () {
		if (!gameObject.activeInHierarchy)
			return;
	    
		if(!isStartedMovement) return;
		SetMovementState(SnakeMovementState);
		SmoothMovement();
	}

	private void SmoothMovement()
	{
		if (!view.isMine) {
			UpdateNetworkPosition ();
			UpdateNetworkRotation ();
		}
	}

	private void UpdateNetworkPosition()
	{
		// Extrapolation covers ping plus time since the last packet. With 80 ms ping and 0.05 s
		// since the packet, that is 0.13 s, so at speed 3.5 the target lies 0.455 units ahead of
		// networkPosition.
		pingInSeconds = PhotonNetwork.GetPing() * 0.001f;
		timeSinceLastUpdate = (float)(PhotonNetwork.time - lastNetworkDataReceivedTime);
		totalTimePassed = pingInSeconds + timeSinceLastUpdate;
        NetworkDeltaTime = totalTimePassed;
		
		speed = m_Speed;
		if (SnakeMovementState == MovementState.Running)
			speed = _runningSpeed;

		exterpolateTargetPosition = networkPosition + transform.forward * speed * totalTimePassed;
		newPosition = Vector3.Lerp (transform.position, exterpolateTargetPosition, Time.deltaTime * speed * totalTimePassed * movementSmoothness);

		// A remote copy that is off by more than teleport units jumps to networkPosition.
		if ((transform.position - exterpolateTargetPosition).sqrMagnitude > teleport * teleport) {
			newPosition = networkPosition;
		}

        newPosition.y = 0;
        transform.position = newPosition;
	}
	
	private void UpdateNetworkRotation()
	{
		// Quaternion.Lerp clamps its factor to 1, and 180 * 5 * 0.02 is 18. At typical frame rates
		// the rotation therefore matches networkRotation at once.
		transform.rotation = Quaternion.Lerp (transform.rotation, networkRotation, rotationSmoothness * Time.deltaTime * movementSmoothness);
	}
	
	public void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info) {
		if (!gameObject.activeInHierarchy)
			return;
		// Read order must match write order: position, rotation, state.
		if (stream.isWriting ) {
			stream.SendNext (transform.position);
			stream.SendNext (transform.rotation);
			stream.SendNext (SnakeMovementState);
		} else {
			networkPosition = (Vector3) stream.ReceiveNext ();
			networkRotation = (Quaternion) stream.ReceiveNext ();
			SnakeMovementState = (MovementState) stream.ReceiveNext ();
			
			lastNetworkDataReceivedTime = info.timestamp;
			isStartedMovement = true;
		}
	}
	
	 /// <summary>
	 /// Refreshes the display's runk text every 0.5 s while the object is active.
	 /// </summary>
	 IEnumerator updateInfo()
    {
        while (gameObject.activeInHierarchy)
        {
            display.UpdateRunk(SnakeInfo.runk.ToString());
            yield return Yielders.Get(0.5f);
        }
	}
	
	/// <summary>
	/// Stops all coroutines held in disposables when the object is disabled.
	/// </summary>
	private void OnDisable()
	{
		disposables.Clear();
	}
	#endregion Methods
}
