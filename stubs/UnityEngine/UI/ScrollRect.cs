// Stand-in for UnityEngine.UI.ScrollRect: the scroll position, with onValueChanged when it moves.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 normalizedPosition;

        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public float verticalNormalizedPosition
        {
            get => normalizedPosition.y;
            set
            {
                if (normalizedPosition.y != value)
                {
                    normalizedPosition.y = value;
                    onValueChanged.Invoke(normalizedPosition);
                }
            }
        }
    }
}
