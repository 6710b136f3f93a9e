/*
 * Scatters portal guns over free snake spawn points. Generate does this locally; GenerateOnline
 * sends a buffered RPC that each receiver turns into a local instance. The list of spawned guns is
 * destroyed and emptied before each run and on game over.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GamePlay.Portal
{
    public class PortalGunsGenerator : Photon.MonoBehaviour
    {
        [SerializeField] private SpawnManager spawnManager = null;
        [SerializeField] private GameObject gunPrefab = null;
        [SerializeField] private int count = 10;
        private List<GameObject> guns = null;

        private void Start()
        {
            guns = new List<GameObject>();
        }
        private void Generate()
        {
            if (guns != null)
            {
                for (int i = 0; i < guns.Count; i++)
                {
                    Destroy(guns[i]);
                }

                guns.Clear();
            }

            guns = new List<GameObject>();

            Vector3 pos;
            for (int i = 0; i < count; i++)
            {
                pos = spawnManager.GetFreePositionSnake();
                GameObject obj = Instantiate(gunPrefab, pos, Quaternion.identity);
                guns.Add(obj);
            }
        }

        public void GenerateOnline()
        {
            if (guns != null)
            {
                for (int i = 0; i < guns.Count; i++)
                {
                    Destroy(guns[i]);
                }

                guns.Clear();
            }

            Vector3 pos;
            for (int i = 0; i < count; i++)
            {
                pos = spawnManager.GetFreePositionSnake();
                // AllBuffered makes Photon run the call on every client, including ones that join
                // later, so each client spawns its own copy at the same x and z.
                photonView.RPC("InstantiateGuns", PhotonTargets.AllBuffered, new object[] { pos.x, pos.z, i });
            }
        }

        [PunRPC]
        private void InstantiateGuns(float posX, float posZ, int id)
        {
            // Guns sit at y = 0 whatever height the spawn point has.
            Vector3 pos = Vector3.zero;
            pos.x = posX;
            pos.z = posZ;
            GameObject obj = Instantiate(gunPrefab, pos, Quaternion.identity);
            guns.Add(obj);
        }

        /// <summary>
        /// Destroys every gun spawned on this client; GameManager.Replay calls it.
        /// </summary>
        public void OnGameOver()
        {
            if (guns != null)
            {
                for (int i = 0; i < guns.Count; i++)
                {
                    Destroy(guns[i]);
                }

                guns.Clear();
            }
        }
    }

}
