/*
 * Asset holding one player skin's name, its normal and dance animators, and its falling sprite.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PlayerSkin")]
public class PlayerSkinScriptable : ScriptableObject
{
    public string name;
    public RuntimeAnimatorController animatorController;
    public RuntimeAnimatorController danceAnimatorController;
    public Sprite fallingSprite;
}
