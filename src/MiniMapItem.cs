/*
 * Makes a minimap marker follow a target in each LateUpdate by copying its position at the fixed
 * height yPos and its yaw while keeping its own pitch and roll. The marker destroys itself once
 * the target is inactive in the hierarchy.
 */
using UnityEngine;

public class MiniMapItem : MonoBehaviour
{
    [SerializeField] private Material miniMapItemMaterial;
    [SerializeField] private Transform targetTransform;

    private MeshRenderer renderer;

    [SerializeField] private float yPos = 2.0f;

    private void Start()
    {
        renderer = GetComponent<MeshRenderer>();
        renderer.material = miniMapItemMaterial;

    }

    /// <summary>
    /// Must be called before Start, because Start is where the stored material is applied to the
    /// renderer.
    /// </summary>
    public void Setup(Material material, Transform target)
    {
        miniMapItemMaterial = material;
        targetTransform = target;
    }

    private void LateUpdate()
    {
        if (targetTransform == null)
            return;

        if (!targetTransform.gameObject.activeInHierarchy) 
        {
            Destroy(gameObject);
            return;
        }

        var position = targetTransform.position;
        position.y = yPos;
        transform.position = position;

        var rot = Quaternion.Euler(transform.eulerAngles.x, targetTransform.eulerAngles.y, 
            transform.eulerAngles.z);
        transform.rotation = rot;
    }
}
