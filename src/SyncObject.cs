/*
 * Synchronises a transform over Photon, with position and rotation each optional, and applies it
 * in FixedUpdate to remote copies only. Setup stores the movement speed used for extrapolation and
 * sets the global send rates. Remote copies aim at the received position pushed forward by ping
 * plus packet age, and snap to the raw received position when too far off.
 */
using UnityEngine;

public class SyncObject : Photon.MonoBehaviour
{
    [Header("Movement Synching")]
    [SerializeField] private float syncSmoothness = 5;
    [SerializeField] private float teleport = 3;
    [SerializeField] private int sendRate = 10;
    [SerializeField] private int sendRateOnSerialize = 10;
    [SerializeField] private bool syncPosition = true;
    [SerializeField] private bool syncRotation = true;

    private Vector3 networkPosition;
    private Quaternion networkRotation;

    private double lastNetworkDataReceivedTime;
    private bool isStartedMovement;
    private float movementSpeed;

    /// <summary>
    /// The last ping-plus-age value in seconds, updated only on remote copies while position sync
    /// is on.
    /// </summary>
    public double NetworkDeltaTime { get; private set; }

    private void FixedUpdate()
    {
        UpdateSync();    
    }

    public void Setup(float movementSpeed)
    {
        this.movementSpeed = movementSpeed;
        PhotonNetwork.sendRate = sendRate;
        PhotonNetwork.sendRateOnSerialize = sendRateOnSerialize;
    }

    public void UpdateSync()
    {
        if (!gameObject.activeInHierarchy || !isStartedMovement) return;
        SmoothMovement();
    }

    private void SmoothMovement()
    {
        if (!photonView.isMine)
        {
            if (syncPosition)
                UpdateNetworkPosition();
            if (syncRotation)
                UpdateNetworkRotation();
        }
    }

    private void UpdateNetworkPosition()
    {
        float ping = PhotonNetwork.GetPing() * 0.001f;
        float dtime = (float)(PhotonNetwork.time - lastNetworkDataReceivedTime);
        float timing = ping + dtime;
        NetworkDeltaTime = timing;

        Vector3 newPos = networkPosition + transform.forward * movementSpeed * timing;
        // With speed 10, syncSmoothness 5 and a 0.02 s step, the lerp factor is 0.01. A squared
        // gap over teleport squared, 9 by default, snaps to the received position rather than the
        // extrapolated one. Height is forced to 0.
        Vector3 longDistPos = Vector3.Lerp(transform.position, newPos, Time.deltaTime * syncSmoothness / movementSpeed);
        if ((transform.position - newPos).sqrMagnitude > teleport * teleport)
            longDistPos = networkPosition;
        longDistPos.y = 0;

        transform.position = longDistPos;
    }

    private void UpdateNetworkRotation()
    {
        transform.rotation = Quaternion.Lerp(transform.rotation, networkRotation, 180 * Time.deltaTime);
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (!gameObject.activeInHierarchy) return;

        // The stream holds only the enabled values in a fixed order, so both toggles must match
        // between sender and receiver.
        if (stream.isWriting)
        {
            if (syncPosition)
                stream.SendNext(transform.position);
            if (syncRotation)
                stream.SendNext(transform.rotation);
        }
        else
        {
            if (syncPosition)
                networkPosition = (Vector3)stream.ReceiveNext();
            if (syncRotation)
                networkRotation = (Quaternion)stream.ReceiveNext();

            lastNetworkDataReceivedTime = info.timestamp;
            isStartedMovement = true;
        }
    }
}
