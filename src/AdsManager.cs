using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Unity Ads: initialised by EconomyManager, shows a placement when it is ready.
/// </summary>
[Serializable]
public class AdsManager
{
    [SerializeField] private string gameId = "";
    [SerializeField] private bool testMode = true;

    public void Init()
    {
        Advertisement.Initialize(gameId, testMode);
    }

    public void Show(string placement)
    {
        if (!Advertisement.IsReady(placement))
        {
            Debug.Log("Ad not ready: " + placement);
            return;
        }
        Advertisement.Show(placement, new ShowOptions { resultCallback = result => Debug.Log("Ad " + placement + ": " + result) });
    }
}
