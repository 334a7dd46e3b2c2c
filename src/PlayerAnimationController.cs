/*
 * Chooses the player's animation state each frame from velocity and position relative to the hook
 * point, and passes it to the Animator as the integer State parameter. Update works out states
 * only while a hook point applies. SetState filters each change through a cooldown and a minimum
 * hook animation time.
 */
using AlreNor.Services.DevTools;
using UnityEngine;

public class PlayerAnimationController : MonoBehaviour
{
    public Animator animator;
    public SpriteRenderer renderer;

    private PlayerController controller;

    public PlayerState currentState { get; private set; }

    [Header("Hooked vars")]
    public float hookedStoppedSpeedThreshold = .1f;
    private float hookTime;
    public float hookAnimationDuration=.5f;

    private float switchTime;
    [Header("Misc")]
    public float minCooldownBetweenAnimations = .2f;


    public float rollDuration = .2f;

    #region UNITY CALLS

    void Awake()
    {
        controller = GetComponent<PlayerController>();
        SetState(PlayerState.Fall);
    }

    private void Update()
    {
        var state = currentState;
        Vector2 v = controller._rb.velocity;

        // When the real player is not hooked, only the facing is updated and the state is left to
        // other SetState callers.
        if (controller.isReal && controller.hookedTarget == null)
        {
            renderer.flipX = v.x < 0;
            
            return;
        }

        // A controller that is not real uses balancingHook as its pivot.
        Vector3 targetPos= controller.isReal ? controller.hookedTarget.transform.position : controller.balancingHook.transform.position;
        // Below the pivot the sprite faces along its velocity; above it the facing test is
        // reversed, and forward or backward depends on which side of the pivot's x the player is
        // on. For example, below the pivot, to its left and moving left, flipX is true and the
        // state is RunningBackward.
        if (controller._t.position.y <= targetPos.y)
        {
            renderer.flipX = v.x < 0;
            if (v.magnitude <= hookedStoppedSpeedThreshold)
            {
                state = PlayerState.HookStopped;
            }
            else
            {
                if (controller._t.position.x <= targetPos.x)
                {
                    state = renderer.flipX ? PlayerState.RunningBackward : PlayerState.RunningForward;
                }
                else
                {
                    state = renderer.flipX ? PlayerState.RunningForward : PlayerState.RunningBackward;
                }
            }
        }
        else
        {
            renderer.flipX = v.x > 0;
            if (controller._t.position.x > targetPos.x)
            {
                state = renderer.flipX ? PlayerState.RunningForward : PlayerState.RunningBackward;
            }
            else
            {
                state = renderer.flipX ? PlayerState.RunningBackward : PlayerState.RunningForward;
            }
        }

        SetState(state);
    }

    #endregion

    #region CORE LOGIC

    public void SetState(PlayerState state, bool force = false)
    {
        // A request for the current state is ignored, and unless forced, a change within
        // minCooldownBetweenAnimations of the last switch is dropped; with 0.2, a request 0.15 s
        // after a switch is ignored.
        if (currentState == state || (!force && Time.time - switchTime < minCooldownBetweenAnimations)) return;

        //per ragioni di hook
        if (currentState == PlayerState.Hook)
        {
            // Leaving Hook for HookFast or HookSlow waits until hookAnimationDuration has passed
            // since the hook began.
            if (state == PlayerState.HookFast || state == PlayerState.HookSlow)
            {

                if (Time.time - hookTime < hookAnimationDuration)
                {
                    return;
                }
                hookTime = Time.time;
            }
        }

        // Once the state is None, only a forced call can replace it with Fall.
        if (!force && state == PlayerState.Fall && currentState == PlayerState.None)
        {
            return;
        }

        switchTime = Time.time;
        if (state == PlayerState.Hook)
        {
            hookTime = Time.time;
        }

        currentState = state;


        animator.SetInteger("State", (int)state);

        // One frame later the State parameter is overwritten with 9999, so the Animator sees the
        // Finished value for that single frame only.
        if (state == PlayerState.Finished)
        {
            Sequence.Create().AddFrameDelay(1).AddAction(() =>
            {
                animator.SetInteger("State", 9999);
            }).Run();
        }
    }

    #endregion
}
