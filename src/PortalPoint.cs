/*
 * Drives a LoadingIndicator over one Image: it is set up once at Awake, reset on every enable, and
 * started with a duration by StartIndicate.
 */
using UnityEngine;
using UnityEngine.UI;

public class PortalPoint : MonoBehaviour
{
    [SerializeField] private LoadingIndicator indicator = null;
    [SerializeField] private Image indicatorImage = null;

    private void Awake()
    {
        indicator.Setup(indicatorImage);
    }
    private void OnEnable()
    {
        indicator.ResetIndicator();
    }
    public void StartIndicate(float time)
    {
        indicator.StartLoading(time);
    }
}
