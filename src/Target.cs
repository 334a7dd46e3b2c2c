/*
 * Drives a target's highlight through three states, Normal, Close and Hooked, mapped to the
 * Animator integer "State" values 0, 1 and 2, with the halo on only while closest. Each Mark
 * method returns early when already in its state, so repeated calls don't set the animator again.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(Animator))]
public class Target : MonoBehaviour
{
    private enum TargetState
    {
        Normal,
        Close,
        Hooked
    }

    public bool active = true;

    public GameObject halo;

    public Rigidbody2D rb {get; private set;}

    private SpriteRenderer rend;
    private Animator animator;
    private TargetState currentState;

    public void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        rend = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();

        // Forced because currentState already defaults to Normal, which would otherwise skip
        // setting the halo and the animator.
        MarkNormal(true);
    }

    public void MarkNormal(bool force = false)
    {
        if(!force && currentState == TargetState.Normal) return;

        halo.SetActive(false);
        animator.SetInteger("State", 0);
        currentState = TargetState.Normal;
    }

    public void MarkAsClosest()
    {
        if(currentState == TargetState.Close) return;

        halo.SetActive(true);
         // A hooked target that becomes closest gets its halo turned on but keeps its Hooked
         // animation and state.
         if(currentState == TargetState.Hooked) return;

        animator.SetInteger("State", 1);
        currentState = TargetState.Close;
    }
    public void MarkAsHooked()
    {
        if(currentState == TargetState.Hooked) return;

        halo.SetActive(false);
        animator.SetInteger("State", 2);
        currentState = TargetState.Hooked;
    }
}
