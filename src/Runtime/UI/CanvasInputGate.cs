/*
 * Holds the gameplay interactivity flag and applies it to one CanvasGroup.
 */
using UnityEngine;

namespace WrongKey.Runtime.UI
{
    /// <summary>
    /// Applies gameplay interactivity to a Canvas gameplay group.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CanvasInputGate : MonoBehaviour
    {
        [SerializeField] private CanvasGroup gameplayGroup;
        [SerializeField] private bool hideWhenBlocked;
        [Range(0f, 1f)]
        [SerializeField] private float blockedAlpha = 0.72f;

        public bool Interactive { get; private set; }

        public void SetInteractive(bool value)
        {
            // Stored before the null check so Interactive reads correctly even without a group.
            Interactive = value;

            if (gameplayGroup == null)
                return;

            gameplayGroup.interactable = value;
            gameplayGroup.blocksRaycasts = value;
            // Alpha drops to blockedAlpha only when input is blocked and hideWhenBlocked is set;
            // otherwise it stays 1.
            gameplayGroup.alpha = value || !hideWhenBlocked ? 1f : blockedAlpha;
        }
    }
}
