/*
 * Bumper that plays a bounce animation on every hit. It can use its own bounciness, and it can
 * replace the incoming body's velocity with a fixed impulse.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class BumperAnimationController : MonoBehaviour
{
    [Header("Bounciness")]
    public bool overrideBounciness;
    public float bounciness = 1.3f;

    [Header("Force bounce")]
    public bool forceBounce;
    public Vector2 forceImpulse = new Vector2(1.0f, 1.0f);
    
    Animator animator;

    private void Awake ()
    {
        animator = GetComponent<Animator>();

        if (overrideBounciness)
        {
            var collider = GetComponent<CapsuleCollider2D>();
            var mat = collider.sharedMaterial;
            // Works on a copy of the shared physics material, so other colliders using that
            // material keep their bounciness.
            var instantiateMat = Instantiate(mat);
            instantiateMat.bounciness = bounciness;
            collider.sharedMaterial = instantiateMat;
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        animator.SetTrigger("Bounce");
        if (forceBounce)
        {
            var rb = other.gameObject.GetComponent<Rigidbody2D>();
            if (rb)
            {
                // The velocity is cleared first, so the result does not depend on how the body
                // hit. It then leaves with velocity forceImpulse divided by its mass.
                rb.velocity = Vector2.zero;
                rb.AddForce(forceImpulse, ForceMode2D.Impulse);
            }
        }
    }
}
