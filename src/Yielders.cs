using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cached yield instructions, so coroutines do not allocate a new one for every wait. One
/// WaitForSeconds is shared by every coroutine that waits the same number of seconds.
/// </summary>
public static class Yielders
{
    private static readonly Dictionary<float, WaitForSeconds> waits = new Dictionary<float, WaitForSeconds>();

    public static WaitForEndOfFrame EndOfFrame { get; } = new WaitForEndOfFrame();

    public static WaitForFixedUpdate FixedUpdate { get; } = new WaitForFixedUpdate();

    public static WaitForSeconds Get(float seconds)
    {
        WaitForSeconds wait;
        if (!waits.TryGetValue(seconds, out wait))
        {
            wait = new WaitForSeconds(seconds);
            waits.Add(seconds, wait);
        }
        return wait;
    }
}
