/*
 * Sets the camera's numeric boundaries. The left and right edges come from the x positions of two
 * named scene objects, and the top and bottom from fixed values.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class CameraBoundariesSetter : MonoBehaviour {

    public ProCamera2DNumericBoundaries bounds;
    public string startName = "StartCamera";
    public string endName = "EndCamera";
    public float topBoundary = 5.0f;
    public float botBoundary = -5.0f;

    public void SetCameraBoundaries()
    {
        // Find only returns active objects, and it throws here if no object has that name.
        bounds.LeftBoundary = GameObject.Find(startName).transform.position.x;
        bounds.RightBoundary = GameObject.Find(endName).transform.position.x;
        bounds.BottomBoundary = botBoundary;
        bounds.TopBoundary = topBoundary;
    }
}
