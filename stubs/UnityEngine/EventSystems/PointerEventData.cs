// Stand-in for UnityEngine.EventSystems.PointerEventData and RaycastResult.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        /// <summary>
        /// The event system argument is ignored; Unity's constructor stores it.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
    }
}
