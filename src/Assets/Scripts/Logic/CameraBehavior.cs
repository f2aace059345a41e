/*
 * Drives an orthographic camera that pans from keyboard axes, optional screen-edge hovering and
 * pointer drags, and steps between discrete orthographic sizes derived from the screen height.
 * Start registers drag and zoom callbacks with InputController, and OnDestroy unregisters them.
 * Every zoom request goes through SetZoomIndex, which refreshes the size list and then either
 * snaps or tweens in SetZoom. The isLocked and isZooming flags are shared between player input and
 * scripted moves, and most position changes are reported to CurrentLevel.OnCameraMove.
 */
using System;
using System.Collections.Generic;
using LeTai.Asset.TranslucentImage;
using PixelCrushers.DialogueSystem;
using Sirenix.Serialization;
using UnityEngine;

public class CameraBehavior : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 100;
    [SerializeField] private float mouseMoveSpeed = 50;
    
    [SerializeField] private bool forcePixelPerfect = false;
    [SerializeField] private Camera cameraComponent;
    [SerializeField] private LeanTweenType cameraZoomEasyType;
    [SerializeField] private GameObject[] blockingObjects;

    private InputController.DragAction dragAction;
    /// <summary>
    /// Handles returned by registration and kept so OnDestroy can unregister the same callbacks.
    /// </summary>
    private InputController.ZoomAction zoomAction;

    /// <summary>
    /// Index into cameraSizes. Index 0 is the largest size (most zoomed out) and higher indices
    /// zoom in.
    /// </summary>
    private int zoomValue = 1;
    private List<float> cameraSizes = new List<float>();
    private const float SCROLL_MODIFIER = 500;
    private const float MIN_Z_DISTANCE = -100;
    private const float MAX_Z_DISTANCE = -300;
    public TranslucentImageSource TranslucentSource => cameraComponent.GetComponent<TranslucentImageSource>();
    private const int PIXELS_PER_UNIT = 1;

    private float OrthographicSize
    {
        get => cameraComponent.orthographicSize;
        set => cameraComponent.orthographicSize = value;
    }


    void Start()
    {
        dragAction = InputController.Instance.RegisterOnDragAction(Drag);
        zoomAction = InputController.Instance.RegisterOnZoomAction(OnZoom, FinishZoom);


        // Builds the size list before any zoom request can index into it.
        CalculateCameraSizes();
    }

    void OnDestroy()
    {
        // Unregistration is skipped when InputController is already gone.
        if (InputController.Instance != null)
        {
            if (dragAction != null)
            {
                InputController.Instance.UnregisterOnDragAction(dragAction);
            }
            
            if (zoomAction != null)
            {
                InputController.Instance.UnregisterOnZoomAction(zoomAction);
            }
        }
    }
    
    void Update()
    {
        // A missing GameManager counts as preview, so the camera stays still.
        if(GameManager.Instance?.IsPreview ?? true) return;
        // The static flag lets other code force a size rebuild and a return to the middle zoom
        // step on the next frame.
        if (recalculateZoom) ResetZoom();
        if(blockingObjects != null)
            foreach (var blockingObject in blockingObjects)
            {
                if (blockingObject.activeInHierarchy)
                    return;
            }

        if (isLocked) return;
        if (GameLoader.Instance.IsLoading)
        {
            return;
        }

        if (UIManager.Instance.modalDialog.isActiveAndEnabled)
        {
            return;
        }

        if (DialogueManager.Instance != null && ((StandardDialogueUI)DialogueManager.Instance.dialogueUI).gameObject.activeInHierarchy)
        {
            return;
        }
        
        
        var delta = new Vector3(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"), 0);
        
        // Clamping the length to 1 stops diagonal keys from moving faster than a single axis. For
        // example, (1,1) becomes about (0.707,0.707).
        if (delta.sqrMagnitude > 1.0f)
        {
            delta.Normalize();
        }
        
        var deltaPosition = delta * moveSpeed * Time.deltaTime;
        if (Config.moveCameraOnScreenEdges)
        {
            deltaPosition += GetMouseMoveInput() * mouseMoveSpeed * Time.deltaTime;
        }
        //Either will prevent the camera from going out of bounds or moving at all.
        deltaPosition = new Vector3(Mathf.Clamp(transform.position.x + deltaPosition.x, 0, MaxCameraLocation.x) - transform.position.x, 
            Mathf.Clamp(transform.position.y + deltaPosition.y, levelDepth * Config.DEPTH_Y_OFFSET.y, MaxCameraLocation.y + levelDepth * Config.DEPTH_Y_OFFSET.y) - transform.position.y);
        
        transform.Translate(deltaPosition);
        // The level is notified only when the clamp left some movement.
        if (deltaPosition != Vector3.zero)
        {
            GameManager.Instance?.CurrentLevel.OnCameraMove(transform.position);
        }
    }

    /// <summary>
    /// One location unit is 32 world units. If there is no GameManager or level, each bound falls
    /// back to 1.
    /// </summary>
    private Vector3 MaxCameraLocation => new Vector3((32 * GameManager.Instance?.CurrentLevel?.Dimension.x) ?? 1,
        (32 * GameManager.Instance?.CurrentLevel?.Dimension.y) ?? 1);

    private Vector3 GetMouseMoveInput()
    {
        Vector3 result = Vector3.zero;
        Vector3 mouse = Input.mousePosition;

        // The pointer must be within 5 pixels of an edge. Normalizing means a corner gives a
        // diagonal unit vector rather than (1,1).
        if (mouse.x >= Screen.width - 5)
            result.x = 1;
        else if (mouse.x <= 5)
            result.x = -1;

        if (mouse.y >= Screen.height - 5)
            result.y = 1;
        else if (mouse.y <= 5)
            result.y = -1;

        return result.normalized;
    }

    private void LateUpdate()
    {
    }

    private void Drag(Vector3 deltaPosition)
    {
        // Dragging is disabled while edge scrolling is on. Unlike Update, the drag path does not
        // clamp the position.
        if(Config.moveCameraOnScreenEdges) return;
        // Subtracting the delta moves the view opposite to the drag, so the map follows the
        // pointer.
        transform.position -= deltaPosition;

        GameManager.Instance?.CurrentLevel?.OnCameraMove(transform.position);
    }

    private bool isLocked = false;
    private bool isZooming = false;
    private int levelDepth;

    public void Lock()
    {
        isLocked = true;
    }

    public void Unlock()
    {
        isLocked = false;
    }

    private const int SCREEN_EDGE_MOVEMENT_PIXEL_OFFSET = 5;

    public void SetCamera(Location location)
    {
        transform.position = new Vector3(location.x * 32, location.y * 32, transform.position.z);

        GameManager.Instance?.CurrentLevel.OnCameraMove(transform.position);
    }

    public void ResetCamera(Location levelDimension)
    {
        // Centres the camera on the level. A 40×30 level puts it at (640, 480).
        transform.position = new Vector3(levelDimension.x * 32 / 2f, levelDimension.y * 32 / 2f, transform.position.z);

        GameManager.Instance?.CurrentLevel.OnCameraMove(transform.position);
    }

    public const float DEFAULT_VIGNETTE_VALUE = .1f;
    private int previousZoomIndex = 0;

    private void OnZoom(float deltaZoom)
    {
        // Wheel input is ignored while a soft zoom tween is running, so steps do not stack.
        if (isLocked || isZooming)
        {
            return;
        }

        if (deltaZoom > 0f)
        {
            ZoomIn();
        }
        else
        {
            ZoomOut();
        }
    }
    
    private void ZoomIn()
    {
        // Moving to a higher index gives a smaller orthographic size, which zooms in.
        SetZoomIndex(Mathf.Clamp(zoomValue + 1, 0, ZoomLevelsNum - 1), false, 0.7f);
    }

    private void ZoomOut()
    {
        SetZoomIndex(Mathf.Clamp(zoomValue - 1, 0, ZoomLevelsNum - 1), false, 0.7f);
    }

    private void FinishZoom()
    {
        // Snaps to the nearest listed size with a short 0.2 second tween once the zoom gesture
        // ends.
        SetZoomIndex(HelperTools.FindClosestNumberIndex(cameraSizes, OrthographicSize), true, .2f);
    }



    private const float MAX_ZOOM_DESKTOP = 150f;
    private const float MIN_ZOOM_DESKTOP = 1000f;
    private const int ZOOM_DELTA = 50;
    private float calculatedScreenHeight = 0;

    private void SetZoomIndex(int zoomIndex, bool softZoom = false, float zoomTime = 0.7f, Action callback = null)
    {
        // Refreshing first keeps the index valid if the screen height has changed.
        CalculateCameraSizes();
        // Out-of-range requests are clamped, so a huge index such as 10000 selects the most
        // zoomed-in size.
        zoomValue = Mathf.Clamp(zoomIndex, 0, cameraSizes.Count - 1);
        SetZoom(cameraSizes[zoomValue], softZoom, zoomTime, callback);
    }

    public static bool recalculateZoom = false;
    
    public void ResetZoom()
    {
        CalculateCameraSizes();
        // Picks the middle step. With 8 sizes this is index 4.
        SetZoomIndex(cameraSizes.Count / 2);
    }

    public void SetHardZoom(int zoomIndex)
    {
        SetZoomIndex(zoomIndex);
    }
    
    public void SetSoftZoom(int zoomIndex)
    {
        SetZoomIndex(zoomIndex, true, 0.5f);
    }
    
    public void SetSlowSoftZoom(int zoomIndex)
    {
        SetZoomIndex(zoomIndex, true, 1);
    }

    private void SetZoom(float cameraSize, bool softZoom = false, float zoomTime = 0.7f, Action callback = null)
    {
        // While locked, the size does not change, but the callback still runs so callers are not
        // left waiting.
        if (isLocked)
        {
            callback?.Invoke();
            return;
        }

        if (!softZoom)
        {
            OrthographicSize = cameraSize;

            // Depth is interpolated so the largest size sits at -300 and the smallest at -100.
            // Soft zooms leave z unchanged.
            this.transform.localPosition = new Vector3(
                this.transform.localPosition.x,
                this.transform.localPosition.y,
                cameraSizes.Count == 1 ? MIN_Z_DISTANCE : Mathf.Lerp(MIN_Z_DISTANCE, MAX_Z_DISTANCE, (cameraSize - cameraSizes[cameraSizes.Count - 1]) / (cameraSizes[0] - cameraSizes[cameraSizes.Count - 1])));
        }
        else
        {
            // This stays true until the tween completes and is what blocks OnZoom in the meantime.
            isZooming = true;
            LeanTween.value(OrthographicSize, cameraSize, zoomTime).setOnUpdate(SetCameraSize)
                .setOnComplete(() =>
                {
                    isZooming = false;
                    callback?.Invoke();
                }).setEase(LeanTweenType.easeInOutSine);
        }
    }

    private void SetCameraSize(float size)
    {
        OrthographicSize = size;
    }


    private int ZoomLevelsNum => cameraSizes.Count;

    private void CalculateCameraSizes()
    {
        // The list is cached per screen height unless recalculateZoom is set.
        if (Screen.height == calculatedScreenHeight && !recalculateZoom) return;
        recalculateZoom = false;
        calculatedScreenHeight = Screen.height;

        List<float> zoomRange = new List<float>();
        int numInc = 0;
        float tempZoom;
        
        do
        {
            numInc += 1;
            // Screen.height is an int, so this is integer division. At 1080 the values are 540,
            // 270, 180 and then 135, which ends the loop. Only 540, 270 and 180 fall inside the
            // 150 to 1000 band.
            tempZoom = Screen.height / (numInc * 2);
            if (tempZoom <= MIN_ZOOM_DESKTOP && tempZoom >= MAX_ZOOM_DESKTOP)
                zoomRange.Add(tempZoom);
        } while (tempZoom >= MAX_ZOOM_DESKTOP);

        // If no candidate fits the band, the last computed size is used alone.
        if (zoomRange.Count == 0)
            zoomRange.Add(tempZoom);

        cameraSizes.Clear();

            if (Config.pixelPerfectCamera || forcePixelPerfect)
            {
                // Pixel-perfect mode keeps only sizes that divide the screen height evenly in
                // half-steps.
                cameraSizes.AddRange(zoomRange);
                return;
            }
        
            // The span is split into steps of roughly 50. For 540 down to 180, deltaNum is 7 and
            // delta is about 51.4, giving 540, 488.6 … 231.4, and then 180 is appended. A
            // single-entry range gives deltaNum 0, so only that entry is kept.
            int deltaNum = (int)(zoomRange[0] - zoomRange[zoomRange.Count - 1]) / ZOOM_DELTA;
            float delta = (zoomRange[0] - zoomRange[zoomRange.Count - 1]) / deltaNum;
        
            for (int i = 0; i < deltaNum; i++)
            {
                cameraSizes.Add(zoomRange[0] - delta * i);
            }
        
            cameraSizes.Add(zoomRange[zoomRange.Count - 1]);
    }

    public static float MaxCameraSize(float maxSize)
    {
        //this one returns max available size but no greater than max size
        float tempZoom;
        int numInc = 0;
        do
        {
            numInc += 1;
            // Walks the same Screen.height/(2n) series and returns the first value not above
            // maxSize. For example, 1080 with maxSize 300 returns 270.
            tempZoom = Screen.height / (numInc * 2);
        } while (tempZoom > maxSize);

        return tempZoom;
    }

    public void SetLevelDepthLayer(int levelDepth)
    {
        this.levelDepth = levelDepth;
        // Depth d enables layer d+6 on top of layers 0 through 5, which are always drawn.
        int layerMask = 1 << (levelDepth + 6);
        cameraComponent.cullingMask = 63 | layerMask;
    }

    public void MoveToLocAnim(Location location, float speed = 128f, Action callback = null, float postDelay = 0f, float customDuration = 0f)
    {
        // Each depth level lowers y by 64 world units, matching the band used in Update.
        var locPos = new Vector3(location.x*32f, (location.y-location.z*2)*32f, transform.position.z);

        float delay = 0;
        if (GameManager.Instance.CurrentLevel.SelectedDepth != location.z)
        {
            // When the target is on another depth, the zoom, depth change and lock are deferred
            // through DelayMethod, and the move tween is delayed by 1 second to match.
            GameManager.Instance.DelayMethod(() =>
            {
                SetZoomIndex(10000, true);
                GameInputHandler.Instance.depthController.ChangeDepth(location.z, true);
                Lock();
            }, 1);
            delay = 1f;
        }
        else if(delay == 0) 
        {
            // The zoom has to start before Lock, because SetZoom does nothing while locked.
            SetZoomIndex(10000, true);
            Lock();
        }
        // Duration is distance divided by speed. For example, 256 units at 128 takes 2 seconds,
        // unless customDuration overrides it.
        var moveSpeed = customDuration > 0f ? customDuration : (Vector3.Distance(transform.position, locPos) / speed);

        LeanTween.move(gameObject, locPos, moveSpeed).setDelay(delay).setEase(LeanTweenType.easeInOutSine);
        // The unlock waits for the move, any depth delay and postDelay to finish before the
        // callback runs.
        LeanTween.delayedCall(moveSpeed+delay+postDelay, () =>
        {
            Unlock();
            callback?.Invoke();
        });
    }
}
