/*
 * Sends portal placement and helmet choice from the owning client to all clients, including later
 * joiners, through buffered Photon RPCs that drive the PortalGun.
 */
using Snake.Managers;
using UnityEngine;

public class SyncPortals : Photon.MonoBehaviour
{
    [SerializeField] private PortalGun gun = null;

    private void Start()
    {
    }

    public void SetHelmet(string helmetID)
    {
        if (photonView.isMine)
            photonView.RPC("SetupHelmet", PhotonTargets.AllBuffered, helmetID);
    }

    public void CallActivatePortal(Vector3 portal1, Vector3 portal2, bool isAI = false)
    {
        if (photonView.isMine)
            photonView.RPC("ActivatePortal", PhotonTargets.AllBuffered, portal1.x, portal1.z, portal2.x, portal2.z, isAI);
    }

    [PunRPC]
    private void ActivatePortal(float firstPosX, float firstPosZ, float secondPosX, float secondPosZ, bool isAI)
    {
        // Both portals are rebuilt at this object's current height, since only x and z are sent.
        Vector3 first = new Vector3(firstPosX, transform.position.y, firstPosZ);
        Vector3 second = new Vector3(secondPosX, transform.position.y, secondPosZ);

        gun.SetPortalsToPoints(first, second, isAI);
    }

    [PunRPC]
    private void SetupHelmet(string helmetID)
    {
        // Each client looks up the helmet by ID and passes its sprite and layer to the gun.
        HelmetStoreConfig.HelmetConfig config = GameManager.Instance.SkinManager.GetHelmetByID(helmetID);
        gun.SetHelmet(config.helmetSprite, config.Layer);
    }
}
