/*
 * Shows one upgrade type as a slot with a count and a tooltip, derived from the matching bonus
 * total on a Battle. Render must be called again whenever the totals change. It hides the slot
 * while the derived count is zero.
 */
using UnityEngine;
using TMPro;

namespace WrongKey.Runtime.UI
{
    public sealed class CanvasUpgradeSlotView : MonoBehaviour
    {
        [SerializeField]
        private Upgrade upgrade;

        [SerializeField]
        private TMP_Text countLabel;

        [SerializeField]
        private HoverTooltipTrigger tooltip;

        [SerializeField]
        private string title;

        [SerializeField]
        [TextArea(2, 4)]
        private string description;

        public void Render(Battle game)
        {
            if (game == null)
                return;

            int value;
            int step;
            string unit;

            // Each upgrade maps to its bonus total and to the bonus that one purchase adds. The
            // default branch covers Variety and any other value.
            switch (upgrade)
            {
                case Upgrade.Resonance:
                    value = game.ResonanceUpgrade;
                    step = 15;
                    unit = "%";
                    break;

                case Upgrade.Resolution:
                    value = game.ResolutionUpgrade;
                    step = 4;
                    unit = "";
                    break;

                default:
                    value = game.VarietyUpgrade;
                    step = 2;
                    unit = "";
                    break;
            }

            // Integer division: a Resonance total of 45 gives 3, while 14 gives 0 and hides the
            // slot.
            int count = value / step;

            gameObject.SetActive(count > 0);

            if (count == 0)
                return;

            if (countLabel != null)
            {
                countLabel.text = "×" + count;
            }

            if (tooltip != null)
            {
                // The tooltip shows the raw bonus total with its unit, for example +45%, not the
                // count.
                tooltip.SetDescription($"{title}\n{description}\nБонус от улучшений: +{value}{unit}");
            }
        }
    }
}
