/*
 * Wobbles this object's child named "default" when the player touches this object, using DOTween
 * punch tweens with random height, rotation, vibrato and elasticity.
 */
using DG.Tweening;
using UnityEngine;

public class AnimateObject : MonoBehaviour
{
    private bool _animating;
    private Transform _child;
    private void OnEnable()
    {
        TouchManager.OnPlayerTouch += TouchManager_OnPlayerTouch;
        // The child is looked up on every enable, and without a "default" child touches do
        // nothing.
        _child = transform.Find("default");
    }
    private void OnDisable()
    {
        TouchManager.OnPlayerTouch -= TouchManager_OnPlayerTouch;
    }

    private void TouchManager_OnPlayerTouch(Transform touchedTransform, bool isOverUI)
    {
        if (touchedTransform == transform)
        {
            // _animating blocks overlapping punches until the position tween completes.
            if (!_animating && _child != null)
            {
                Vector3 startPosition = _child.position;
                _animating = true;
                float duration = Random.Range(0.3f, 0.7f);
                _child.
                    DOPunchPosition(new Vector3(0, Random.Range(0.2f, 0.5f), 0), duration,Random.Range(2,6),Random.Range(1f,2f),false)
                    .OnComplete(() => { _animating = false;
                        // Puts back the position captured before the punch so repeated taps cannot
                        // make the child drift.
                        _child.position = startPosition;
                    
                    });
                _child.DOPunchRotation(new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f)), duration, Random.Range(2, 6), Random.Range(2, 6));
            }
        }
    }
}
