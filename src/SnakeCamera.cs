/*
 * Eases the camera toward a target's horizontal position each FixedUpdate while keeping its own
 * height; SetupTarget snaps straight there first.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SnakeCamera : MonoBehaviour
{

	
	[SerializeField] private Transform m_Target;

	[Range(0, 50)]
	[SerializeField] private float smoothTime = 10;
	
	private Vector3 _targPos;

	public void SetupTarget(Transform target)
	{
		m_Target = target;
		TeleportCameraTo(target.position);
	}
	private void FixedUpdate()
	{
        targetFollow();
    }
    private void targetFollow()
    {
        _targPos = m_Target.position;
        _targPos.y = transform.position.y;
        // The fraction is smoothTime·deltaTime, so 10 at a 0.02 s step closes 20% of the gap;
        // m_Target must be set before this runs.
        transform.position = Vector3.Lerp(transform.position, _targPos, smoothTime * Time.deltaTime);
    }

	public void TeleportCameraTo(Vector3 position)
	{
        position.y = transform.position.y;

		transform.position = position;
	}
}
