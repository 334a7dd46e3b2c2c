// What a camera-target clip does to ProCamera2D's targets when the timeline reaches it.
public enum PC2DAddOrRemoveCameraTarget
{
    Add,
    Remove
}
