/*
 * Each frame eases the camera toward EndCinematic's position with a ten-second smoothing time, and
 * turns it slowly toward its rotation.
 */
using UnityEngine;

public class CinematicCamScript : MonoBehaviour
{
    public GameObject EndCinematic;

    private float _smoothDampingTime = 10.0f;
    private Vector3 _dampVelocity = Vector3.zero;

    private void Update()
    {
        this.transform.position = Vector3.SmoothDamp(this.transform.position, EndCinematic.transform.position, ref _dampVelocity, _smoothDampingTime);

        this.transform.rotation = Quaternion.Lerp(transform.rotation, EndCinematic.transform.rotation, Time.deltaTime * 0.05f);
    }
}
