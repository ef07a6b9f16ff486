/*
 * One clickable piano key that turns battle state into visuals and clicks into pitch events. A
 * controller calls Configure to assign the pitch and labels, then calls Render whenever state
 * changes. Render stores whether presses and listen requests are allowed, and the click handlers
 * check those flags before raising Pressed or ListenRequested with the key's pitch. Flash plays
 * the press animation and briefly whitens the background, then restores the colour from the latest
 * Render. The authored background and face sprites are captured on the first Render and serve as
 * the last fallback when no state sprite is assigned.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasPianoKeyView : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// The Range attribute limits the value only in the inspector; Configure can store any
        /// integer.
        /// </summary>
        [SerializeField] [Range(0, 11)] private int pitch;
        [SerializeField] private Button button;
        [SerializeField] private Image background;
        [Tooltip("Assign the child Image displaying the key's face.")]
        [SerializeField] private Image character;
        [SerializeField] private TMP_Text noteLabel;
        [SerializeField] private TMP_Text hotkeyLabel;
        [SerializeField] private GameObject selectedMark;
        [SerializeField] private GameObject fatigueMark;
        [SerializeField] private GameObject lockedMark;
        [SerializeField] private GameObject resonantMark;
        [SerializeField] private GameObject scarMark;
        [SerializeField] private GameObject inKeyMark;
        [SerializeField] private Animator animator;
        [SerializeField] private string pressTrigger = "Press";
        [SerializeField] private Color normalColor = Color.white;
        [SerializeField] private Color selectedColor = new Color(0.95f, 0.75f, 0.20f);
        [SerializeField] private Color fatiguedColor = new Color(0.55f, 0.55f, 0.55f);
        [SerializeField] private Color lockedColor = new Color(0.35f, 0.35f, 0.35f);
        [SerializeField] private Color resonantColor = new Color(0.95f, 0.75f, 0.20f);

        [SerializeField] private Sprite normalSprite;
        [SerializeField] private Sprite selectedSprite;
        [SerializeField] private Sprite fatiguedSprite;
        [SerializeField] private Sprite lockedSprite;
        [SerializeField] private Sprite resonantSprite;
        [Tooltip("Replaces the key background while the key is cracked, including selected, fatigued and locked states.")]
        [SerializeField] private Sprite scarredSprite;
        [Tooltip("Optional. If empty, the original sprite from Character is used.")]
        [SerializeField] private Sprite normalFaceSprite;
        [SerializeField] private Sprite lockedFaceSprite;
        [SerializeField] private Sprite resonantFaceSprite;
        [Tooltip("Face for a key resting this turn.")]
        [SerializeField] private Sprite sleepingFaceSprite;
        [SerializeField] private Sprite scarredFaceSprite;
        [Header("Face sprites")]
        [Tooltip("Face tint. Use black on white keys and white on black keys.")]
        [SerializeField] private Color faceColor = Color.white;

        /// <summary>
        /// Both flags stay false until the first Render, so a key ignores every click before it has
        /// been rendered.
        /// </summary>
        private bool canPress;
        private bool canListen;
        /// <summary>
        /// Captured lazily on the first Render, before any sprite is overwritten, so they hold the
        /// sprites authored on the object.
        /// </summary>
        private Sprite originalBackgroundSprite;
        private bool backgroundSpriteCaptured;
        private Sprite originalFaceSprite;
        private bool faceSpriteCaptured;
        /// <summary>
        /// Null until a Render has run with a background assigned; FlashRoutine then falls back to
        /// its own saved colour.
        /// </summary>
        private Color? renderedColor;

        public int Pitch => pitch;

        public event Action<int> Pressed;
        public event Action<int> ListenRequested;

        private void OnEnable()
        {
            if (button != null) button.onClick.AddListener(HandlePressed);
        }

        private void OnDisable()
        {
            if (button != null) button.onClick.RemoveListener(HandlePressed);
        }

        public void Configure(int newPitch, string note, string hotkey)
        {
            pitch = newPitch;
            if (noteLabel != null) noteLabel.text = note;
            if (hotkeyLabel != null) hotkeyLabel.text = hotkey;
        }

        public void Render(bool inputEnabled, bool available, bool selected, bool fatigued, bool locked, bool resonant, bool scarred, bool inKey)
        {
            // Availability gates only the Pressed event. The button stays interactable whenever
            // input is enabled, so an unavailable key still shows click transitions and can be
            // right-clicked to listen, while HandlePressed drops the press.
            canPress = inputEnabled && available;
            canListen = inputEnabled;
            if (button != null) button.interactable = inputEnabled;
            if (selectedMark != null) selectedMark.SetActive(selected);
            if (fatigueMark != null) fatigueMark.SetActive(fatigued);
            if (lockedMark != null) lockedMark.SetActive(locked);
            if (resonantMark != null) resonantMark.SetActive(resonant);
            if (scarMark != null) scarMark.SetActive(scarred);
            // The in-key hint is hidden on fatigued or locked keys even when the pitch belongs to
            // the key.
            if (inKeyMark != null) inKeyMark.SetActive(inKey && !fatigued && !locked);

            // Sprite and tint share one priority: locked, then fatigued, then selected, then
            // resonant, then normal. For example, a key that is both locked and selected uses
            // lockedSprite and lockedColor.
            var backgroundSprite = locked ? lockedSprite
                : fatigued ? fatiguedSprite
                : selected ? selectedSprite
                : resonant ? resonantSprite
                : normalSprite;
            var backgroundColor = locked ? lockedColor
                : fatigued ? fatiguedColor
                : selected ? selectedColor
                : resonant ? resonantColor : normalColor;
            if (background != null)
            {
                if (!backgroundSpriteCaptured)
                {
                    originalBackgroundSprite = background.sprite;
                    backgroundSpriteCaptured = true;
                }
                // An assigned scarred sprite replaces the state sprite, yet the tint still follows
                // the state priority above. A missing state sprite falls back to normalSprite and
                // then to the captured original.
                background.sprite = scarred && scarredSprite != null ? scarredSprite
                    : backgroundSprite != null ? backgroundSprite
                    : normalSprite != null ? normalSprite : originalBackgroundSprite;
                background.color = backgroundColor;
                renderedColor = backgroundColor;
            }

            if (character != null)
            {
                if (!faceSpriteCaptured)
                {
                    originalFaceSprite = character.sprite;
                    faceSpriteCaptured = true;
                }
                // Face priority differs from the background: locked, then fatigued (the sleeping
                // face), then scarred, then resonant. So a key that is both scarred and fatigued
                // shows the sleeping face.
                character.sprite = GetFaceSprite(locked, fatigued, scarred, resonant);
                // The tint restarts from faceColor on every call, so dimming never accumulates. An
                // unavailable, unselected key gets alpha × 0.45, so 1 becomes 0.45, while a
                // selected key keeps full alpha even when unavailable.
                var color = faceColor;
                if (!available && !selected) color.a *= 0.45f;
                character.color = color;
            }
        }

        /// <summary>
        /// Each state wins only if its sprite is assigned; otherwise the check falls through,
        /// ending at normalFaceSprite or the captured original.
        /// </summary>
        private Sprite GetFaceSprite(bool locked, bool sleeping, bool scarred, bool resonant)
        {
            if (locked && lockedFaceSprite != null) return lockedFaceSprite;
            if (sleeping && sleepingFaceSprite != null) return sleepingFaceSprite;
            if (scarred && scarredFaceSprite != null) return scarredFaceSprite;
            if (resonant && resonantFaceSprite != null) return resonantFaceSprite;
            return normalFaceSprite != null ? normalFaceSprite : originalFaceSprite;
        }

        public void Flash()
        {
            if (animator != null && !string.IsNullOrEmpty(pressTrigger)) animator.SetTrigger(pressTrigger);
            // The coroutine is started only while the component is active and enabled, because
            // Unity cannot run coroutines on an inactive object. The animator trigger is still set
            // in that case.
            if (background != null && isActiveAndEnabled) StartCoroutine(FlashRoutine());
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity's Button reacts only to left clicks, so right clicks reach this handler as a
            // separate listen gesture. It is gated by enabled input but not by availability.
            if (eventData.button == PointerEventData.InputButton.Right && canListen)
                ListenRequested?.Invoke(pitch);
        }

        private void HandlePressed()
        {
            if (canPress) Pressed?.Invoke(pitch);
        }

        private IEnumerator FlashRoutine()
        {
            // After 0.08 s of real time the colour of the latest Render is restored, so a Render
            // or another flash in that window is not undone; before any Render the flash-time
            // colour is.
            var color = background.color;
            background.color = Color.white;
            // Realtime waiting lets the flash end even while Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(0.08f);
            background.color = renderedColor ?? color;
        }
    }
}
