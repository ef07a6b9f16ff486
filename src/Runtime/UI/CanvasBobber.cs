/*
 * Bobs a UI element back and forth along a direction with a sine wave on unscaled time, so it
 * keeps moving while the time scale is zero. The rest position is captured on enable and restored
 * on disable, so offsets never accumulate.
 */
using UnityEngine;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasBobber : MonoBehaviour
    {
        [SerializeField] private RectTransform target;
        [SerializeField] private Vector2 direction = Vector2.up;
        [SerializeField] private float distance = 6f;
        [SerializeField] private float speed = 2f;
        [SerializeField] private float phase;

        private Vector2 startPosition;

        private void Awake()
        {
            if (target == null)
                target = transform as RectTransform;
            if (target != null)
                startPosition = target.anchoredPosition;
        }

        private void OnEnable()
        {
            if (target != null)
                startPosition = target.anchoredPosition;
        }

        private void Update()
        {
            if (target == null)
                return;

            // With distance 6 the offset swings between -6 and 6. Phase shifts the wave so several
            // bobbers can move out of step.
            float offset = Mathf.Sin(Time.unscaledTime * speed + phase) * distance;
            target.anchoredPosition = startPosition + direction.normalized * offset;
        }

        private void OnDisable()
        {
            if (target != null)
                target.anchoredPosition = startPosition;
        }
    }
}
