/*
 * Fills an Image from 0 to 1 over a given number of seconds in a coroutine, then sets IsLoaded and
 * raises OnComplete. A start made while a fill is running ends at once, so only one fill runs at a
 * time. SetAsFull and ResetIndicator set the fill directly and do not stop a running coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingIndicator : MonoBehaviour
{
    [SerializeField] private Image indicator;

    [SerializeField] private float loadingTime = 10.0f;
    public float LoadingTime => loadingTime;

    public delegate void OnLoadingComplete();
    public event OnLoadingComplete OnComplete;

    private const float indicatorLevel = 1.0f;

    private float currentIndicatorLevel = 0.0f;

    public bool IsLoaded { get; private set; }

    private bool isStarted;

    public void Setup(Image indicatorImage)
    {
        indicator = indicatorImage;
    }

    public void SetupTime(float time)
    {
        loadingTime = time;
    }

    public void SetAsFull()
    {
        IsLoaded = true;
        currentIndicatorLevel = indicatorLevel;
        if (indicator != null)
            indicator.fillAmount = currentIndicatorLevel;
    }

    public void StartLoading()
    {
        StartCoroutine(timer(loadingTime));
    }

    public void StartLoading(float time)
    {
        StartCoroutine(timer(time));
    }

    public void ResetIndicator()
    {
        IsLoaded = false;
        currentIndicatorLevel = 0.0f;
        if (indicator != null)
            indicator.fillAmount = currentIndicatorLevel;
    }

    private IEnumerator timer(float time)
    {
        if (isStarted)
            yield break;

        isStarted = true;

        ResetIndicator();

        float t = 0.0f;
        while (t <= indicatorLevel)
        {
            yield return Yielders.EndOfFrame;
            // Each frame adds deltaTime divided by time. With time 10 and 0.02 s frames, t grows
            // 0.002 per frame, which takes about 500 frames. The loop runs while t <= 1, so the
            // last value can pass 1.
            t += indicatorLevel / time * Time.deltaTime;
            currentIndicatorLevel = t;
            if (indicator != null)
                indicator.fillAmount = currentIndicatorLevel;
        }

        isStarted = false;
        IsLoaded = true;
        OnComplete?.Invoke();
    }
}
