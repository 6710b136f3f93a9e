using UnityEngine;
using UnityEngine.EventSystems;

public class OneHandController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    private float lastTapTime = 0f;

    /// <summary>
    /// Time allowed between two taps for them to count as a double tap.
    /// </summary>
    [SerializeField] private float doubleTapTime = 0.3f; // Время, в течение которого нужно обнаружить двойной тап

    public delegate void DoubleTapHandler();

    public event DoubleTapHandler OnDoubleTap;

    public void OnPointerDown(PointerEventData eventData)
    {
        // Проверяем, произошло ли нажатие дважды подряд
        if (Time.realtimeSinceStartup - lastTapTime < doubleTapTime)
        {
            OnDoubleTap?.Invoke();
            // A third tap starts a new pair rather than making a second double tap.
            lastTapTime = float.MinValue;
            return;
        }

        // Устанавливаем текущее время для следующей проверки
        lastTapTime = Time.realtimeSinceStartup;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
    }
}
