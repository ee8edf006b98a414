/*
 * Keeps the camera 4 units ahead of the target on x, at a fixed height and depth.
 */
using UnityEngine;

public class JumperCameraFollow : MonoBehaviour {
    public Transform target;

    private void LateUpdate() {
        transform.position = new Vector3(target.position.x + 4, 15, -30);
    }
}
