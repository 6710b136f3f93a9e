/*
 * Turns player input into the values a snake reads each frame: a rotation built up from the
 * horizontal axis, a walk or run state, and portal button events. Start replaces the EventTrigger
 * entries on the run and portal buttons with listeners that set these values or raise OnPortalDown
 * and OnPortalUp. A double tap on the one-hand controller starts a timed run through a UniRx
 * coroutine. OnEnable and OnDisable keep the subscriptions to SnakeManager.OnGameOver and the
 * double-tap event balanced, and GameOver resets the joystick and the isFirstUp toggle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;

public class InputManager : MonoBehaviour, IGameplay
{

    public delegate void PortalButtonDown();
    public delegate void PortalButtonUp();


    /// <summary>
    /// Raised only while portalButtonIndicator reports IsLoaded, and OnPortalUp is also held back
    /// for a press that began before loading finished.
    /// </summary>
    public event PortalButtonDown OnPortalDown;
    public event PortalButtonUp OnPortalUp;

    /// <summary>
    /// Set when the portal button is pressed while its indicator is still loading; the next loaded
    /// release clears it without raising OnPortalUp, and a loaded press also clears it.
    /// </summary>
    public bool IsPressedOnInactive { get; private set; }

    [SerializeField]
    private float m_Radius;

    [Header("Buttons")]
    [SerializeField]
    private EventTrigger m_RunButton;

    [SerializeField]
    private EventTrigger portalButton;

    [SerializeField]
    private LoadingIndicator portalButtonIndicator;

    [SerializeField]
    private Image portalButtonImage;

    [SerializeField]
    private GameObject gameOverPanel;

    /// <summary>
    /// The joystick of the game
    /// </summary>
    [SerializeField]
    private JoystickController joystick;

    [SerializeField]
    private SnakeManager snakeManager;

    /// <summary>
    /// The joystick of the game
    /// </summary>
    public JoystickController Joystick
    {
        get { return joystick; }
    }

    public float Rotation { get; private set; }

    public SnakeController.MovementState MovementState { get; private set; }


    /// <summary>
    /// True once the pointer leaves the portal button and false again when it re-enters, so it
    /// shows whether the current press has moved off the button.
    /// </summary>
    public bool IsCanclePortal { get; private set; }

    [SerializeField]
    private float m_RotationSensitivity = 200.0f;

    public float RotationSensitivity
    {
        get { return m_RotationSensitivity; }
    }

    public bool ControlSystem { get { return false; } }

    [Space]
    [Header("One Hand Controll")]
    [SerializeField]
    private OneHandController oneHandController;

    [SerializeField]
    private float runTime = 1f;

    /// <summary>
    /// Flipped on each OnPortalButtonUP call and forced back to false at start and on game over.
    /// </summary>
    private bool isFirstUp;


    private void Start()
    {
        // Listen to UI
        setupEventTrigger();

        isFirstUp = false;
    }

    private void OnEnable()
    {
        // Both subscriptions are removed in OnDisable, so each enable cycle adds exactly one
        // handler.
        snakeManager.OnGameOver += GameOver;
        oneHandController.OnDoubleTap += StartOneHandRun;
    }

    private void Update()
    {
        // Rotation is never clamped or wrapped; for example an axis value of 1 with sensitivity
        // 200 at a delta time of 0.02 adds 4 to it in that frame.
        Rotation += Input.GetAxis("Horizontal") * m_RotationSensitivity * Time.deltaTime;
    }

    public bool IsHorizontalKeyPressed()
    {
        // Values within 0.02 of zero count as released, so slight axis drift is not reported as a
        // key press.
        return Input.GetAxis("Horizontal") > 0.02f || Input.GetAxis("Horizontal") < -0.02f;
    }

    private void setupEventTrigger()
    {
        // Clearing first means that running this setup again replaces the listeners instead of
        // adding a second copy of each.
        m_RunButton.triggers.Clear();

        // Listen to on down event of Run Button
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((eventData) => { onRunButtonDown(); });
        m_RunButton.triggers.Add(entry);

        // Listen to on up event of Run Button
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerUp;
        entry.callback.AddListener((eventData) => { onRunButtonUp(); });
        m_RunButton.triggers.Add(entry);

        portalButton.triggers.Clear();

        // Event triggers of portal button
        entry = new EventTrigger.Entry();

        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((eventData) => {
            // A press while the indicator is still loading is only recorded, so no portal event
            // fires until the button has loaded.
            if (!portalButtonIndicator.IsLoaded)
            {
                IsPressedOnInactive = true;
                return;
            }

            if (IsPressedOnInactive)
            {
                IsPressedOnInactive = false;
            }

            if (OnPortalDown != null)
                OnPortalDown();
        });
        portalButton.triggers.Add(entry);

        entry = new EventTrigger.Entry();

        entry.eventID = EventTriggerType.PointerUp;
        entry.callback.AddListener((eventData) =>
        {
            if (!portalButtonIndicator.IsLoaded)
                return;
            // The release that ends a press which began while loading is swallowed, so a portal is
            // never left or closed by a press it never opened.
            if (IsPressedOnInactive) {
                IsPressedOnInactive = false;
                return;
            }

            if (OnPortalUp != null)
                OnPortalUp();
        });
        portalButton.triggers.Add(entry);


        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((eventData) =>
        {
            IsCanclePortal = true;
        });
        portalButton.triggers.Add(entry);


        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((eventData) =>
        {
            IsCanclePortal = false;
        });
        portalButton.triggers.Add(entry);

    }

    public void OnPortalButtonUP()
    {
        // Toggles the flag, so two calls in a row restore its earlier value.
        if (isFirstUp)
            isFirstUp = false;
        else
            isFirstUp = true;
    }


    // Inputs events
    private void onRunButtonDown()
    {
        MovementState = SnakeController.MovementState.Running;
    }

    private void onRunButtonUp()
    {
        MovementState = SnakeController.MovementState.Walking;
    }

    private void StartOneHandRun()
    {
        // A UniRx observable built from a coroutine does nothing until it is subscribed, so
        // Subscribe is what actually starts the timed run.
        Observable.FromCoroutine(oneHandRun).Subscribe();
    }

    private IEnumerator oneHandRun()
    {
        onRunButtonDown();
        // The snake runs for runTime seconds and then falls back to walking, the same as pressing
        // and releasing the run button.
        yield return Yielders.Get(runTime);
        onRunButtonUp();
    }

    public void SetPortalButtonActive(bool sctive)
    {
        // Disabling only the EventTrigger component leaves the button visible but stops its
        // listeners; PortalButtonAtive hides the whole object instead.
        portalButton.enabled = sctive;
    }

    public void PortalButtonAtive(bool isActive)
    {
        portalButton.gameObject.SetActive(isActive);
    }

    public void Play()
    {
    }

    public void Replay()
    {
        snakeManager.Replay();
        gameOverPanel.SetActive(false);
    }

    public void GameOver()
    {
        joystick.ResetOutput();
        isFirstUp = false;
    }

    private void OnDisable()
    {
        snakeManager.OnGameOver -= GameOver;
        oneHandController.OnDoubleTap -= StartOneHandRun;
    }
}
