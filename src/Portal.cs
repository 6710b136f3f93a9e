/*
 * One end of a portal pair: Init links it to its partner, and the exit rotation is written into
 * the partner rather than into this portal.
 */
using UnityEngine;

public class Portal : MonoBehaviour
{
    Portal _nextPortal;
    public Vector3 NextPortal => _nextPortal.transform.position;
    public string PortalID { get; private set; }
    public float NextPortalRotation { get; set; }
    public bool IsOpen { get; private set; }

    public void Init(Portal nextPortal, string id)
    {
        _nextPortal = nextPortal;
        PortalID = id;
        IsOpen = true;
    }

    public void SetNextPortalRotation(float angle)
    {
        _nextPortal.NextPortalRotation = angle;
    }

    public void ClosePortal()
    {
        IsOpen = false;
    }

    /// <summary>
    /// Disabling reopens the portal, so ClosePortal holds only while it stays enabled.
    /// </summary>
    private void OnDisable()
    {
        IsOpen = true;
    }
}
