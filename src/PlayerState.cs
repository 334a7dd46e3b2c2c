// The player's animation states; the value is the Animator's "State" integer.
public enum PlayerState
{
    None,
    Fall,
    Hook,
    HookFast,
    HookSlow,
    HookStopped,
    Roll,
    RunningForward,
    RunningBackward,
    Finished
}
