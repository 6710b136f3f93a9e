/*
 * Forwards setup and reset calls to a serialized SnakeAnimatedMovement, and uses DOTween to tween
 * this object's position for its entry and exit.
 */
#region

using DG.Tweening;
using UnityEngine;

#endregion

public class AnimatedSnake : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private SnakeAnimatedMovement snake;

    #endregion

    public void Setup()
    {
        snake.Setup();
        // Init runs after Setup in both full overloads; the helmet-only overload leaves it out.
        snake.Init();
    }

    public void Setup(Sprite helmetSprite)
    {
        snake.Setup(helmetSprite);
    }

    public void Setup(SnakeBodyConfig bodyConfig, Sprite helmetSprite)
    {
        snake.Setup(bodyConfig, helmetSprite);
        snake.Init();
    }

    public void ResetSnake()
    {
        snake.RemoveBody();
    }

    public void MoveOut()
    {
        // Jumps 0.4 units back along its right axis, then tweens forward to the starting point
        // over one second.
        transform.position -= 0.4f * transform.right;
        transform.DOMove(transform.position + 0.4f * transform.right, 1f);
    }

    public void MoveIn()
    {
        transform
            .DOMove(transform.parent.position, 1.5f)
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
    }
}
