using UnityEngine;

public class HaloAppearManager : MonoBehaviour
{

    public float appearDuration = 0.3f;

    //Animates the scale of the halo when enabling it
    private void OnEnable()
    {
        transform.SetScale(0);
        0f.CountTo(1f, appearDuration, val => { transform.SetScale(val); });
    }
}
