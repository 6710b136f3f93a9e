/*
 * Hands out spawn positions and points from two inspector lists, one for snakes and one for guns.
 * A point is drawn at random. If it is taken, the position methods fall back to the first free
 * point in list order or a random spot, and the point methods keep drawing until one is free. Each
 * handed-out point is marked taken, and ResetPoints frees them all at game over.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnManager : Photon.MonoBehaviour
{
    [SerializeField] private List<SpawnPoint> snakeSpawnPoints = null;
    [SerializeField] private List<SpawnPoint> gunsSpawnPoints = null;

    private bool isFirstGet = false;
    private int index;

    public Vector3 GetRandomPosition()
    {
        Vector3 pos = Vector3.zero;

        // Only the first call picks a random start index; later calls reuse the index that the RPC
        // stores.
        if (!isFirstGet)
        {
            isFirstGet = true;
            index = UnityEngine.Random.Range(0, snakeSpawnPoints.Count);
        }

        if (photonView.isMine)
        {
            // The owning client broadcasts the index with a buffered RPC, so every client, late
            // joiners included, updates the same index.
            photonView.RPC("ChangePointIndex", PhotonTargets.AllBuffered, new object[] { index });
        }

        pos = snakeSpawnPoints[index].transform.position;

        return pos;
    }

    [PunRPC]
    private void ChangePointIndex(int index)
    {
        // Stores the index plus one, wrapping at the last point: with four points, 2 gives 3 and 3
        // gives 1.
        if (index == snakeSpawnPoints.Count - 1)
        {
            index = 0;
        }

        this.index = index + 1;
    }

    private Vector3 GetFreePosition(List<SpawnPoint> points)
    {
        Vector3 defaultPosition = Vector3.zero;
        // The integer Range excludes its maximum, so the fallback x and z run from -200 to 199.
        defaultPosition.x = UnityEngine.Random.Range(-200, 200);
        defaultPosition.z = UnityEngine.Random.Range(-200, 200);

        // Takes the first free point in list order and marks it taken.
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].isFree)
            {
                defaultPosition = points[i].transform.position;
                points[i].SetIsFree(false);
                return defaultPosition;
            }
        }

        return defaultPosition;
    }

    public Vector3 GetFreePositionSnake()
    {
        if (snakeSpawnPoints == null || snakeSpawnPoints.Count < 1)
        {
            return Vector3.zero;
        }

        Vector3 pos;
        int randIndex = UnityEngine.Random.Range(0, snakeSpawnPoints.Count);

        SpawnPoint point = snakeSpawnPoints[randIndex];

        if (point.isFree)
        {
            pos = snakeSpawnPoints[randIndex].transform.position;
            point.SetIsFree(false);
        }
        else
        {
            pos = GetFreePosition(snakeSpawnPoints);
        }

        return pos;
    }

    /// <summary>
    /// Keeps drawing random indices by recursion until it finds a free point. Returns null when no
    /// point is free, as when the list is null or empty.
    /// </summary>
    public SpawnPoint GetFreePointSnake()
    {
        if (snakeSpawnPoints == null || snakeSpawnPoints.Count < 1)
        {
            return null;
        }

        int randIndex = UnityEngine.Random.Range(0, snakeSpawnPoints.Count);

        SpawnPoint point = snakeSpawnPoints[randIndex];

        if (point.isFree)
        {
            point = snakeSpawnPoints[randIndex];
            point.SetIsFree(false);
        }
        else
        {
            point = snakeSpawnPoints.Exists(p => p.isFree) ? GetFreePointSnake() : null;
        }

        return point;
    }
    public Vector3 GetFreePositionGun()
    {
        if (gunsSpawnPoints == null || gunsSpawnPoints.Count < 1)
        {
            return Vector3.zero;
        }

        Vector3 pos;
        int randIndex = UnityEngine.Random.Range(0, gunsSpawnPoints.Count);

        SpawnPoint point = gunsSpawnPoints[randIndex];

        if (point.isFree)
        {
            pos = gunsSpawnPoints[randIndex].transform.position;
            point.SetIsFree(false);
        }
        else
        {
            pos = GetFreePosition(gunsSpawnPoints);
        }

        return pos;
    }

    public SpawnPoint GetFreePointGun()
    {
        if (gunsSpawnPoints == null || gunsSpawnPoints.Count < 1)
        {
            return null;
        }

        int randIndex = UnityEngine.Random.Range(0, gunsSpawnPoints.Count);

        SpawnPoint point = gunsSpawnPoints[randIndex];

        if (point.isFree)
        {
            point = gunsSpawnPoints[randIndex];
            point.SetIsFree(false);
        }
        else
        {
            // Draws again by recursion while any gun point is free, and returns null when none is.
            point = gunsSpawnPoints.Exists(p => p.isFree) ? GetFreePointGun() : null;
        }

        return point;
    }

    /// <summary>
    /// Also clears each point's storm lock. SpawnPoint checks its own area only for two seconds
    /// after Awake, so points marked taken stay taken until this runs.
    /// </summary>
    public void ResetPoints()
    {
        for (int i = 0; i < snakeSpawnPoints.Count; i++)
        {
            snakeSpawnPoints[i].ResetPoint();
        }

        for (int i = 0; i < gunsSpawnPoints.Count; i++)
        {
            gunsSpawnPoints[i].ResetPoint();
        }
    }


}
