using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// On-screen joystick: dragging gives the unit direction from the joystick's centre to the
/// pointer, in screen axes; releasing it gives zero.
/// </summary>
public class JoystickController : MonoBehaviour, IDragHandler, IPointerUpHandler
{
    /// <summary>
    /// Drags closer to the centre than this many pixels give no direction.
    /// </summary>
    [SerializeField] private float deadZone = 5f;

    public Vector2 Direction { get; private set; }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 offset = eventData.position - (Vector2)transform.position;
        Direction = offset.magnitude > deadZone ? offset.normalized : Vector2.zero;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        ResetOutput();
    }

    public void ResetOutput()
    {
        Direction = Vector2.zero;
    }
}
