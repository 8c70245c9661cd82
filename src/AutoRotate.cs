/*
 * Orbits this object's transform around a world point and axis every frame.
 */
using UnityEngine;

public class AutoRotate : MonoBehaviour
{
    public Vector3 Center        = Vector3.zero;
    public Vector3 Axis          = Vector3.up;
    public float   AngleIncrease = 1f;

    void Update()
    {
        if (AngleIncrease != 0)
        {
            // Scaling by deltaTime turns AngleIncrease into degrees per second.
            transform.RotateAround(Center, Axis, AngleIncrease * Time.deltaTime);
        }
    }
}
