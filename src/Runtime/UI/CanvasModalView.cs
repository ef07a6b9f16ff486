/*
 * Modal dialog on its own sorting canvas. SetContent fills the title and body, Show and Hide
 * toggle the root object, and the close, backdrop and confirm buttons become Closed and Confirmed
 * events. Show and Hide raise no events, and the button handlers hide nothing, so a subscriber to
 * Closed or Confirmed has to call Hide itself.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WrongKey.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class CanvasModalView : MonoBehaviour
    {
        [SerializeField] private int sortingOrder = 100;
        [SerializeField] private GameObject root;
        [SerializeField] private Canvas modalCanvas;
        [SerializeField] private TMP_Text titleLabel;
        [SerializeField] private TMP_Text bodyLabel;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button confirmButton;
        [SerializeField] private Button backdropButton;

        /// <summary>
        /// Reads activeSelf rather than activeInHierarchy, so a root under an inactive parent still
        /// reports visible.
        /// </summary>
        public bool Visible => root != null && root.activeSelf;

        public event Action Closed;
        public event Action Confirmed;

        private void Awake()
        {
            // Sorting is forced once in Awake, so the modal draws above canvases with a lower
            // order. Changing sortingOrder afterwards has no effect until the component is created
            // again.
            if (modalCanvas != null)
            {
                modalCanvas.overrideSorting = true;
                modalCanvas.sortingOrder = sortingOrder;
            }
        }

        private void OnEnable()
        {
            // Listeners are added here and removed in OnDisable, so disabling and re-enabling
            // never stacks duplicate handlers. The backdrop shares HandleClose, so a click outside
            // the dialog counts as closing.
            if (closeButton != null) closeButton.onClick.AddListener(HandleClose);
            if (confirmButton != null) confirmButton.onClick.AddListener(HandleConfirm);
            if (backdropButton != null) backdropButton.onClick.AddListener(HandleClose);
        }

        private void OnDisable()
        {
            if (closeButton != null) closeButton.onClick.RemoveListener(HandleClose);
            if (confirmButton != null) confirmButton.onClick.RemoveListener(HandleConfirm);
            if (backdropButton != null) backdropButton.onClick.RemoveListener(HandleClose);
        }

        public void SetContent(string title, string body)
        {
            if (titleLabel != null) titleLabel.text = title;
            if (bodyLabel != null) bodyLabel.text = body;
        }

        public void Show()
        {
            if (root != null) root.SetActive(true);
        }

        public void Hide()
        {
            if (root != null) root.SetActive(false);
        }

        private void HandleClose()
        {
            Closed?.Invoke();
        }

        private void HandleConfirm()
        {
            Confirmed?.Invoke();
        }
    }
}
