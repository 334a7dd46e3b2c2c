/*
 * Base screen state: StateManager calls Initialize on each activation and forwards OnDraw.
 */
namespace AlreNor.Services.DevTools.StateMachine
{
    public abstract class State
    {
        public virtual void Initialize()
        {

        }

        public abstract void OnDraw();
    }
}
