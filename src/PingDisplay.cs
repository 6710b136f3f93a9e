/*
 * While enabled, writes the network ping, the cloud region, and a smoothed frame time with FPS to
 * a text every updateTime seconds.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PingDisplay : MonoBehaviour
{
    [SerializeField] private Text text;
    private float deltaTime = 0.0f;
    [SerializeField] private float updateTime = 1.0f;

    private CompositeDisposable disposables = new CompositeDisposable();

    private void OnEnable()
    {
        // Tied to disposables so the loop stops when OnDisable clears it.
        Observable.FromCoroutine(updatePing).Subscribe().AddTo(disposables);
    }

    void Update()
    {
        // Moving average: each frame moves deltaTime 10% toward the latest unscaled frame time, so
        // a 16 ms frame after a 20 ms average gives 19.6 ms.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    private IEnumerator updatePing()
    {
        while (gameObject.activeInHierarchy)
        {
            float msec = deltaTime * 1000.0f;
            float fps = 1.0f / deltaTime;
            // A 20 ms average shows as "20.0 ms (50 fps)".
            string formatted = String.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
            text.text = "Ping " + PhotonNetwork.GetPing() + " " + PhotonNetwork.CloudRegion + ", FPS " + formatted;

            yield return Yielders.Get(updateTime);
        }
    }

    private void OnDisable()
    {
        disposables.Clear();
    }
}
