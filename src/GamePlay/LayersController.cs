/*
 * Switches the map between view layers when a layer toggle turns on, fades a storm grayscale tint
 * on the map materials, and swaps ambient sound by layer and depth. A turned-on toggle reaches
 * OnLayerChange, which maps the toggle's array position to a layer and runs one layer method to
 * restyle the current level. It then pushes grayscale settings to the shader controller, notifies
 * the level and the registered callback, and picks the ambient track. SetStorm starts a countdown
 * that Update plays out frame by frame. lastDepth is shared state, written by RefreshAmbient and
 * read both for ambient choice and for DefaultMaterials. Init should run before a layer change
 * happens once the game has started, because the stored callback is invoked without a null check.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class LayersController : MonoBehaviour
{
    /// <summary>
    /// Length of the storm fade in seconds, since Update subtracts Time.deltaTime from the
    /// countdown.
    /// </summary>
    private const float MATERIAL_ANIMATION_DURATION = 1f;

    /// <summary>
    /// Builds a new one-element array on each read. Energy, Water and People use grayscaleMaterial.
    /// Otherwise stormMaterial is used only during a storm at depth 0, and emptyMaterial in every
    /// other case.
    /// </summary>
    public Material[] DefaultMaterials => new Material[] { IsInGrayscale ? grayscaleMaterial : ((isStorm && lastDepth == 0) ? stormMaterial : emptyMaterial) };
    public Material[] HighlightMaterials => new Material[] { highlightMaterial };
    private bool IsInGrayscale => SelectedLayer == ELayerType.Energy || SelectedLayer == ELayerType.Water || SelectedLayer == ELayerType.People;
    /// <summary>
    /// Buildings go gray during a storm at any depth, while the storm map material depends on
    /// lastDepth being 0.
    /// </summary>
    private bool IsBuildingInGrayscale => IsInGrayscale || isStorm;

    #region Material References

    /// <summary>
    /// Static, so every instance shares one pair of preview arrays and the controller that writes
    /// last sets them.
    /// </summary>
    private static Material[] previewMaterial;
    private static Material[] newBuildingsMaterial;

    public static Material[] PreviewMaterial => previewMaterial;
    public static Material[] NewBuildingsMaterial => newBuildingsMaterial;

    #endregion

    #region Development Inspector Variables

    [SerializeField] private Material emptyMaterial;
    [SerializeField] private Material grayscaleMaterial;
    [SerializeField] private Material stormMaterial;
    [SerializeField] private Material highlightMaterial;
    [SerializeField] private Material saturationMaterial;

    [SerializeField] private ExtendedToggle[] layerToggles;
    [SerializeField] private SoundInfo[] layerAmbient;
    [SerializeField] private SoundInfo caveAmbient;
    [SerializeField] private SoundInfo prologueAmbient;

    #endregion

    private ELayerType currentLayer;
    
    private bool isStorm;
    
    private int lastDepth;
    
    private UnityAction<ELayerType> onLayerChange;
    
    private bool updateStormMaterial;
    private float materialAnimationTime;
    
    private float stormGrayscaleValue;
    private Color stormGrayscaleColor;
    
    public ELayerType SelectedLayer => currentLayer;

    private void Update()
    {
        // materialAnimationTime counts down from 1 to 0, so t = time/duration runs 1→0. For a
        // starting storm the factor 1−t runs 0→1, fading EffectAmount 0→0.3 and the tint from
        // white to gray 200. For an ending storm the factor t fades it back. At time 0.5 the
        // factor is 0.5, giving 0.15.
        if (updateStormMaterial)
        {
            UpdateGrayscaleMaterials(
                Mathf.Lerp(0, 0.3f, isStorm ? 1 - (materialAnimationTime / MATERIAL_ANIMATION_DURATION) : (materialAnimationTime / MATERIAL_ANIMATION_DURATION)),
                Color.Lerp(Color.white, new Color(200 / 255f, 200 / 255f, 200 / 255f),
                    isStorm ? 1 - (materialAnimationTime / MATERIAL_ANIMATION_DURATION) : (materialAnimationTime / MATERIAL_ANIMATION_DURATION))
            );
            materialAnimationTime -= Time.deltaTime;
            // The last frame may overshoot below zero, so the end values are set exactly. When a
            // storm ends, the layer is reapplied so DefaultMaterials stop returning stormMaterial.
            if (materialAnimationTime <= 0)
            {
                UpdateGrayscaleMaterials(isStorm ? 0.3f : 0f, isStorm ? new Color(200 / 255f, 200 / 255f, 200 / 255f) : Color.white);
                updateStormMaterial = false;
                if (!isStorm)
                {
                    OnLayerChange(layerToggles[(int)currentLayer]);
                }
            }
        }
    }

    public void SetStorm(bool isStorm)
    {
        // A changed value starts the fade, which Update reads after isStorm is set below. The same
        // value stops any running fade and snaps straight to the end values.
        if (this.isStorm != isStorm)
        {
            materialAnimationTime = MATERIAL_ANIMATION_DURATION;
            updateStormMaterial = true;    
        }
        else
        {
            updateStormMaterial = false;
            UpdateGrayscaleMaterials(isStorm ? 0.3f : 0f, isStorm ? new Color(200 / 255f, 200 / 255f, 200 / 255f) : Color.white);
        }
        
        this.isStorm = isStorm;
        // On a starting storm the layer is reapplied at once, so stormMaterial is on the map while
        // it fades in from zero.
        if (isStorm)
        {
            OnLayerChange(layerToggles[(int)currentLayer]);
        }
    }

    public void ForceUpdateLayers()
    {
        // Uses the toggle at currentLayer's index. OnLayerChange returns early, so nothing happens
        // if that toggle is off.
        OnLayerChange(layerToggles[(int)currentLayer]);
    }

    private void UpdateGrayscaleMaterials(float grayscaleValue, Color grayscaleColor)
    {
        stormGrayscaleValue = grayscaleValue;
        stormGrayscaleColor = grayscaleColor;
        
        // Writes to the shared stormMaterial asset, so every renderer that uses it sees the
        // change.
        stormMaterial.SetFloat("EffectAmount", grayscaleValue);
        stormMaterial.SetColor("Tint", grayscaleColor);
        GameManager.Instance.shaderController.OnGrayscaleValueChange(BuildingGrayscaleValue, BuildingGrayscaleColor);
    }

    /// <summary>
    /// In a grayscale layer, buildings take grayscaleMaterial's own values instead of the storm
    /// fade values.
    /// </summary>
    private Color BuildingGrayscaleColor => IsInGrayscale ? grayscaleMaterial.GetColor("Tint") : stormGrayscaleColor;
    private float BuildingGrayscaleValue => IsInGrayscale ? grayscaleMaterial.GetFloat("EffectAmount") : stormGrayscaleValue;

    #region Development Inspector Functions
    
    public void Init(UnityAction<ELayerType> onLayerChange, bool isHappinessAvailable)
    {
        this.onLayerChange = onLayerChange;
        
        // Applies the layer of the first toggle, but only if that toggle is already on.
        OnLayerChange(layerToggles[0]);

        RefreshToggles(GameManager.Instance.PlayData);
        
    }

    public void RefreshToggles(PlayData playData)
    {
        // The Utility toggle is shown only once "scouting" is in researchedTech.
        layerToggles[(int)ELayerType.Utility].gameObject.SetActive(playData.researchedTech.Contains("scouting"));
    }
    
    public void OnLayerChange(ExtendedToggle toggle)
    {
        // Calls for a toggle turning off are ignored, so each switch is handled once, by the
        // toggle that turned on.
        if (!toggle.isOn)
        {
            return;
        }
        
        // i becomes the toggle's array position. A toggle not in the array leaves i equal to the
        // array length, which falls to the else branches below and applies SurfaceLayer.
        int i = 0;
        foreach (var item in layerToggles)
        {
            if (item == toggle)
            {
                break;
            }

            i++;
        }

        var prevLayer = currentLayer;
        // Position 3 runs HappinessLayer but stores Surface as currentLayer. Ambient, the level
        // and the callback are therefore told Surface, and IsInGrayscale stays false.
        if (i == 3)
        {
            currentLayer = ELayerType.Surface;
        }
        else
        {
            currentLayer = (ELayerType)i;
        }
        
        
        if (i == 1)
        {
            EnergyLayer();
        }
        else if (i == 2)
        {
            WaterLayer();
        }
        else if (i == 3)
        {
            HappinessLayer();
        }else if (i == 4)
        {
            UtilityLayer();
        }
        else
        {
            SurfaceLayer();
        }
        
        // These run after the layer method so IsInGrayscale already reflects the new currentLayer.
        GameManager.Instance.shaderController.SetGrayscale(IsBuildingInGrayscale);
        GameManager.Instance.shaderController.OnGrayscaleValueChange(BuildingGrayscaleValue, BuildingGrayscaleColor);
        GameManager.Instance.CurrentLevel.OnLayerChange(currentLayer);

        if (GameManager.Instance.GameStarted)
        {
            onLayerChange.Invoke(currentLayer);
        }

        // prevLayer was captured before currentLayer changed, so the ambient code can tell whether
        // the surface group was crossed.
        ChangeAmbient(currentLayer, prevLayer);

        if (GameInputHandler.Instance && GameInputHandler.Instance.IsTileSelected)
        {
            GameInputHandler.Instance.DeselectTile();
        }
    }

    private void ChangeAmbient(ELayerType layerType, ELayerType oldLayerType)
    {
        // Surface and Utility form one group. Ambient is restarted only when a switch crosses into
        // or out of that group. Example: Surface→Energy stops the main ambient and plays the
        // People and Energy tracks, while Energy→Water only plays the Water track.
        var isLayer1 = layerType == ELayerType.Surface || layerType == ELayerType.Utility;
        var wasLayer1 = oldLayerType == ELayerType.Surface || oldLayerType == ELayerType.Utility;
        if (layerType == ELayerType.Energy)
        {
            if (isLayer1 != wasLayer1)
            {
                SoundPlayer.Instance.ambientSource.Stop();
                SoundManager.Play(layerAmbient[(int)ELayerType.People]);
            }
            SoundManager.Play(layerAmbient[(int)layerType]);
            return;
        }

        if (layerType == ELayerType.Water)
        {
            if (isLayer1 != wasLayer1)
            {
                SoundPlayer.Instance.ambientSource.Stop();
                SoundManager.Play(layerAmbient[(int)ELayerType.People]);
            }
            SoundManager.Play(layerAmbient[(int)layerType]);
            return;
        }

        // Layers other than Energy and Water play their own track at depth 0, or caveAmbient
        // underground. The extra ambient source is stopped only on this path.
        if (isLayer1 != wasLayer1)
        {
            SoundPlayer.Instance.ambientSource.Stop();
            SoundPlayer.Instance.ambientSource.Stop();
            if (lastDepth == 0)
            {
                SoundManager.Play(layerAmbient[(int)layerType]);    
            }
            else
            {
                SoundManager.Play(caveAmbient);
            }
        }
        
        SoundPlayer.Instance.extraAmbientSource.Stop();
    }

    public void RefreshAmbient(int depth, bool hard = false)
    {
        // lastDepth is updated even on the Energy and Water layers, so a later switch back picks
        // the right surface or cave track. It also changes which material DefaultMaterials
        // returns.
        var lastDepthTmp = lastDepth;
        lastDepth = depth;
        
        if (currentLayer == ELayerType.Energy || currentLayer == ELayerType.Water) return;

        // Restarts only when crossing between the surface and underground, or when hard is set.
        // Example: 0→2 plays caveAmbient, 2→3 does nothing, and 3→0 plays the layer track again.
        if (hard || (lastDepthTmp > 0 && depth == 0) || (lastDepthTmp == 0 && depth > 0))
        {
            SoundPlayer.Instance.ambientSource.Stop();
            if (depth == 0)
            {
                SoundManager.Play(layerAmbient[(int)currentLayer]);    
            }
            else
            {
                SoundManager.Play(caveAmbient);
            }
        }
        
        SoundPlayer.Instance.extraAmbientSource.Stop();
    }
    
    public void ChangeLayer(int layerType)
    {
        ChangeLayer((ELayerType)layerType);
    }
    
    public void ChangeLayer(ELayerType layer)
    {
        // This check runs before the Utility remap, so asking for Utility while on Surface still
        // turns the Surface toggle on.
        if (layer == currentLayer)
        {
            return;
        }
        
        if (layer == ELayerType.Utility)
        {
            layer = ELayerType.Surface;
        }
        
        // Toggles are looked up by enum value, so layerToggles must be ordered to match
        // ELayerType.
        layerToggles[(int)layer].isOn = true;
    }

    #endregion

    private void Awake()
    {
        // Fills the static preview arrays before any layer has been applied.
        UpdatePreviewMaterials(DefaultMaterials);
    }

    private void UpdatePreviewMaterials(Material[] previewMaterial)
    {
        LayersController.previewMaterial = previewMaterial;
        newBuildingsMaterial = previewMaterial;
    }
    
    /// <summary>
    /// Each layer method first clears what other layers show, such as highlights, the happiness
    /// overlay and the scanner, then applies its own view.
    /// </summary>
    private void HappinessLayer()
    {
        GameManager.Instance.CurrentLevel.DehighlightBuildings();
        GameManager.Instance.CurrentLevel.HideScannerLayer(GameManager.Instance.PlayData);
        GameManager.Instance.CurrentLevel.ShowHappiness(GameManager.Instance.PlayData);
        GameManager.Instance.CurrentLevel.SetMaterial(DefaultMaterials, true, true, true, true);
        GameManager.Instance.CurrentLevel.UpdateBuildingsMaterial(DefaultMaterials, HighlightMaterials, new List<ELayerType>(), true);
        UpdatePreviewMaterials(DefaultMaterials);
    }
    
    private void SurfaceLayer()
    {
        GameManager.Instance.CurrentLevel.DehighlightBuildings();
        GameManager.Instance.CurrentLevel.HideHappiness(GameManager.Instance.PlayData);
        GameManager.Instance.CurrentLevel.HideScannerLayer(GameManager.Instance.PlayData);
        GameManager.Instance.CurrentLevel.SetMaterial(DefaultMaterials, true, true, true, true);
        GameManager.Instance.CurrentLevel.UpdateBuildingsMaterial(DefaultMaterials, HighlightMaterials, new List<ELayerType>(), true);
        UpdatePreviewMaterials(DefaultMaterials);
    }
    
    private void EnergyLayer()
    {
        GameManager.Instance.CurrentLevel.DehighlightBuildings();
        GameManager.Instance.CurrentLevel.HideHappiness(GameManager.Instance.PlayData);
        GameManager.Instance.CurrentLevel.HideScannerLayer(GameManager.Instance.PlayData);
        // Power lines are highlighted, and the preview uses highlightMaterial instead of the gray
        // default.
        GameManager.Instance.CurrentLevel.HighlightBuildings(new List<EBuildingType>() { EBuildingType.PowerLine, EBuildingType.PowerLineStrong });
        GameManager.Instance.CurrentLevel.SetMaterial(DefaultMaterials, true, true, true, true);
        GameManager.Instance.CurrentLevel.UpdateBuildingsMaterial(DefaultMaterials, HighlightMaterials, new List<ELayerType>() { ELayerType.Energy }, true);
        UpdatePreviewMaterials(HighlightMaterials);
    }

    
    private void WaterLayer()
    {
        GameManager.Instance.CurrentLevel.DehighlightBuildings();
        GameManager.Instance.CurrentLevel.HideHappiness(GameManager.Instance.PlayData);
        GameManager.Instance.CurrentLevel.HideScannerLayer(GameManager.Instance.PlayData);
        // Water pipes get the same highlight treatment as power lines in EnergyLayer.
        GameManager.Instance.CurrentLevel.HighlightBuildings(new List<EBuildingType>() { EBuildingType.WaterPipe, EBuildingType.WaterPipeStrong });
        GameManager.Instance.CurrentLevel.SetMaterial(DefaultMaterials, true, true, true, true);
        GameManager.Instance.CurrentLevel.UpdateBuildingsMaterial(DefaultMaterials, HighlightMaterials, new List<ELayerType>() { ELayerType.Water }, true);
        UpdatePreviewMaterials(HighlightMaterials);
    }
    
    private void UtilityLayer()
    {
        GameManager.Instance.CurrentLevel.DehighlightBuildings();
        GameManager.Instance.CurrentLevel.HideHappiness(GameManager.Instance.PlayData);
        // This is the only layer method that shows the scanner layer.
        GameManager.Instance.CurrentLevel.ShowScannerLayer(GameManager.Instance.PlayData);
        GameManager.Instance.CurrentLevel.SetMaterial(DefaultMaterials, true, true, true, true);
        GameManager.Instance.CurrentLevel.UpdateBuildingsMaterial(DefaultMaterials, HighlightMaterials, new List<ELayerType>(), true);
        UpdatePreviewMaterials(DefaultMaterials);
    }
}
