// Stand-in for UnityEngine.UI.Selectable: interactable state, pointer state and the state transitions subclasses hook.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled,
        }

        [SerializeField] private bool m_Interactable = true;

        private Image imageRef;
        [System.NonSerialized] private bool isPointerInside;
        [System.NonSerialized] private bool isPointerDown;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable != value)
                {
                    m_Interactable = value;
                    Transition(false);
                }
            }
        }

        public Image image
        {
            get
            {
                if (imageRef == null)
                {
                    imageRef = GetComponent<Image>();
                }
                return imageRef;
            }
        }

        /// <summary>
        /// Never yields Selected, since no selection is tracked, unlike Unity, where the
        /// EventSystem's current selection gives that state.
        /// </summary>
        private SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        // A CanvasGroup above with interactable off makes the selectable non-interactable, as in Unity.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup canvasGroup = t.GetComponent<CanvasGroup>();
                if (canvasGroup != null && canvasGroup.enabled && !canvasGroup.interactable) return false;
            }
            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Transition(true);
        }

        protected override void OnDisable()
        {
            isPointerInside = false;
            isPointerDown = false;
            DoStateTransition(SelectionState.Normal, true);
            base.OnDisable();
        }

        /// <summary>
        /// Empty here; Unity's base applies the colour tint, sprite swap or animation for the
        /// state.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        /// <summary>
        /// The event data is ignored, so any button presses, whereas Unity reacts only to the left
        /// one.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            isPointerDown = true;
            Transition(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            isPointerDown = false;
            Transition(false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            Transition(false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            Transition(false);
        }

        private void Transition(bool instant)
        {
            if (IsActive())
            {
                DoStateTransition(currentSelectionState, instant);
            }
        }
    }
}
