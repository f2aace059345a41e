/*
 * Polls mouse and keyboard every frame and forwards input to callbacks registered by other code
 * for clicks, drags and zooms. A left or middle press sends OnClick to any 2D collider under the
 * cursor and, if the pointer is off UI, starts a drag. While dragging, each frame reports the
 * world-space movement since the previous frame, and releasing the same button ends it. On
 * release, pending click registrations are resolved by how far the pointer moved and then
 * discarded. Scroll and plus/minus keys emit zoom steps only while the pointer is off UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputController : MonoBehaviour
{
    private static InputController instance;
    public static InputController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<InputController>();
            }
            return instance;
        }
    }
    public class ClickAction
    {
        /// <summary>
        /// Screen-space pointer position when the action was registered, compared against the
        /// release position.
        /// </summary>
        public Vector3 clickPosition;
        public Action onPointerStayedCallback;
        public Action onPointerMovedCallback;
        public ClickAction(Vector3 clickPosition, Action onPointerStayedCallback, Action onPointerMovedCallback)
        {
            this.clickPosition = clickPosition;
            this.onPointerStayedCallback = onPointerStayedCallback;
            this.onPointerMovedCallback = onPointerMovedCallback;
        }
    }

    public class DragAction
    {
        public Action<Vector3> onDragCallback;
        public Action<Vector3> onDragExitCallback;

        public DragAction(Action<Vector3> onDragCallback, Action<Vector3> onDragExitCallback)
        {
            this.onDragCallback = onDragCallback;
            this.onDragExitCallback = onDragExitCallback;
        }
    }

    public class ZoomAction
    {
        public Action<float> onZoomCallback;
        public Action onZoomExitCallback;

        public ZoomAction(Action<float> onZoomCallback, Action onZoomExitCallback)
        {
            this.onZoomCallback = onZoomCallback;
            this.onZoomExitCallback = onZoomExitCallback;
        }
    }
    

    private bool isDragging = false;
    private bool isZooming = false;

    private float previousZoomValue;
    private Vector3 dragMousePosition;
    /// <summary>
    /// Squared pixel distance, so it can be compared with sqrMagnitude without a square root.
    /// </summary>
    private int allowedTouchOffset;
    private List<ClickAction> clickActions = new List<ClickAction>();
    private List<DragAction> dragActions = new List<DragAction>();
    private List<ZoomAction> zoomActions = new List<ZoomAction>();

    private bool isDraggingWithMiddleButton = false;

    private void Start()
    {
        // Uses a tenth of the DPI, or a hundredth of width plus height when DPI is unknown: 160
        // DPI gives 16, squared to 256; a 1920x1080 screen with no DPI gives 30, squared to 900.
        allowedTouchOffset = (int)(Screen.dpi == 0f ? (Screen.height + Screen.width) / 100f : Screen.dpi / 10);
        allowedTouchOffset *= allowedTouchOffset;
    }

    public void Reset()
    {
        // Drops all registrations but leaves any drag in progress flagged.
        zoomActions.Clear();
        clickActions.Clear();
        dragActions.Clear();
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(2))
        {
            if (Camera.main != null)
            {
                // Remembers which button began the press so that only releasing that same button
                // ends the drag.
                isDraggingWithMiddleButton = Input.GetMouseButtonDown(2);
                // A zero direction makes the ray test only the point under the cursor.
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if (hit.transform != null)
                {
                    hit.transform.gameObject.SendMessage("OnClick");
                }

                if (!isDragging)
                {
                    if(!UIManager.IsPointerOverUI)
                    {
                        // World-space baseline from which the first drag delta is measured.
                        dragMousePosition = UIManager.MouseToWorldPosition;
                        isDragging = true;
                    }
                }
            }
        }

        if (!UIManager.IsPointerOverUI)
        {
            if (Input.mouseScrollDelta.y != 0f)
            {
                // Wheel zoom is suppressed while terraforming; the keyboard steps below are not.
                if (!(GameInputHandler.Instance?.terraformControllerUi?.IsTerraforming == true))
                {
                    foreach (ZoomAction zoomAction in zoomActions)
                    {
                        zoomAction?.onZoomCallback.Invoke(Input.mouseScrollDelta.y);
                    }
                }
            }
		
		
            if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                foreach (ZoomAction zoomAction in zoomActions)
                {
                    // Keys give fixed steps of -1 and +1 instead of the wheel delta.
                    zoomAction?.onZoomCallback.Invoke(-1f);
                }
            }

            if (Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                foreach (ZoomAction zoomAction in zoomActions)
                {
                    zoomAction?.onZoomCallback.Invoke(1f);
                }
            }
        }

        // The release must match the button recorded at the press, so a left release does not end
        // a middle-button drag.
        if ((Input.GetMouseButtonUp(0) && isDraggingWithMiddleButton == false) || (Input.GetMouseButtonUp(2) && isDraggingWithMiddleButton == true))
        {
            Vector3 clickMousePosition = Input.mousePosition;

            if (isDragging == true)
            {                
                isDragging = false;
                foreach (DragAction dragAction in dragActions)
                {
                    if (dragAction.onDragExitCallback != null)
                        dragAction.onDragExitCallback.Invoke(UIManager.MouseToWorldPosition);
                }

            }


            foreach (ClickAction clickAction in clickActions)
            {
                // Within the threshold the stayed callback runs; if it is null, the moved callback
                // runs instead, even for a stationary pointer.
                if ((clickAction.clickPosition - clickMousePosition).sqrMagnitude < allowedTouchOffset && clickAction.onPointerStayedCallback != null)
                {
                    clickAction.onPointerStayedCallback.Invoke();
                }
                else
                {
                    if (clickAction.onPointerMovedCallback != null)
                        clickAction.onPointerMovedCallback.Invoke();
                }
            }

            // Registrations last for one release only and must be renewed for the next click.
            clickActions.Clear();
        }

        if (isDragging == true)
        {
            foreach (DragAction dragAction in dragActions)
            {
                // The delta is in world units since the last frame, then the baseline advances, so
                // callbacks receive increments rather than totals.
                dragAction?.onDragCallback.Invoke(UIManager.MouseToWorldPosition - dragMousePosition);
            }
            
            dragMousePosition = UIManager.MouseToWorldPosition;
        }
    }

    public void RegisterOnClickAction(Action onPointerStayedCallback, Action onPointerMovedCallback = null)
    {
        // Clicks registered while the pointer is over UI are ignored and never receive a callback.
        if(!UIManager.IsPointerOverUI)
        {
            clickActions.Add(new ClickAction(Input.mousePosition, onPointerStayedCallback,
                onPointerMovedCallback));
        }
    }

    public DragAction RegisterOnDragAction(Action<Vector3> onDragCallback, Action<Vector3> onDragExitCallback = null)
    {
        dragActions.Add(new DragAction(onDragCallback, onDragExitCallback));
        // The returned instance is the handle UnregisterOnDragAction expects.
        return dragActions[dragActions.Count - 1];
    }

    public void UnregisterOnDragAction(DragAction action)
    {
        dragActions.Remove(action);
    }

    public ZoomAction RegisterOnZoomAction(Action<float> onZoomCallback, Action onZoomExitCallback = null)
    {
        zoomActions.Add(new ZoomAction(onZoomCallback, onZoomExitCallback));
        return zoomActions[zoomActions.Count - 1];
    }

    public void UnregisterOnZoomAction(ZoomAction action)
    {
        zoomActions.Remove(action);
    }
}
