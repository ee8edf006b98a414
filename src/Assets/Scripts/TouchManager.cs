using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Raises OnPlayerTouch for each touch that begins over a collider. The bool tells whether that
/// finger is also over a UI element.
/// </summary>
public class TouchManager : MonoBehaviour
{
    public static event Action<Transform, bool> OnPlayerTouch;

    void Update()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            // Skips the raycast entirely when nobody is subscribed.
            if (touch.phase != TouchPhase.Began || OnPlayerTouch == null)
            {
                continue;
            }
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(touch.position), out hit))
            {
                OnPlayerTouch(hit.transform, EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(touch.fingerId));
            }
        }
    }
}
