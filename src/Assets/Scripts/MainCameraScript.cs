/*
 * Turns the camera with the mouse each frame, adding mouse-axis movement scaled by speedH and
 * speedV to yaw and pitch.
 */
using UnityEngine;

public class MainCameraScript : MonoBehaviour
{
    public float speedH = 2.0f;
    public float speedV = 2.0f;

    private float yaw = 0.0f;

    private float pitch = 0.0f;

    // Start is called before the first frame update
    void Start()
    {
    }

    void RotateCamera()
    {
        yaw  += speedH * Input.GetAxis("Mouse X");
        pitch -= speedV * Input.GetAxis("Mouse Y");

        // Both angles are clamped to ±90 degrees, e.g. a yaw of 95 becomes 90.
        if (System.Math.Abs(yaw) > 90.0f)
        {
            if (yaw > 0.0f)
                yaw = 90.0f;
            else
                yaw = -90.0f;
        }

        if (System.Math.Abs(pitch) > 90.0f)
        {
            if (pitch > 0.0f)
                pitch = 90.0f;
            else
                pitch = -90.0f;
        }

        transform.eulerAngles = new Vector3(pitch, yaw, 0.0f);
    }

    // Update is called once per frame
    void Update()
    {
        RotateCamera();
    }
}
