/*
 * Plays matching Spine animations on two skeletons, eyes and mouth, both on track 0, so each call
 * replaces whatever either one was playing. Start loops the idle animation. Shot queues a looping
 * idle after the shot animation, so the face returns to idle by itself. Hitting queues nothing and
 * stays on its animation, and die changes only the eyes, leaving the mouth as it was.
 */
using Snake.Managers;

using UnityEngine;

using Spine;
using Spine.Unity;
using Event = Spine.Event;

public class SnakeAnimationBehaviour : MonoBehaviour
{
    [Space]
    [Header("Eyes")]
    [SerializeField] private SkeletonAnimation eyesSpineAnimation;
    [SerializeField] [SpineAnimation] private string eyes_idle;
    [SerializeField] [SpineAnimation] private string eyes_Shot;
    [SerializeField] [SpineAnimation] private string eyes_Hitting;
    [SerializeField] [SpineAnimation] private string eyes_Die;


    [Space]
    [Header("Mouth")]
    [SerializeField] private SkeletonAnimation mouthSpineAnimation;
    [SerializeField] [SpineAnimation] private string mouth_idle;
    [SerializeField] [SpineAnimation] private string mouth_Shot;
    [SerializeField] [SpineAnimation] private string mouth_Hitting;
    [SerializeField] [SpineAnimation] private string mouth_Die;


    
    private void Start()
    {
        PlayIdleAnimation(true);
    }

    public void PlayIdleAnimation(bool isLoop = false)
    {
        eyesSpineAnimation.AnimationState.SetAnimation(0, eyes_idle, isLoop);
        mouthSpineAnimation.AnimationState.SetAnimation(0, mouth_idle, isLoop);
    }

    public void PlayShotAnimation(bool isLoop = false)
    {
        eyesSpineAnimation.AnimationState.SetAnimation(0, eyes_Shot, isLoop);
        // Queued with delay 0, so idle starts as the shot animation finishes; with isLoop true the
        // shot never ends and idle never begins.
        eyesSpineAnimation.AnimationState.AddAnimation(0, eyes_idle, true, 0f);

        mouthSpineAnimation.AnimationState.SetAnimation(0, mouth_Shot, isLoop);
        mouthSpineAnimation.AnimationState.AddAnimation(0, mouth_idle, true, 0f);
    }

    public void PlayHittingAnimation(bool isLoop = false)
    {
        eyesSpineAnimation.AnimationState.SetAnimation(0, eyes_Hitting, isLoop);
        mouthSpineAnimation.AnimationState.SetAnimation(0, mouth_Hitting, isLoop);
    }

    public void PlayDieAnimation(bool isLoop = false)
    {
        eyesSpineAnimation.AnimationState.SetAnimation(0, eyes_Die, isLoop);
    }


    void HandleShotEvent(TrackEntry trackEntry, Event e)
    {
        // Matches the event's name against the mouth shot animation name, then plays idle once.
        if (e.Data.Name == mouth_Shot)
        {
            PlayIdleAnimation(false);
        }
    }
}
