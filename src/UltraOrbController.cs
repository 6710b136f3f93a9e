/*
 * Moves an ultra orb, an OrbController subclass, in a slow orbit around the world origin while
 * easing it toward a target radius inside the storm. A new radius is picked every few seconds.
 * Only the master runs the movement. Setup broadcasts a buffered RPC so every client names the
 * orb, sets it up and parents it under the OrbsNetworkManager.
 */
using System.Collections;
using UniRx;
using UnityEngine;

public class UltraOrbController : OrbController
{
    #region Variables

    [SerializeField]
    private SyncObject sync;

    [SerializeField]
    private float speed = 2f;

    [SerializeField]
    private float minRotateTime = 1.0f;

    [SerializeField]
    private float maxRotateTime = 3.0f;

    [SerializeField]
    private float checkingTime = 0.7f;

    private StormManager _storm;
    private float _distance;
    private bool isCanRotate;
    private CompositeDisposable disposables = new CompositeDisposable();

    #endregion


    public void StartMovement()
    {
        Observable.FromCoroutine(() => movement()).Subscribe().AddTo(disposables);
    }

    public void ContinueMovement()
    {
        _storm = FindObjectOfType<StormManager>();
        Observable.FromCoroutine(() => movement()).Subscribe().AddTo(disposables);
    }


    private IEnumerator movement()
    {
        isCanRotate = true;
        var time = 0f;
        var position = transform.position;
        while (gameObject.activeInHierarchy)
        {
            // time counts down from 0, so the first target is picked right after the first step.
            time -= Time.deltaTime;

            // Each step turns speed times the delta, in degrees, about the y axis, then moves the
            // fraction delta/speed of the way toward the stored target.
            transform.RotateAround(Vector3.zero, Vector3.up, speed * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, position, Time.deltaTime / speed);

            yield return Yielders.FixedUpdate;

            if (time > 0 || !isCanRotate) continue;

            time = Random.Range(minRotateTime, maxRotateTime);

            // The new radius lies between 5 under the storm's minimum and 5 under its current
            // radius, along the orb's present direction from the origin.
            var rad = Random.Range(_storm.MinRadius - 5, _storm.CurrentRadius - 5);
            position = (transform.position - Vector3.zero).normalized * rad;
        }
    }

    public void Setup(int id, int materialID, OrbsNetworkManager orbsManager, StormManager storm)
    {
        _storm = storm;
        Setup(id, materialID, orbsManager);
        sync.Setup(speed);
        if (PhotonNetwork.isMasterClient) StartMovement();
        if (sync.photonView.isMine) sync.photonView.RPC("SetupUltraOrb", PhotonTargets.AllBuffered, id, materialID);
    }

    #region RPC

    [PunRPC]
    private void SetupUltraOrb(int id, int materialID)
    {
        transform.name = "UltraOrb " + id;
        Setup(id, materialID);

        var orbsManager = FindObjectOfType<OrbsNetworkManager>();
        transform.SetParent(orbsManager.transform);
    }

    #endregion

    private void OnDisable()
    {
        // Disposing stops the movement coroutine subscribed through UniRx.
        disposables.Dispose();
    }
}
