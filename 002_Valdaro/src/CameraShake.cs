/*
 * Shakes a camera by jittering its local position around the position saved when Shake was called,
 * then puts it back. A call is ignored while a shake is running. Otherwise, once the Delay
 * callback sets the duration, Update offsets the camera by up to shakeAmount each frame and counts
 * down.
 */
using UnityEngine;
using Fox;

public class CameraShake : NorreVio
{

    public Transform camTransform;
    public float shakeAmount = 0.7f;
    public float decreaseFactor = 1f;

    public float _shakeDuration;
    private float _currentShakeDuration;
    private bool _isShaking;
    
    Vector3 originalPos;
    
    public void Shake(float delay)
    {
        if(_isShaking)
            return;
        // Until the Delay callback runs, _isShaking is still false, so a second call in that
        // window saves the position again.
        originalPos = camTransform.localPosition;
        Delay(delay, () =>
        {
            _currentShakeDuration = _shakeDuration;
            _isShaking = true;
        });
    }

    void Update()
    {
        if (_currentShakeDuration > 0)
        {
            camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;

            // With _shakeDuration 0.5 and decreaseFactor 1 the shake lasts about half a second;
            // decreaseFactor 2 halves that.
            _currentShakeDuration -= Time.deltaTime * decreaseFactor;
        }
        else if(_isShaking)
        {
            _currentShakeDuration = 0f;
            camTransform.localPosition = originalPos;
            _isShaking = false;
        }
    }
}
