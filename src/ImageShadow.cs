using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageShadow : MonoBehaviour
{
    public Material ShadowMaterial;
    [HideInInspector]
    public Vector2 offset;
    public float offsetX, offsetY;
    public int sortingOrderDifference;
    public bool updateSpriteOverTime = true;
    public bool updatePositionOverTime = true;
    private Image imgCaster;
    private Image imgShadow;
    private RectTransform transCaster;
    private RectTransform transShadow;


    private void Start()
    {
        offset = new Vector2(offsetX, offsetY);
        transCaster = GetComponent<RectTransform>();
        transShadow = (new GameObject()).AddComponent<RectTransform>();
        transShadow.parent = transCaster;
        transShadow.gameObject.name = "Shadow";
        transShadow.localRotation = Quaternion.identity;
        Vector3 localScale = new Vector3(1, 1, 1);
        for (Transform p = transShadow.transform; p != null; p = p.parent)
            localScale = localScale.Multiply(p.localScale);
        transShadow.localScale = localScale;
        imgCaster = GetComponent<Image>();
        imgShadow = transShadow.gameObject.AddComponent<Image>();
        imgShadow.material = ShadowMaterial;
        imgShadow.color = Color.white;
        transShadow.SetAndStretchToParentSize();
        transShadow.position = new Vector2(transCaster.position.x + offset.x, transCaster.position.y + offset.y);
    }

    private void LateUpdate()
    {
        if (updateSpriteOverTime)
            imgShadow.sprite = imgCaster.sprite;
        if (updatePositionOverTime)
            transShadow.position = new Vector2(transCaster.position.x + offset.x, transCaster.position.y + offset.y);
    }
}
