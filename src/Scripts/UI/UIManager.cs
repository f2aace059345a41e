/*
 * Central UI hub found lazily in the scene: screens register one per type, SetScreen swaps the
 * visible screen, and turn and data updates go only to the current screen. Each frame, Update
 * animates zoom and pan floats on a shared material and clears the flag that lets IsPointerOverUI
 * raycast at most once per frame. It also creates the tooltip on first use, toggles a blocker
 * object and draws a debug id grid as gizmos.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

////Entry point for working with UI in game
public class UIManager : MonoBehaviour
{
    private static UIManager instance;
    [SerializeField] private GameObject blockGO;
    [SerializeField] private GameObject tooltipPrefab;
    [SerializeField] public ModalDialog modalDialog;
    [Header("Panning material")] 
    [SerializeField] private Material panningZoomMaterial;
    [SerializeField] private float zoomMaterialPeriod=2f;
    [SerializeField] private float zoomFrom=0.85f;
    [SerializeField] private float zoomTo=0.9f;
    [SerializeField] private bool circleMovement=false;
    private List<UIScreen> registeredScreens=new List<UIScreen>();
    private UIScreen currentScreen;
    private TooltipPanel tooltipPanel;

    public static UIManager Instance
    {
        get
        {
            if (instance==null)
            {
                instance=FindObjectOfType<UIManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// On first access the prefab is instantiated under this transform and hidden at once, so
    /// tooltipPrefab must carry a TooltipPanel component.
    /// </summary>
    public TooltipPanel Tooltip
    {
        get
        {
            if (tooltipPanel==null)
            {
                tooltipPanel=Instantiate(tooltipPrefab,transform).GetComponent<TooltipPanel>();
                tooltipPanel.Hide();
            }
            return tooltipPanel;
        }
    }

    
    
    public bool IsBlocked => blockGO.activeSelf;

    public void ToggleBlock(bool active)
    {
        blockGO.SetActive(active);
    }
    
    /// <summary>
    /// Both forward to the current screen, so at least one screen must have registered first.
    /// </summary>
    public void OnTurnFinished(PlayData playData)
    {
        currentScreen.OnTurnFinished(playData.header.turnNumber,playData.scenarioData,playData,playData.FreeHousePlaces, null);
    }

    public void UpdateData(bool immediateUpdate=false)
    {
            currentScreen.UpdateData(immediateUpdate);
    }

    void Update()
    {
        // Triangle wave with period zoomMaterialPeriod: with period 2, time 0 gives 1 and zoom
        // 0.9, time 1 gives 0 and zoom 0.85, time 2 gives 1 again. Skipped when both bounds are
        // equal.
        if (zoomFrom!=zoomTo)
        {
            var t=LeanTween.linear(0,1,Mathf.Abs((Time.time * 2 % (zoomMaterialPeriod * 2)/zoomMaterialPeriod)-1));
            var zoom=zoomFrom+(zoomTo-zoomFrom)*t;
            panningZoomMaterial.SetFloat("ZoomUV_Zoom_1", zoom);
        }

        
        if (circleMovement)
        {
             Vector2 mainPos = new Vector3(0.5f, 0.5f);
            Vector2 radius = new Vector3(0.5f, 0.5f);
            // One turn every 2 × zoomMaterialPeriod seconds; with period 2 at time 1 the angle is
            // π/2, so the position is (1, 0.5), staying within 0 to 1.
            float angle = Mathf.PI / zoomMaterialPeriod * Time.time % (Mathf.PI*2);
            Vector2 offset = new Vector2(Mathf.Sin(angle),Mathf.Cos(angle))*radius;
            var pos=(mainPos+offset);

            panningZoomMaterial.SetFloat("ZoomUV_PosX_1", pos.x);
            panningZoomMaterial.SetFloat("ZoomUV_PosY_1", pos.y);
        }
        else
        {
            // X and Y share one eased triangle wave of period 2 × zoomMaterialPeriod, so the
            // position sweeps the diagonal between (0,0) and (1,1).
            var t=LeanTween.easeInOutQuad(0,1,Mathf.Abs((Time.time % (zoomMaterialPeriod * 2)/zoomMaterialPeriod)-1));
            panningZoomMaterial.SetFloat("ZoomUV_PosX_1", t);
            panningZoomMaterial.SetFloat("ZoomUV_PosY_1", t);
        }
        // Reads earlier in a frame than this Update get the previous frame's cached result.
        uiPointerCheckWasMade = false;
    }
    
    
    /// <summary>
    /// If no live registered screen has the type, the old screen stays hidden but remains
    /// currentScreen.
    /// </summary>
    public void SetScreen(ScreenType screenType)
    {
        currentScreen?.Hide();
        foreach (var item in registeredScreens)
        {
            if (item!=null && item.GetScreenType()==screenType)
            {
                currentScreen=item;
                item.Show();
                break;
            }
        }
    }

    public void RegisterScreen(UIScreen uiScreen)
    {
        // Walking backwards lets RemoveAt drop destroyed entries and any earlier screen of the
        // same type without skipping items, so each type maps to its latest registration.
        for (var i = registeredScreens.Count-1; i >= 0; i--)
        {
            if (registeredScreens[i]==null || registeredScreens[i].GetScreenType()==uiScreen.GetScreenType())
            {
                registeredScreens.RemoveAt(i);
            }
        }
        registeredScreens.Add(uiScreen);
        // The first registered screen becomes current without Show being called; a replaced screen
        // that was current stays current.
        if (currentScreen==null)
        {
            currentScreen=uiScreen;
        }
    }

    
    /// <summary>
    /// Cell [i,j] draws a 32-unit cube at (i*32+16, j*32+16, 10), e.g. [2,3] at (80, 112); ids must
    /// be 0 to 7 to index the color table.
    /// </summary>
    public int[,] gizmosData;
    private void OnDrawGizmosSelected()
    {
        if (gizmosData!=null)
        {
            Color[]colors=new[]{Color.white,Color.green,Color.blue,Color.cyan,Color.gray,Color.red,Color.magenta,Color.yellow};
            var state=UnityEngine.Random.state;
          for (int i = 0; i < gizmosData.GetLength(0); i++)
          {
              for (int j = 0; j < gizmosData.GetLength(1); j++)
              {
                  var id = gizmosData[i, j];
                  Gizmos.color = colors[id];
                  Gizmos.DrawCube(new Vector3(i*32+16,j*32+16,10),Vector3.one*32);
              }
          }

          UnityEngine.Random.state = state;
        }
       
    }

    private static bool uiPointerCheckWasMade;
    private static bool isPointerOverUI;
    public static  bool IsPointerOverUI{
        get
        {
            if (!uiPointerCheckWasMade)
            {
                PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
                eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                List<RaycastResult> results = new List<RaycastResult>();
                EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
                isPointerOverUI = results.Count > 0;
                uiPointerCheckWasMade = true;
            }

            return isPointerOverUI;
        }
    }

    public static Vector3 MouseToWorldPosition {
        get
        {
            var mousePos=Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mousePos.z = 0;
            return mousePos;
        }
        
    }

    public float UiScale => transform.localScale.x;
}
