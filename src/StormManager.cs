/*
 * Shrinks a circular storm from a maximum to a minimum radius over the game timer and keeps every
 * client's storm circle in step. StartStorm and ContinueStorm run a coroutine that lowers the
 * radius in a straight line each frame. On the owning client, while connected, each step goes out
 * as a buffered RPC. That RPC sets the circle's x and z scale, the particle shape radius,
 * CurrentRadius and CurrentTime everywhere. The coroutines are tied to one CompositeDisposable,
 * which is cleared on disable and disposed by Raplay.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using Snake.Managers;

public class StormManager : Photon.MonoBehaviour
{
    public float CurrentRadius { get; private set; } = 0;
    public float MinRadius { get => minRadius; }
    public float MaxRadius { get => maxRadius; }
    public float CurrentTime { get; private set; } = 0f;
    public bool isStormStarted { get; private set; } = false;

    [Space]
    [Header("Storm Steps")]
    [SerializeField] private StormStap[] stormSteps = null;

    [Serializable]
    public struct StormStap
    {
        public float stormSpeed;
        public float stepRadius;
        public float radiusDelta;
        public float waitTime;
    }

    [SerializeField] private float minRadius = 20;
    [SerializeField] private float maxRadius = 200;
    [SerializeField] private float timer = 300;

    private CompositeDisposable disposables = new CompositeDisposable();
    private void Start()
    {
        // The inspector values are replaced by GameplayConfigs at Start.
        minRadius = Snake.Managers.GameManager.Instance.Configs.stormRadiusMin;
        maxRadius = Snake.Managers.GameManager.Instance.Configs.stormRadiusMax;
        timer = Snake.Managers.GameManager.Instance.Configs.gameTimer;
    }
    public void StartStorm()
    {
        CurrentRadius = maxRadius;
        CurrentTime = timer;
        Observable.FromCoroutine(Storm).Subscribe().AddTo(disposables);
    }

    public void ContinueStorm()
    {
        Observable.FromCoroutine(StormContinue).Subscribe().AddTo(disposables);
    }
    IEnumerator Storm()
    {
        Vector3 scale = stormCircle.localScale;

        float distance = CurrentRadius;

        // Records the starting radius; the circle itself is rescaled only through the RPC
        // overload.
        SetScaleByDistance(distance, scale);

        yield return Yielders.Get(stormSteps[0].waitTime);

        float timeLeft = CurrentTime;
        // With the default configs, (80 - 5) / 90 gives about 0.83 units per second, so after 30 s
        // the radius is about 55.
        float speed = (maxRadius - minRadius) / CurrentTime;
        isStormStarted = true;
        // Runs till the radius and time sent are the minimum and none left. The time's end closes
        // the match, so a call missed while disconnected is made up once connected.
        while (CurrentRadius > minRadius || CurrentTime > 0)
        {
            yield return Yielders.EndOfFrame;
            timeLeft -= Time.deltaTime;
            distance -= Time.deltaTime * speed;

            if (distance < minRadius)
            {
                distance = minRadius;
            }

            if (photonView.isMine && PhotonNetwork.connected)
            {
                photonView.RPC("SetScaleByDistance", PhotonTargets.AllBuffered, new object[] { distance, scale.x, timeLeft });
            }
        }
    }
    /// <summary>
    /// Resumes from the current radius and time without the first wait. Speed is the range left
    /// (current radius less min) divided by the remaining time.
    /// </summary>
    IEnumerator StormContinue()
    {
        Vector3 scale = stormCircle.localScale;

        float distance = CurrentRadius;

        float timeLeft = CurrentTime;
        // For example, a radius of 50 with a minimum of 5 and 30 s left shrinks at 1.5 units per
        // second.
        float speed = (CurrentRadius - minRadius) / CurrentTime;
        isStormStarted = true;
        while (CurrentRadius > minRadius || CurrentTime > 0)
        {
            yield return Yielders.EndOfFrame;
            timeLeft -= Time.deltaTime;
            distance -= Time.deltaTime * speed;

            if (distance < minRadius)
            {
                distance = minRadius;
            }

            if (photonView.isMine && PhotonNetwork.connected)
            {
                photonView.RPC("SetScaleByDistance", PhotonTargets.AllBuffered, new object[] { distance, scale.x, timeLeft });
            }
        }
    }
    private void SetScaleByDistance(float distance, Vector3 startScale)
    {
        startScale.x = distance * 2;
        CurrentRadius = distance;
    }

    [PunRPC]
    private void SetScaleByDistance(float distance, float startScaleX, float time)
    {
        // Receivers mark the storm as started even if they never ran a coroutine.
        isStormStarted = true;
        // The diameter is twice the radius and goes to x and z: radius 40 gives scale 80 and a
        // particle radius of 41.
        startScaleX = distance * 2;
        Vector3 scale = stormCircle.localScale;
        scale.x = startScaleX;
        CurrentRadius = distance;
        CurrentTime = time;
        scale.z = startScaleX;
        stormCircle.localScale = scale;
        ParticleSystem.ShapeModule shapeModule = stormParticle.shape;
        shapeModule.radius = CurrentRadius + 1f;
    }

    private void OnDisable()
    {
        disposables.Clear();
    }

    /// <summary>
    /// Disposing ends every storm coroutine subscribed so far.
    /// </summary>
    public void Raplay()
    {
        disposables.Dispose();
    }

    [SerializeField] private Transform stormCircle = null;
    [SerializeField] private ParticleSystem stormParticle = null;

    private Vector3 stormCenter;
}
