/*
 * A single icon-and-number badge that shows its GameObject only when rendered as visible and
 * deactivates it otherwise. While shown it never catches pointer input. An interrupted state is
 * drawn with an optional overlay and a dimmed CanvasGroup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasEffectBadgeView : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private TMP_Text valueLabel;
        [Tooltip("Optional child overlay, such as a cross, shown when an enemy special is interrupted.")]
        [SerializeField] private GameObject cancelledMark;
        [Tooltip("Optional CanvasGroup on this badge for dimming an interrupted special.")]
        [SerializeField] private CanvasGroup visualGroup;
        [Range(0f, 1f)]
        [SerializeField] private float cancelledAlpha = 0.4f;

        public void RenderNumber(int value, bool cancelled = false)
        {
            // Only positive values show: 0 or -2 hides the badge, while 5 shows the text 5.
            Render(value > 0, value.ToString(), cancelled);
        }

        public void Render(bool visible, string value, bool cancelled = false)
        {
            if (!visible)
            {
                Hide();
                return;
            }

            // Raycasts are switched off on each render so the badge never blocks clicks on what
            // lies beneath.
            if (icon != null)
                icon.raycastTarget = false;
            if (valueLabel != null)
            {
                valueLabel.text = value ?? string.Empty;
                valueLabel.raycastTarget = false;
            }
            // The mark is skipped if it is this badge's own object, because toggling it would hide
            // the whole badge.
            if (cancelledMark != null && cancelledMark != gameObject)
                cancelledMark.SetActive(cancelled);
            if (visualGroup != null)
            {
                // With the default 0.4, an interrupted badge draws at 40 percent opacity.
                visualGroup.alpha = cancelled ? cancelledAlpha : 1f;
                visualGroup.interactable = false;
                visualGroup.blocksRaycasts = false;
            }
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            // Label, mark and alpha are reset so the next Render starts from a neutral state.
            if (valueLabel != null)
                valueLabel.text = string.Empty;
            if (cancelledMark != null && cancelledMark != gameObject)
                cancelledMark.SetActive(false);
            if (visualGroup != null)
                visualGroup.alpha = 1f;
            gameObject.SetActive(false);
        }
    }
}
