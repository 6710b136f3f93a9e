/*
 * Eases one UI body part's vertical local position toward the point the head reports for this
 * part's index, once per physics step. The x and z values stay at what they were in Init. Nothing
 * moves until Init supplies a head.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

public class AnimatedBodyPart : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private Image image;

    [Range(0f, 20f)]
    [SerializeField]
    private float overTime = .5f;

    private SnakeAnimatedMovement head;
    private Vector3 portalPos;
    private Vector3 followPos;
    private Vector3 headPos;
    private Vector3 pos;
    private float posY;
    private int id;

    #endregion

    public Image Image => image;

    public void Init(int id, SnakeAnimatedMovement head)
    {
        this.id = id;
        this.head = head;

        transform.SetAsFirstSibling();
        transform.localScale = Vector3.one;

        pos.x = transform.localPosition.x;
        pos.z = transform.localPosition.z;
    }

    private void FixedUpdate()
    {
        movement();
    }

    private void movement()
    {
        if (head == null) return;

        followPos = head.GetPriviusBodyPartPosition(id);
        // With overTime 0.5 and a 0.02 s fixed step, the factor is 0.01, so each step closes 1% of
        // the remaining height gap.
        posY = Mathf.Lerp(posY, followPos.y, overTime * Time.deltaTime);
        pos.y = posY;

        transform.localPosition = pos;
    }
}
