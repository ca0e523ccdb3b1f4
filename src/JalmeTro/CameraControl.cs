/*
 * Drives a Cinemachine FreeLook camera from input callbacks. The triggers turn it in 90-degree
 * steps, focus snaps its yaw to the nearest quarter turn and resets its height, and aim input
 * moves both axes directly.
 */
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;

namespace JalmeTro
{
    public class CameraControl : MonoBehaviour
    {
        public CinemachineFreeLook freeLookCamera;
        public float aimStrengthX = 10.2f;
        public float aimStrengthY = 1.2f;
        private bool _rotating;

        private void RotateCamera(float value)
        {
            // Adds the step, then rounds to a multiple of 90 so turns stay on quarter angles: from
            // 30, +90 gives 120, which rounds to 90.
            TweenXTo(Mathf.RoundToInt((freeLookCamera.m_XAxis.Value + value) / 90f) * 90);
        }

        private void TweenXTo(float value)
        {
            // A new X tween is ignored until the running one completes, so repeated presses do not
            // stack.
            if (_rotating) return;

            _rotating = true;
            DOTween.To(() => freeLookCamera.m_XAxis.Value,
                    (float v) => freeLookCamera.m_XAxis.Value = v, value, 0.3f)
                .OnComplete(() => _rotating = false);
        }

        private void TweenYTo(float value)
        {
            DOTween.To(() => freeLookCamera.m_YAxis.Value,
                    (float v) => freeLookCamera.m_YAxis.Value = v, value, 0.3f);
        }

        public void OnRightTrigger(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                RotateCamera(-90f);
            }
        }

        public void OnLeftTrigger(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                RotateCamera(90f);
            }
        }

        public void OnFocusCamera(InputAction.CallbackContext context)
        {
            if (context.started)
            {
                // Euler yaw is 0..360. Converting it to -180..180 makes rounding pick the nearer
                // quarter: 300 becomes -60, which rounds to -90.
                var camY = transform.localEulerAngles.y;
                if (camY > 180f)
                {
                    camY -= 360f;
                }
                TweenXTo(Mathf.Round(camY / 90f) * 90f);
                TweenYTo(0.57f);
            }
        }

        public void OnMoveAim(InputAction.CallbackContext context)
        {
            var value = context.ReadValue<Vector2>();
            Debug.Log(value);
            freeLookCamera.m_YAxis.Value += value.y * aimStrengthY;
            freeLookCamera.m_XAxis.Value += value.x * aimStrengthX;
        }
    }
}
