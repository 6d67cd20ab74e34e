using UnityEngine;

public class RotationCamera : MonoBehaviour
{
    public Transform target;
    public float orbitSpeed = 10f;

    public float distance = 5.0f;

    private float initialYPosition;
    // Start is called before the first frame update
    void Start()
    {
        initialYPosition = transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        transform.RotateAround(target.position, Vector3.up, orbitSpeed * Time.deltaTime); // Orbit around y-axis
        // Placed back along the view line, so the orbit radius is always distance, not the
        // starting offset.
        Vector3 cameraPosition = target.position - transform.forward * distance;
        transform.position = cameraPosition;
        transform.LookAt(target);
    }
}
