/*
 * Draws one slot of the phrase strip in either an empty or a filled state. Both render methods set
 * every label, both state objects, the mark and the background colour. A slot can therefore switch
 * states in any order without leftovers from the previous call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasPhraseSlotView : MonoBehaviour
    {
        [SerializeField] private Color emptyColor = new Color(1f, 1f, 1f, 0.20f);
        [SerializeField] private Color filledColor = Color.white;
        [SerializeField] private Color outOfKeyColor = new Color(0.95f, 0.30f, 0.30f);
        [SerializeField] private Image background;
        [SerializeField] private TMP_Text indexLabel;
        [SerializeField] private TMP_Text noteLabel;
        [SerializeField] private TMP_Text degreeLabel;
        [SerializeField] private GameObject emptyState;
        [SerializeField] private GameObject filledState;
        [SerializeField] private GameObject outOfKeyMark;

        public void RenderEmpty(int index)
        {
            // The index is zero-based but displayed one-based, so index 0 shows "1".
            if (indexLabel != null) indexLabel.text = (index + 1).ToString();
            if (noteLabel != null) noteLabel.text = string.Empty;
            if (degreeLabel != null) degreeLabel.text = string.Empty;
            if (emptyState != null) emptyState.SetActive(true);
            if (filledState != null) filledState.SetActive(false);
            if (outOfKeyMark != null) outOfKeyMark.SetActive(false);
            if (background != null) background.color = emptyColor;
        }

        public void RenderNote(int index, string note, string degree, bool outOfKey)
        {
            if (indexLabel != null) indexLabel.text = (index + 1).ToString();
            if (noteLabel != null) noteLabel.text = note;
            if (degreeLabel != null) degreeLabel.text = degree;
            if (emptyState != null) emptyState.SetActive(false);
            if (filledState != null) filledState.SetActive(true);
            // outOfKey drives both the warning mark and the background, which uses outOfKeyColor
            // instead of filledColor.
            if (outOfKeyMark != null) outOfKeyMark.SetActive(outOfKey);
            if (background != null) background.color = outOfKey ? outOfKeyColor : filledColor;
        }
    }
}
