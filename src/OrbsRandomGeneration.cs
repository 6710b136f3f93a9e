/*
 * Spawns a fixed number of orbs as Photon scene objects at random spots in a square and keeps them
 * in a list. Each one's position and scale is streamed through OnPhotonSerializeView. Replay
 * destroys and regenerates the whole set.
 */
using UnityEngine;

public class OrbsRandomGeneration : MonoBehaviour
{
    [SerializeField]
    private OrbController orb;
    private Vector3 pos;

    [SerializeField] 
    private float radius = 100f;

    [SerializeField]
    private float count = 10000;
    private System.Collections.Generic.List<OrbController> orbs = new System.Collections.Generic.List<OrbController>();

    [PunRPC]
    private void GenerateOrbs()
    {
        // count is a float, so the loop runs for every integer index below it; InstantiateOrbs is
        // called directly, not as an RPC.
        for (var i = 0; i < count; i++)
        {
            var posX = Random.Range(-radius, radius);
            var posZ = Random.Range(-radius, radius);
            InstantiateOrbs(posX, posZ, i);
        }

        Resources.UnloadUnusedAssets();
    }

    [PunRPC]
    private void InstantiateOrbs(float posX, float posZ, int id)
    {
        // Only the master client creates orbs; on other clients the call returns at once.
        if (!PhotonNetwork.isMasterClient) return;

        pos.x = posX;
        pos.z = posZ;
        var orbInst = PhotonNetwork.InstantiateSceneObject(this.orb.gameObject.name, pos, Quaternion.identity, 0, null);
        var orb = orbInst.GetComponent<OrbController>();
        orb.Setup(id);
        orb.transform.SetParent(transform);
        orbs.Add(orb);
    }

    public void Replay()
    {
        for (var i = 0; i < orbs.Count; i++)
        {
            PhotonNetwork.Destroy(orbs[i].gameObject);
        }

        orbs.Clear();
        GenerateOrbs();
    }


    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (orbs == null) return;

        // Writer and reader walk the list in the same order, two values per orb, so both sides
        // need the same orbs in the same order.
        if (stream.isWriting)
        {
            for (var i = 0; i < orbs.Count; i++)
            {
                stream.SendNext(orbs[i].transform.position);
                stream.SendNext(orbs[i].transform.localScale);
            }
            return;
        }

        for (var i = 0; i < orbs.Count; i++)
        {
            orbs[i].transform.position = (Vector3) stream.ReceiveNext();
            orbs[i].transform.localScale = (Vector3) stream.ReceiveNext();
        }
    }
}
