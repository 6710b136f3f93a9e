/*
 * A snake segment that chases the transform of the part ahead of it, set up by Init with its head,
 * its previous part and its place in the chain. Following happens either through Move, which steps
 * once per call, or through the MoveToPrevious coroutine; both ease toward the target with Lerp
 * and turn to face it. Teleport runs a coroutine that leaves the NoPortal state, which halts Move
 * and MoveToPrevious. The head's OnSnakeDie event turns the collider off, and OnDisable removes
 * that handler.
 */
using System;
using System.Collections;

using Snake.Managers;

using UnityEngine;

public class SnakeBody : MonoBehaviour
{
    public enum TeleportState { NoPortal, StartTeleporting, InPortal, OutOfPortal }


    [SerializeField] private SpriteRenderer body;
    [SerializeField] private Collider collider;

    [Range(0, 20)]
    [SerializeField] private float overTime = 0.5f;
    [Range(0, 20)]
    [SerializeField] private float runMultiplier = 1.8f;

    private int _id;
    private SnakeController _head;
    private string _snakeID;
    private float runningOverTime = 0.5f;
    private float followSpeed;
    private Vector3 followPos;
    private Vector3 pos;
    private Transform headTransform;
    private Vector2 bodySize;
    private Transform previousPartTransform;
    private Action<Vector3,Vector3> teleportAction;

    public TeleportState BodyTeleportState { get; private set; }
    public SnakeController Head => _head;
    public Transform HeadTransform => _head.transform;
    public string SnakeID => _snakeID;
    public SpriteRenderer Sprite => body;


    private void Awake()
	{
        // Replaces the inspector value, so the follow speed comes from the shared game config.
        overTime = GameManager.Instance.Configs.bodyFollowSpeed;
	}

	public void Init(int id,string snakeID,SnakeController head,Transform priviusPart, bool isLastPart = false)
	{
        _id = id;
        _snakeID = snakeID;
        _head = head;
        headTransform = head.transform;
        previousPartTransform = priviusPart;
        // Starts on top of the previous part; a sortingOrder of -id draws later segments behind
        // earlier ones.
        transform.position = priviusPart.position;
        transform.rotation = Quaternion.identity;
        runningOverTime = overTime / _head.RunMultiplier;
        body.sortingOrder = -id;
       
        // Colliders go on the last segment and on ids 7, 14, 21…; building ids 0 to 9 with 9 last
        // enables 7 and 9, and adding id 10 as last sends the part head.GetPriviusBodyPart(10)
        // returns back to the every-seventh rule.
        if (isLastPart)
		{
            SetColliderEneble(true);
            head.GetPriviusBodyPart(id).SetAutoColliderEneble();
        }
        else if(id % 7 == 0 && id != 0)
		{
            SetColliderEneble(true);
        }
        else
		{
            SetColliderEneble(false);
        }
        

        BodyTeleportState = TeleportState.NoPortal;
        // Subscribed here and removed in OnDisable, so a disabled segment no longer reacts to the
        // head's death.
        _head.OnSnakeDie += StopMovement;
	}

    public void SetColliderEneble(bool isEnable)
	{
        collider.enabled = isEnable;
	}

    public void SetAutoColliderEneble()
	{
        if (_id % 7 == 0 && _id != 0)
        {
            SetColliderEneble(true);
        }
        else
        {
            SetColliderEneble(false);
        }
    }

    public void AddOvertime(float addOverTime)
	{
        overTime += addOverTime;
        runningOverTime = overTime / _head.RunMultiplier;
	}

    public void SubtractOvertime(float subtractOverTime)
    {
        overTime -= subtractOverTime;
        runningOverTime = overTime / _head.RunMultiplier;
    }

    public void StartGoToPrivius()
	{
        StartCoroutine(MoveToPrevious());
	}

    public void StopMovement()
	{
        SetColliderEneble(false);
    }

    public void Move()
    {
        // While a teleport is in any phase, TeleportBody alone moves this part.
        if (BodyTeleportState != TeleportState.NoPortal)
        {
            return;
        }


        if (_head.SnakeMovementState != SnakeController.MovementState.Stoped)
        {
            movement(_head.SnakeMovementState);
        }
    }


