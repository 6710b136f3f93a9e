/*
 * Renders the minimap camera into a 256x256 render texture handed to the SnakeUIManager. Each
 * frame it then sets the camera's size to the storm's current radius. The texture is released when
 * this object is destroyed.
 */
using Snake.Managers;
using UniRx;
using UnityEngine;

public class MiniMapFocus : MonoBehaviour
{
    [SerializeField] private Camera miniMapCamera;
    [SerializeField] private SnakeUIManager snakeUI;
    public RenderTexture MiniMapTexture { get; private set; }

    private void Start()
    {
        InitMiniMap();
        Observable.FromCoroutine(focus).Subscribe();
    }

    private void InitMiniMap()
    {
        MiniMapTexture = new RenderTexture(256, 256, 16, RenderTextureFormat.ARGB32);
        MiniMapTexture.Create();
        miniMapCamera.targetTexture = MiniMapTexture;
        snakeUI.SetupMMImage(MiniMapTexture);
    }

    private System.Collections.IEnumerator focus()
    {
        var storm = FindObjectOfType<StormManager>();
        yield return new WaitUntil(() => storm != null);
        while (true)
        {
            // Orthographic size is half the view height, so the view spans twice the radius.
            if (miniMapCamera != null)
                miniMapCamera.orthographicSize = storm.CurrentRadius;

            yield return Yielders.EndOfFrame;
        }
    }

    private void OnDestroy()
    {
        MiniMapTexture.Release();
    }
}
