using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// Checked for two seconds from StartChecking (at Awake), a point counts as taken while anything on
/// the layer overlaps a sphere of the set radius around it. Once the storm layer overlaps, the point
/// stays taken until ResetPoint.
/// </summary>
public class SpawnPoint : MonoBehaviour
{
    [SerializeField] private float radius = 0.5f;
    [SerializeField] private float checkingUpdateTime = 1f;
    [SerializeField] private LayerMask layer;
    [SerializeField] private LayerMask stormLayer;
    private bool isOutOfGame = false;
    private Collider[] occupants;
    private Collider[] storm;

    public bool isFree { get; private set; }
    private void Awake()
    {
        isFree = true;
        StartChecking();
    }
    public void StartChecking()
    {
        Observable.FromCoroutine(checking).Subscribe();
    }
    public void SetIsFree(bool empty)
    {
        isFree = empty;
    }
    /// <summary>
    /// Occupancy is recomputed from physics on each check, which overrides any SetIsFree(false) set
    /// by a spawner.
    /// </summary>
    private void CheckArea()
    {
        if (isOutOfGame) { return; }

        occupants = Physics.OverlapSphere(transform.position, radius, layer);

        if (occupants != null && occupants.Length > 0)
        {
            isFree = false;
        }
        else
        {
            isFree = true;
        }

        storm = Physics.OverlapSphere(transform.position, radius, stormLayer);

        // Storm contact is sticky: isOutOfGame makes later checks return early, so isFree stays
        // false.
        if (storm != null && storm.Length > 0)
        {
            isOutOfGame = true;
            isFree = false;
        }
    }
    public void ResetPoint()
    {
        isFree = true;
        isOutOfGame = false;
    }
    IEnumerator checking()
    {
        float time = 2f;
        while (time > 0f)
        {
            CheckArea();
            time -= checkingUpdateTime;
            yield return Yielders.Get(checkingUpdateTime);
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position,radius);
    }
}