    public void ScaleBody(float scale)
	{
        bodySize.x = scale;
        bodySize.y = scale;
        body.size = bodySize;
    }

    private void movement(SnakeController.MovementState movementState)
    {
        

        followPos = previousPartTransform.position;
        pos = transform.position;



        if (movementState == SnakeController.MovementState.Walking)
        {
          
            // Lerp fraction per frame: overTime 0.5 at 60 fps gives about 0.0083, closing under 1%
            // of the gap each frame, and running multiplies that by runMultiplier. Lerp clamps the
            // fraction to 1.
            followSpeed = overTime * Time.deltaTime;
        }
        else
        {
            
            followSpeed = overTime * runMultiplier * Time.deltaTime;
        }

        pos = Vector3.Lerp(pos, followPos, followSpeed);

        transform.position = pos;
        transform.LookAt(followPos);

    }

    private void movement(Vector3 movePos, SnakeController.MovementState movementState)
    {


        if (movementState == SnakeController.MovementState.Walking)
        {
            followSpeed = overTime;
        }
        else
        {
            followSpeed = overTime * runMultiplier;
        }

        transform.position = Vector3.Lerp(transform.position, movePos, followSpeed * Time.deltaTime);
        transform.LookAt(movePos);
    }

    private void movement(Vector3 moveToPos, SnakeController.MovementState movementState,float timeMultiplier = 1)
    {
        // Skips the step once the head is gone or dead, leaving the part where it stopped.
        if (_head == null || _head.IsDead) return;


        pos = transform.position;
        if (movementState == SnakeController.MovementState.Walking)
        {
            followSpeed = overTime * Time.deltaTime * timeMultiplier;
        }
        else
        {
            followSpeed = overTime * runMultiplier * Time.deltaTime * timeMultiplier;
        }

        pos = Vector3.Lerp(pos, moveToPos, followSpeed);
        transform.position = pos;
        transform.LookAt(moveToPos);
    }


    public void AddTeleportAction(Action<Vector3,Vector3> action)
	{
        // Stores a single handler; a later call replaces the earlier one.
        teleportAction = action;
	}
    public void Teleport(Vector3 portalPos,Vector3 teleportPos)
    {
        // Unity cannot start a coroutine on an inactive object, so inactive segments skip the
        // teleport.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(TeleportBody(portalPos,teleportPos));
        }
    }
    private IEnumerator TeleportBody(Vector3 moveToPos, Vector3 teleportPos)
    {
        BodyTeleportState = TeleportState.StartTeleporting;

        while (BodyTeleportState != TeleportState.OutOfPortal)
        {
           
            if (BodyTeleportState == TeleportState.StartTeleporting)
            {
               

                // Half-speed step toward the portal; a squared distance below 0.4 means within
                // about 0.63 units.
                movement(moveToPos,_head.SnakeMovementState, 0.5f);
                var dis = Vector3.SqrMagnitude(transform.position - moveToPos);

                if (dis < 0.4f)
                {
                    // After invoking the handler, the part snaps onto the portal for one yield,
                    // then jumps to where the part ahead now is and leaves the loop.
                    teleportAction?.Invoke(moveToPos,teleportPos);
                    BodyTeleportState = TeleportState.InPortal;
                    transform.position = moveToPos;
                    yield return Yielders.FixedUpdate;
                    transform.position = previousPartTransform.position;
                    BodyTeleportState = TeleportState.OutOfPortal;
                }

            }
            yield return Yielders.FixedUpdate;
        }

        // Returning to NoPortal lets Move steer this part again.
        transform.position = previousPartTransform.position;
        BodyTeleportState = TeleportState.NoPortal;

    }

    private IEnumerator MoveToPrevious()
	{
        // Runs until a teleport begins, in whichever phase it is first seen; after the teleport
        // finishes this loop does not restart.
        while (BodyTeleportState == TeleportState.NoPortal)
        {

            movement(previousPartTransform.position, _head.SnakeMovementState, 0.5f);
            yield return Yielders.FixedUpdate;
        }
    }

    private void OnDisable()
	{
        if(_head != null)
		{
            _head.OnSnakeDie -= StopMovement;
        }
	}
}
