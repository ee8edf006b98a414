/*
 * Moves the camera along x toward a point 9 units ahead of the target, at a speed raised by 0.25
 * every 2 seconds.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class CameraFollow : MonoBehaviour
{

    public Transform target;
    public float targetVelocity;


    void Start()
    {
        StartCoroutine(Acceleration());
    }

    IEnumerator Acceleration()
    {
        yield return new WaitForSeconds(2f);
        targetVelocity += 0.25f;
        // Each run starts the next before it ends, so a single chain keeps raising the speed.
        StartCoroutine(Acceleration());
    }

    void LateUpdate()
    {
        Vector3 _target = new Vector3(target.position.x + 9f, transform.position.y, transform.position.z);
        transform.position = Vector3.MoveTowards(transform.position, _target, Time.deltaTime * targetVelocity);
    }

}
