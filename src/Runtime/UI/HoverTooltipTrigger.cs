/*
 * Shows a shared tooltip panel with this trigger's text while the pointer is over it. A static
 * field records which trigger currently owns the panel. Hiding and live text updates act only for
 * that owner.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace WrongKey.Runtime.UI
{
    public sealed class HoverTooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private GameObject tooltipPanel;

        [SerializeField]
        private TMP_Text descriptionLabel;

        [SerializeField]
        [TextArea(2, 4)]
        private string description;

        /// <summary>
        /// Shared by all triggers, and null when no tooltip is shown.
        /// </summary>
        private static HoverTooltipTrigger current;

        public void SetDescription(string value)
        {
            description = value;

            // Text already on screen is refreshed only when this trigger owns the panel.
            if (current == this && descriptionLabel != null)
            {
                descriptionLabel.text = description;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (tooltipPanel == null || descriptionLabel == null)
                return;

            current = this;
            descriptionLabel.text = description;
            tooltipPanel.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Hide();
        }

        private void OnDisable()
        {
            Hide();
        }

        private void Hide()
        {
            // Leaving or disabling a trigger that does not own the panel leaves another trigger's
            // tooltip visible.
            if (current != this)
                return;

            current = null;

            if (tooltipPanel != null)
            {
                tooltipPanel.SetActive(false);
            }
        }
    }
}
