using UnityEngine;

public class EndGameUIBehavior : MonoBehaviour
{

    private void OnDisable()
    {
        GameManager.Instance.colorChanger.SetLevelColor();
    }
}
