/*
 * Shows details for whatever the player has selected: a map tile, an anomaly or a building. Each
 * of the three Init overloads first calls ShowNew to hide every optional block and drop old toggle
 * listeners, then fills and reactivates only the blocks that apply, reading data from GameManager,
 * DataManager and the selected object. Repeated rows are pooled lists that
 * HelperTools.NormalizePool resizes to the needed count before each fill. The lastTile,
 * lastAnomaly and lastBuildingDisplay fields remember the previous selection, so the visiting
 * sound plays only when the selection changes. Building toggles change building state and then
 * queue a re-Init on GameManager.OnLateUpdate, so the panel redraws from the updated building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Globalization;

public class SelectionPanelUI : MonoBehaviour
{
    /// <summary>
    /// Alpha for the canvas groups of blocks that belong to a disabled building, or to effects that
    /// are not currently active. Fully active blocks use 1.
    /// </summary>
    const float DISABLED_ALPHA = 0.5f;
    #region MainBlock
    [Header("General")]
    [SerializeField]
    DoubleImageUI mainImage = null;
    [SerializeField]
    TextMeshProUGUI mainTitle = null;
    [SerializeField]
    TextMeshProUGUI mainLevel = null;
    [SerializeField]
    TextMeshProUGUI mainDescription = null;
    [SerializeField]
    GameObject productionBlock = null;
    [SerializeField]
    CanvasGroup productionCanvasGroup = null;
    [SerializeField]
    Transform productionHolder = null;
    /// <summary>
    /// Pooled production and storage rows. Both pools are cloned from productionPrefab and kept
    /// between calls. They differ only in the holder they are parented to.
    /// </summary>
    List<ViewPoolItemUI> mainProductionList = new List<ViewPoolItemUI>();
    List<ViewPoolItemUI> mainStorageList = new List<ViewPoolItemUI>();
    [SerializeField]
    GameObject storageBlock = null;
    [SerializeField]
    CanvasGroup storageCanvasGroup = null;
    [SerializeField]
    Transform storageHolder = null;
    [SerializeField]
    ViewPoolItemUI productionPrefab = null;
    [SerializeField]
    Sprite mainSpStorage = null;
    [SerializeField]
    Sprite mainSpProduction = null;
    #endregion

    #region Happiness
    [Header("Happiness")]
    [SerializeField]
    ViewPoolItemUI happinessUI = null;
    #endregion

    #region AreaOffset
    [Header("AreaOffset")]
    [SerializeField]
    GameObject areaGO = null;
    [SerializeField]
    CanvasGroup areaCanvasGroup = null;
    [SerializeField]
    AreaOffsetControlsUI areaOffsetControlsUI = null;
    [SerializeField]
    ViewPoolItemUI areaEffectUI = null;
    /// <summary>
    /// Pooled effect rows filled by ShowEffectsBlock and cloned from the hidden areaEffectUI
    /// template.
    /// </summary>
    List<ViewPoolItemUI> areaEffectList = new List<ViewPoolItemUI>();
    #endregion

    #region Infographic
    [Header("Infographic")]
    [SerializeField]
    GameObject infographicGO = null;
    [SerializeField]
    CanvasGroup infographicCanvasGroup = null;
    [SerializeField]
    ViewPoolItemUI infographicUI = null;
    [SerializeField]
    Sprite[] infographicIcons = null;
    /// <summary>
    /// Pooled discovery-mark rows. ShowInfographicBlock maps each mark index to an entry of
    /// infographicIcons.
    /// </summary>
    List<ViewPoolItemUI> infographicList = new List<ViewPoolItemUI>();
    #endregion

    #region DepositProgress
    [Header("DepositProgress")]
    [SerializeField]
    GameObject depositGO = null;
    [SerializeField]
    Image depositAmount = null;
    [SerializeField]
    TextMeshProUGUI[] depositTexts = null;
    [SerializeField]
    TooltipArea depositTooltip = null;
    #endregion

    #region AnomalyProgress
    [Header("AnomalyProgress")]
    [SerializeField]
    GameObject anomalyGO = null;
    [SerializeField]
    Image anomalyAmount = null;
    [SerializeField]
    TextMeshProUGUI anomalyText = null;
    [SerializeField]
    TooltipArea anomalyTooltip = null;
    #endregion

    #region TerraformProgress
    [Header("TerraformProgress")]
    [SerializeField]
    GameObject terraformGO = null;
    [SerializeField]
    Image terraformAmount = null;
    [SerializeField]
    TextMeshProUGUI terraformText = null;
    #endregion

    #region Upgrade
    [Header("Upgrade")]
    [SerializeField]
    GameObject upgradeGO = null;
    [SerializeField]
    CanvasGroup upgradeCanvasGroup = null;
    [SerializeField]
    TextMeshProUGUI upgradeTitleBonus = null;
    [SerializeField]
    TextMeshProUGUI upgradeBonus = null;
    [SerializeField]
    TextMeshProUGUI upgradeTitleProgress = null;
    [SerializeField]
    ViewPoolItemUI[] upgradeLevels = null;
    [SerializeField]
    ViewPoolItemUI upgradeExtraLevel = null;
    [SerializeField]
    Color[] upgradeFillColors = null;
    [SerializeField]
    TooltipArea upgradeTooltipArea = null;
    [SerializeField]
    ExtendedButton upgradeBreakdownButton = null;
    [SerializeField]
    Transform upgradeBreakdownButtonArrow = null;
    /// <summary>
    /// Whether the upgrade breakdown list is expanded. OnBreakdownButton flips it. ResetLastInfo
    /// and Hide never clear it, so the expanded or collapsed choice carries over to later building
    /// selections.
    /// </summary>
    bool upgradeBreakdownShow = false;
    #endregion

    #region UpgradeBreakdown
    [Header("UpgradeBreakdown")]
    [SerializeField]
    GameObject ubGO = null;
    [SerializeField]
    CanvasGroup ubCanvasGroup = null;
    [SerializeField]
    ViewPoolItemUI ubPrefab = null;
    [SerializeField]
    Sprite[] ubArrowIcons = null;
    [SerializeField]
    Color[] ubBackColors = null;
    /// <summary>
    /// Pooled breakdown rows, parented next to ubPrefab under the same parent.
    /// </summary>
    List<ViewPoolItemUI> ubList = new List<ViewPoolItemUI>();
    #endregion

    #region Error
    [Header("Error")]
    [SerializeField]
    GameObject errorGO = null;
    [SerializeField]
    ViewPoolItemUI errorUI = null;
    /// <summary>
    /// Pooled penalty rows, cloned from errorUI and parented beside it.
    /// </summary>
    List<ViewPoolItemUI> errorList = new List<ViewPoolItemUI>();
    #endregion

    #region ControlAndConsumption
    [Header("Control and consumption")]
    [SerializeField]
    GameObject controlAndConsumptionGO = null;

    #region Consumption
    [SerializeField]
    GameObject consumptionGO = null;
    [SerializeField]
    ViewPoolItemUI consumptionUI = null;
    /// <summary>
    /// Pooled consumption rows for the building's own upkeep.
    /// </summary>
    List<ViewPoolItemUI> consumptionList = new List<ViewPoolItemUI>();
    #endregion

    #region Control
    [SerializeField]
    GameObject controlGO = null;
    [SerializeField]
    ExtendedToggle controlTurnOn = null;
    [SerializeField]
    ExtendedToggle controlHalfMode = null;
    [SerializeField]
    Image frameWhite = null;
    [SerializeField]
    Color[] frameWhiteColors = null;
    [SerializeField]
    Image frameYellow = null;
    [SerializeField]
    Image frameRed = null;
    [SerializeField]
    Image controlModuleImage = null;
    [SerializeField]
    TextMeshProUGUI buildingStateText = null;
    [SerializeField]
    Color[] controlModuleColors = null;
    #endregion
    #endregion

    #region Modules
    [Header("Modules")]
    [SerializeField]
    GameObject moduleGO = null;
    [SerializeField]
    GameObject moduleNEWTitleGO = null; 
    [SerializeField]
    GameObject moduleFullGO = null;
    [SerializeField]
    ExtendedToggle moduleToggle = null;
    [SerializeField]
    Image moduleIcon = null;
    [SerializeField]
    ViewPoolToggleUI modulesUI = null;
    /// <summary>
    /// Pooled module toggles. Each toggle's callback captures its module array and index from the
    /// Init call that created it.
    /// </summary>
    List<ViewPoolToggleUI> modulesList = new List<ViewPoolToggleUI>();
    /// <summary>
    /// Pooled extra-consumption rows for the module currently selected in the modules list.
    /// </summary>
    List<ViewPoolItemUI> modulesСonsumptionList = new List<ViewPoolItemUI>();
    [SerializeField]
    ToggleGroup modulesToggleGroup = null;
    [SerializeField]
    GameObject controls = null;
    [SerializeField]
    TextMeshProUGUI modulesDescription = null;
    [SerializeField]
    ExtendedToggle modulesAction = null;
    [SerializeField]
    TextMeshProUGUI modulesActionText = null;
    [SerializeField]
    TextMeshProUGUI modulesCost = null;
    [SerializeField]
    Material moduleMonocolor = null;
    [SerializeField]
    GameObject moduleConsPrefab = null;
    [SerializeField]
    Transform moduleConsHolder = null;
    [SerializeField]
    GameObject priceHolder = null;
    [SerializeField]
    CanvasGroup consumptionCanvasGroup = null;
    #endregion

    /// <summary>
    /// The previous selection of each kind. Init compares against these to decide whether to play
    /// the visiting sound. At most one of them is non-null after any Init, because ResetLastInfo
    /// clears all three before one is set.
    /// </summary>
    Tile lastTile;
    AnomalyData lastAnomaly;
    BuildingDisplay lastBuildingDisplay;

    /// <summary>
    /// Hides each template item so it serves only as the source for NormalizePool clones and never
    /// shows as a row. Awake runs once per instance, so the static titles are localized once and
    /// the breakdown listener is added only once.
    /// </summary>
    void Awake()
    {
        //pools
        productionPrefab.gameObject.SetActive(false);
        moduleConsPrefab.SetActive(false);
        ubPrefab.gameObject.SetActive(false);
        areaEffectUI.gameObject.SetActive(false);
        infographicUI.gameObject.SetActive(false);

        upgradeTitleBonus.text = HelperTools.Localize("BONUS");
        upgradeTitleProgress.text = HelperTools.Localize("LEVEL_PROGRESSION");

        upgradeBreakdownButton.onClick.AddListener(OnBreakdownButton);

        errorUI.gameObject.SetActive(false);
        consumptionUI.gameObject.SetActive(false);
        modulesUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fills the panel for a map tile. Undiscovered tiles are shown as hidden floor instead of
    /// their real terrain. Production and storage blocks are always hidden for tiles.
    /// </summary>
    public void Init(Tile tile)
    {
        ShowNew();

        // Any bit of Mask_TileDisposition being set marks the tile as not yet revealed. In that
        // case the hidden-floor terrain info replaces the real terrain for the title, description
        // and image.
        bool hidden = (GameManager.Instance.CurrentLevel.GetDiscoveryState(tile.Location) & EDiscovery.Mask_TileDisposition) > 0;
        TerrainInfo ti = DataManager.Instance.GetTerrainData(hidden ? ETerrainType.FloorHidden : tile.TerrainType);
        mainTitle.text = ti.Title;
        mainDescription.text = ti.Description;
        mainLevel.gameObject.SetActive(false);

        if (hidden)
        {
            // The hidden floor is drawn from its terrain info alone. This keeps the real tile
            // graphics from leaking through.
            mainImage.Display(ti, false);
        }
        else
        {
            mainImage.Display(tile);
        }

        productionBlock.gameObject.SetActive(false);
        storageBlock.gameObject.SetActive(false);

        // Each entry is a localized line and its icon. If no condition below matches, the list
        // stays empty and ShowEffectsBlock returns without showing the area block.
        List<(string, Sprite)> desctiptionsFromEffect = new List<(string, Sprite)>();

        string effectName;
        if (tile.IsInShadow)
        {
            effectName = "IsInShadow";
            // Shadow is a property of the tile itself, so it is listed even for hidden tiles. The
            // water and sub-ice checks below use the displayed terrain info, so a hidden tile
            // never adds them.
            desctiptionsFromEffect.Add((HelperTools.LocalizeUpper("EFFECT_DESCRIPTION_"+ effectName, ELocalizationCategory.Buildings), DataManager.Instance.GetEffectSprite(effectName)));
        }

        if (ti.type == ETerrainType.Water)
        {
            effectName = "moistureGroundAround";
            desctiptionsFromEffect.Add((HelperTools.LocalizeUpper("EFFECT_DESCRIPTION_" + effectName, ELocalizationCategory.Buildings), DataManager.Instance.GetEffectSprite(effectName)));            
        }

        if (ti.type == ETerrainType.SubIce)
        {
            effectName = "SUBICE";
            desctiptionsFromEffect.Add((HelperTools.LocalizeUpper("EFFECT_DESCRIPTION_" + effectName, ELocalizationCategory.Buildings), DataManager.Instance.GetEffectSprite(effectName)));
        }

        ShowEffectsBlock(desctiptionsFromEffect, true);

        // The discovery state is read again in full here. The infographic and deposit checks test
        // other flags than the hidden check above.
        EDiscovery discoveryState = GameManager.Instance.CurrentLevel.GetDiscoveryState(tile.Location);
        ShowInfographicBlock(discoveryState, tile);
        // The deposit block appears only when a deposit-turn flag is set and the terrain is a
        // deposit type. Passing true makes ShowDepositBlock also show the deposit level in the
        // main level label.
        if ((discoveryState & (EDiscovery.Mask_ComponentDepositTurn | EDiscovery.Mask_ExtractorDepositTurn)) > 0 && HelperTools.IsDeposit(tile.TerrainType))
        {
            ShowDepositBlock(tile, true);
        }

        // This is a reference comparison. Re-initializing the same tile, for example on a refresh,
        // plays no sound. ResetLastInfo also forgets any previous anomaly or building, so
        // returning to one of them later replays its sound.
        if (lastTile != tile)
        {
            ResetLastInfo();
            lastTile = tile;
            if (ti.soundVisiting != null)
                SoundManager.PlaySeparateIfNotPlaying(ti.soundVisiting);
        }
    }

    /// <summary>
    /// Fills the panel for an anomaly. It shows its research progress plus the bonus that the given
    /// research camps add.
    /// </summary>
    public void Init(AnomalyData anomaly, List<Building> camps)
    {
        ShowNew();

        AnomalyInfo ai = DataManager.Instance.GetAnomalyData(anomaly.type);

        mainTitle.text = ai.Title;
        mainDescription.text = ai.Description;
        mainLevel.gameObject.SetActive(false);
        // Looping anomalies show their static icon. Others pick the in-research or idle sprite for
        // the anomaly's state, varied by its location.
        if (ai.animInfos.isLoopingAnimation)
        {
            mainImage.Display(ai.animInfos.IconSprite, null, true, false);
        }
        else
        {
            mainImage.Display(
                ai.animInfos.GetSprite(anomaly.state == EAnomalyState.InResearch ? ai.animInfos.InResearch : ai.animInfos.Idle, anomaly.location),
                null,
                true,
                false);
        }
        productionBlock.gameObject.SetActive(false);
        storageBlock.gameObject.SetActive(false);

        // A fully enabled camp adds 2 points and any other camp adds 1. For example, three camps
        // with two fully enabled give 5. An empty list gives 0, which leaves out the green suffix
        // below.
        int extraPoints = camps.Sum(c => c.IsFullyEnabled ? 2 : 1);
        // The cast to float avoids integer division. For example, 30 of 120 points gives a fill of
        // 0.25.
        float baseFailback = anomaly.researchPoints / (float)ai.pointsToResearch;

        List<(string, Sprite)> desctiptions = new List<(string, Sprite)>
        {
            (HelperTools.Localize("EFFECT_DESCRIPTION_RESEARCH_CAMP", ELocalizationCategory.Buildings), DataManager.Instance.GetEffectSprite("RESEARCH_CAMP")),
        };
        ShowEffectsBlock(desctiptions, true);

        anomalyAmount.fillAmount = baseFailback;
        if (extraPoints == 0)
        {
            anomalyText.text = $"{anomaly.researchPoints} / {ai.pointsToResearch}";
        }
        else
        {
            anomalyText.text = $"{anomaly.researchPoints} / {ai.pointsToResearch} <color=green>+{extraPoints}</color>";
        }
        anomalyGO.SetActive(true);
        // The tooltip text is built when it is shown, with one line per camp and a newline only
        // between lines. With no camps it returns an empty string.
        anomalyTooltip.Init(() => {
            string txt = string.Empty;
            foreach (Building b in camps)
            {
                txt += $"{(string.IsNullOrEmpty(txt) ? string.Empty : "\n")}<color=green>+{(b.IsFullyEnabled ? 2 : 1)}</color> {b.BuildingInfo.Title}";
            }
            return txt;
        });
        anomalyTooltip.tooltipType = TooltipArea.ETooltipType.Delegate;

        // The sound plays only when a different anomaly object is selected. The comparison is by
        // reference, as for tiles.
        if (lastAnomaly != anomaly)
        {
            ResetLastInfo();
            lastAnomaly = anomaly;
            if (ai.soundVisiting != null)
                SoundManager.PlaySeparateIfNotPlaying(ai.soundVisiting);
        }

    }

    /// <summary>
    /// Fills the panel for a building. Callbacks inside re-enter this method with
    /// resetSelectedModule set to false, so the module the player has selected in the modules list
    /// stays selected across the redraw.
    /// </summary>
    public void Init(BuildingDisplay buildingDisplay, UnityAction onAreaOffsetChangeCallback, bool resetSelectedModule = true)
    {
        ShowNew();

        BuildingInfo info = buildingDisplay.Building.BuildingInfo;
        PlayData playData = GameManager.Instance.PlayData;
        int currentTurn = playData.header.turnNumber;

        mainTitle.text = info.Title;
        // Empty houses get a lower-case localized suffix in parentheses after the title.
        if (buildingDisplay.Building.IsEmptyHouse)
            mainTitle.text += " (" + HelperTools.Localize("EMPTY").ToLower() + ")";
        mainDescription.text = info.Description;
        mainLevel.gameObject.SetActive(info.IsLeveledUp);

        if (info.IsLeveledUp)
        {
            mainLevel.text = string.Format("{0} {1}", HelperTools.Localize("LEVEL").ToUpper(), buildingDisplay.Building.Level);
        }
        mainImage.Display(buildingDisplay);

        #region Production and storage
        // productions and storages are declared outside the inner block because the upgrade
        // section later reads them to choose its bonus icon.
        List<(EResourceType, int)> productions, storages;
        {
            // Check
            productions = new List<(EResourceType, int)>();
            storages = new List<(EResourceType, int)>();

            // A resource is listed when its building info defines storage or production for it,
            // checked with GetStorage or GetProduction at arguments 1 and 0 (or through
            // HasSpecificProduction). The amount shown is the building's current value, which may
            // be 0. Workers are skipped here because the Workers entry is reused below for
            // happiness.
            foreach (EResourceType resource in Enum.GetValues(typeof(EResourceType)))
            {
                if (resource == EResourceType.Workers)
                    continue;

                if (info.GetStorage(resource, 1, 0) > 0)
                {
                    storages.Add((resource, buildingDisplay.Building.GetStorage(resource)));
                }

                if (info.GetProduction(resource, 1, 0) > 0 || info.HasSpecificProduction(resource))
                {
                    productions.Add((resource, buildingDisplay.Building.GetProduction(resource)));
                }
            }
            if (info.HasAreaEffect && info.areaBonusHappiness > 0)
            {
                // The happiness bonus rides in the integer tuple as a Workers entry scaled by
                // 1000. The display step multiplies it back by 0.001. For example, 1.5 becomes
                // 1500 and is shown as " 1.5". A disabled building shows 0.
                productions.Add((EResourceType.Workers, buildingDisplay.Building.IsDisabled ? 0 : Mathf.RoundToInt((info.areaBonusHappiness * 1000))));
            }

            // Both lists are ordered by Config.SortedResources, so rows keep a fixed resource
            // order whatever order the enum has.
            HelperTools.SortWithConfig(productions, t => t.Item1, Config.SortedResources);
            HelperTools.SortWithConfig(storages, t => t.Item1, Config.SortedResources);

            productionBlock.gameObject.SetActive(productions.Count > 0);
            storageBlock.gameObject.SetActive(storages.Count > 0);

            // Both blocks dim together when the building is disabled. Their rows are still filled.
            productionCanvasGroup.alpha =
                storageCanvasGroup.alpha = (buildingDisplay.Building.IsDisabled ? DISABLED_ALPHA : 1f);

            // The pools grow or shrink to exactly the list counts before the loops index them by
            // position.
            HelperTools.NormalizePool(ref mainProductionList, productionPrefab.gameObject, productionHolder, productions.Count);
            HelperTools.NormalizePool(ref mainStorageList, productionPrefab.gameObject, storageHolder, storages.Count);

            for (int i = 0; i < productions.Count; i++)
            {
                // The Workers entry is shown with the happy sprite and one decimal. Every other
                // resource uses a sprite named after the lower-case enum name, followed by the
                // integer amount.
                mainProductionList[i].Init(new ViewPoolItemUI.Detail(
                    string.Empty,
                    mainSpProduction,
                    productions[i].Item1 != EResourceType.Workers ? $"<sprite name={productions[i].Item1.ToString().ToLower()}> {productions[i].Item2}" : $"<sprite name=happy>{productions[i].Item2 * 0.001: 0.#}"), null, true);
                // Text and icon colors are reset on every fill because the upgrade section may
                // have turned pooled texts green on an earlier call.
                if (mainProductionList[i].TryGetText(0, out TextMeshProUGUI text))
                {
                    text.color = Color.white;
                }
                if (mainProductionList[i].TryGetImage(0, out Image image))
                {
                    image.color = Color.green;
                }
            }
            for (int i = 0; i < storages.Count; i++)
            {
                // Storage rows use the resource sprite name with a "-store" suffix.
                mainStorageList[i].Init(new ViewPoolItemUI.Detail(
                    string.Empty,
                    mainSpStorage,
                    $"<sprite name={storages[i].Item1.ToString().ToLower()}-store> {storages[i].Item2}"), null, true);
                if (mainStorageList[i].TryGetText(0, out TextMeshProUGUI text))
                {
                    text.color = Color.white;
                }
                if (mainStorageList[i].TryGetImage(0, out Image image))
                {
                    image.color = Color.white;
                }
            }
        }
        #endregion

        #region Happiness
        // The happiness row is handled only for houses that are not disabled. ShowNew has already
        // hidden happinessUI, and its row is filled only when the house has population and the
        // happiness mechanic is active.
        if (info.IsHouse && !buildingDisplay.Building.IsDisabled)
        {
            float hap = buildingDisplay.Building.GetHappiness(GameManager.Instance.PlayData.header.population, GameManager.Instance.PlayData.scenarioData);
            Sprite sprite = DataManager.Instance.GetSpriteFromAtlasUI(HelperTools.HappinessValueToName(hap));
            // Invariant culture keeps the decimal separator a dot whatever the system locale is.
            // For example, 3.25 formats as "3.3".
            string happ = hap.ToString("0.#", CultureInfo.InvariantCulture);

            if (buildingDisplay.Building.Population > 0 && GameManager.Instance.PlayData.IsColonyMechanicsActive(EColonyMechanics.Happiness))
            {
                happinessUI.Init(buildingDisplay.Building.Population > 0 ? new ViewPoolItemUI.Detail(string.Empty, sprite, happ, buildingDisplay.Building.Population.ToString()) : new ViewPoolItemUI.Detail(string.Empty, sprite, happ), null, true);
            }
            // The local-happiness tooltip is bound to this building whenever the row exposes a
            // tooltip area, even when the row above was not refilled.
            if (happinessUI.TryGetTooltip(out TooltipArea ta))
            {
                ta.tooltipType = TooltipArea.ETooltipType.LocalHappiness;
                ta.Init(buildingDisplay.Building);
            }
        }
        #endregion

        #region AreaOffset
        // The area offset controls report a new location. The callback moves the building's offset
        // first and then lets the caller react, for example to redraw the area overlay.
        if (buildingDisplay.Building.BuildingInfo.hasAreaOffsetControls)
        {
            areaGO.SetActive(true);
            areaOffsetControlsUI.gameObject.SetActive(true);
            areaOffsetControlsUI.Init(buildingDisplay.Building, (Location location) =>
            {
                buildingDisplay.Building.OnOffsetChange(location);
                onAreaOffsetChangeCallback.Invoke();
            });
        }

        // The effect list can change when a NoiseFilter module is installed. The effects are
        // dimmed rather than hidden when the building is disabled.
        if (info.TryGetEffects(out List<(string, Sprite)> descriptions, buildingDisplay.Building.HasModule(EModuleType.NoiseFilter)))
        {
            ShowEffectsBlock(descriptions, !buildingDisplay.Building.IsDisabled);
        }
        #endregion

        #region Terraform
        // The fill shows raw progress. The text is capped at 100%, and the green gain is capped at
        // what remains. For example, progress 0.9 with speed 0.25 reads "90% +10%".
        if (info.isTerraforming)
        {
            terraformAmount.fillAmount = buildingDisplay.Building.TerraformProgress;
            terraformText.text = $"{Mathf.Min(1, buildingDisplay.Building.TerraformProgress):p0}";
            if (!buildingDisplay.Building.IsDisabled)
            {
                terraformText.text += $" <color=green>+{Mathf.Min(info.terraformingSpeed, 1 - buildingDisplay.Building.TerraformProgress):p0}</color>";
            }
            terraformGO.SetActive(true);
        }
        #endregion

        #region Upgrade
        // Semi-transparent white for levels, bonuses and texts that are not the current one.
        Color disabledTextColor = new Color(1, 1, 1, .45f);
        if (info.IsLeveledUp)
        {
            upgradeGO.SetActive(true);
            // Unlike the production block, the upgrade and breakdown blocks dim whenever the
            // building is not fully enabled, for example in half mode.
            upgradeCanvasGroup.alpha =
                ubCanvasGroup.alpha = (buildingDisplay.Building.IsFullyEnabled ? 1f : DISABLED_ALPHA);

            int eff = buildingDisplay.Building.GetEfficiencyBonus(buildingDisplay.Building.Level, info.neighborBonusType);
            // A happiness bonus uses the happy sprite. Any other bonus uses the resource of the
            // last production entry after sorting, or the first storage entry when nothing is
            // produced.
            upgradeBonus.text = $"<sprite name={(info.neighborBonusType != EBonusType.Happiness ? (productions.Count > 0 ? productions[productions.Count - 1] : storages[0]).Item1.ToString().ToLower() : "happy")}> {eff}";
            upgradeBonus.color = eff > 0 ? Color.white : disabledTextColor;

            // When an active production bonus applies, production rows for resources that have a
            // bonus turn green. Every storage row turns green as well.
            if (info.neighborBonusType == EBonusType.Production && eff > 0)
            {
                for (int i = 0; i < mainProductionList.Count; i++)
                {
                    if (mainProductionList[i].TryGetText(0, out TextMeshProUGUI text))
                    {
                        if (i < productions?.Count && info.HasProductionBonus(productions[i].Item1))
                        {
                            text.color = Color.green;
                        }
                    }
                }

                for (int i = 0; i < mainStorageList.Count; i++)
                {
                    if (mainStorageList[i].TryGetText(0, out TextMeshProUGUI text))
                    {
                        text.color = Color.green;
                    }
                }
            }
            SetUpgradeTooltip(info);

            // Base width of a level segment's arrow image. Segments at or after the current level
            // are widened by 27.
            const float STEP = 30;
            float progress = buildingDisplay.Building.GetProgressBonus(true);
            // lvl is the index of the segment that is currently in progress. Segment i stands for
            // building level i + 2, so a level-3 building with nonzero progress has lvl 2. With
            // zero progress lvl is 0.
            int lvl = (progress == 0) ? 0 : buildingDisplay.Building.Level - 1;
            for (int i = 0; i < upgradeLevels.Length; i++)
            {
                // There is one segment fewer than there are efficiency values. For example, 4
                // values show segments 0 to 2 and hide the rest.
                if (i >= info.efficiencyBonusValues.Length - 1)
                {
                    upgradeLevels[i].gameObject.SetActive(false);
                    continue;
                }
                upgradeLevels[i].gameObject.SetActive(true);

                // Segment i is locked when the highest level available for this building type is
                // at most i + 1. For example, an available level of 3 unlocks segments 0 and 1
                // only.
                bool locked = GameManager.Instance.GetAvailableBuildingLevel(info.type) - 1 <= i;

                upgradeLevels[i].Init(new ViewPoolItemUI.Detail(string.Empty), null, true);
                if (locked)
                {
                    if (upgradeLevels[i].TryGetImage(1, out Image image))
                    {
                        image.gameObject.SetActive(true);
                    }

                    TechInfo tech = DataManager.Instance.GetRequiredTechnology(info.type, i + 2);
                    // tech is declared inside the loop, so each locked segment's tooltip names the
                    // technology required for its own level, i + 2.
                    upgradeLevels[i].InitTooltip(() => string.Format(HelperTools.Localize("LOCKEDLEVEL", ELocalizationCategory.Tooltips), tech.Title));
                }
                else
                {
                    if (upgradeLevels[i].TryGetText(0, out TextMeshProUGUI text))
                    {
                        text.gameObject.SetActive(true);
                        // The current segment shows progress against its threshold, capped at the
                        // threshold. For example, progress 45 with threshold 30 reads "30/30".
                        // Other segments show only their threshold.
                        text.text = i == lvl ? $"<sprite name=bonusUp>{Mathf.Min(progress, info.levelBonusValues[i]):0}/{info.levelBonusValues[i]:0}" : $"<sprite name=bonusUp>{info.levelBonusValues[i]}";
                        text.color = !locked && i == lvl ? Color.white : disabledTextColor;
                    }

                    if (upgradeLevels[i].TryGetText(1, out TextMeshProUGUI text1))
                    {
                        text1.gameObject.SetActive(true);
                        // The efficiency value and level label are white only for segment lvl - 1.
                        // That is the level already reached: a level-3 building highlights "lvl
                        // 3".
                        text1.color = i == lvl - 1 ? Color.white : disabledTextColor;
                        text1.text = $"{info.GetEfficiencyBonus(i + 2)}";
                    }

                    if (upgradeLevels[i].TryGetText(2, out TextMeshProUGUI text2))
                    {
                        text2.gameObject.SetActive(true);
                        text2.color = i == lvl - 1 ? Color.white : disabledTextColor;
                        text2.text = $"{HelperTools.Localize("LVL").ToLower()} {i + 2}";
                    }

                    if (upgradeLevels[i].TryGetImage(0, out Image image))
                    {
                        image.gameObject.SetActive(true);
                    }

                    if (upgradeLevels[i].TryGetImage(2, out Image image1))
                    {
                        // The arrow is shown for the current segment and the ones after it. Those
                        // shown segments get width STEP + 27.
                        image1.gameObject.SetActive(i >= lvl);
                        image1.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, i <= lvl - 1 ? STEP : STEP + 27);
                    }
                }
            }

            // The extra segment follows the regular ones and stands for level lvl1 + 2, where lvl1
            // is the last index of efficiencyBonusValues. It is driven by time rather than by
            // progress points.
            upgradeExtraLevel.gameObject.SetActive(info.extraLevelProgressionTime > 0);
            if (info.extraLevelProgressionTime > 0)
            {
                int lvl1 = info.efficiencyBonusValues.Length - 1;
                bool locked = GameManager.Instance.GetAvailableBuildingLevel(info.type) - 1 <= lvl1;

                upgradeExtraLevel.Init(new ViewPoolItemUI.Detail(string.Empty), null, true);
                if (locked)
                {
                    if (upgradeExtraLevel.TryGetImage(1, out Image image))
                    {
                        image.gameObject.SetActive(true);
                    }

                    TechInfo tech = DataManager.Instance.GetRequiredTechnology(info.type, lvl1 + 2);
                    upgradeExtraLevel.InitTooltip(() => string.Format(HelperTools.Localize("LOCKEDLEVEL", ELocalizationCategory.Tooltips), tech.Title));
                }
                else
                {
                    if (upgradeExtraLevel.TryGetText(0, out TextMeshProUGUI text))
                    {
                        text.gameObject.SetActive(true);
                        // Shows the time still needed, which is the total extra time minus the
                        // building's accumulated extra progression.
                        text.text = $"<sprite name=time>{info.extraLevelProgressionTime - buildingDisplay.Building.ExtraLevelProgression:0}";
                        text.color = !locked && lvl1 == lvl ? Color.white : disabledTextColor;
                    }

                    if (upgradeExtraLevel.TryGetText(1, out TextMeshProUGUI text1))
                    {
                        text1.gameObject.SetActive(true);
                        text1.color = lvl1 == lvl - 1 ? Color.white : disabledTextColor;
                        text1.text = $"{info.GetEfficiencyBonus(lvl1 + 2)}";
                    }

                    if (upgradeExtraLevel.TryGetText(2, out TextMeshProUGUI text2))
                    {
                        text2.gameObject.SetActive(true);
                        text2.color = lvl1 == lvl - 1 ? Color.white : disabledTextColor;
                        text2.text = $"{HelperTools.Localize("LVL").ToLower()} {lvl1 + 2}";
                    }

                    if (upgradeExtraLevel.TryGetImage(0, out Image image))
                    {
                        image.gameObject.SetActive(true);
                    }

                    if (upgradeExtraLevel.TryGetImage(2, out Image image1))
                    {
                        // The arrow shows while the extra level is not yet reached, that is while
                        // lvl is at most lvl1.
                        bool arrow = lvl1 > lvl - 1;
                        image1.gameObject.SetActive(arrow);
                        if (arrow)
                        {
                            image1.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (float)STEP + 27);
                        }
                    }
                }
            }

            #region UpgradeBreakdown
            {
                // Each tuple is an amount and a label for one source of level progress. The amount
                // is shown in green as "+n" with no decimals.
                List<Tuple<float, string>> levelProgressList = buildingDisplay.Building.GetUpgradeProgressList();
                int count = levelProgressList.Count;

                HelperTools.NormalizePool(ref ubList, ubPrefab.gameObject, ubPrefab.transform.parent, count);

                for (int i = 0; i < count; i++)
                {
                    ubList[i].Init(new ViewPoolItemUI.Detail(
                        string.Empty,
                        ubArrowIcons[0],
                        levelProgressList[i].Item2,
                        $"<color=green>+{levelProgressList[i].Item1: 0}"), null, true);
                    if (ubList[i].TryGetImage(0, out Image image))
                    {
                        image.color = Color.white;
                    }
                    if (ubList[i].TryGetImage(1, out Image image1))
                    {
                        // Background colors follow a period of four. Indices 0 and 3 use color 0,
                        // indices 1 and 2 use color 1, and the pattern then repeats from index 4.
                        image1.color = ubBackColors[i % 4 == 0 || i % 4 == 3 ? 0 : 1];
                        image1.enabled = true;
                    }
                }

                // With no rows the list stays hidden from ShowNew. With rows it follows the
                // player's expand choice.
                if (count > 0)
                {
                    ubGO.SetActive(upgradeBreakdownShow);
                }
            }
            #endregion
        }
        #endregion

        #region Error
        // One icon row is shown per penalty. Each tooltip string is localized once here and
        // captured by the row's delegate.
        if (buildingDisplay.Building.GetPenalties().Count > 0)
        {
            List<Building.EPenalty> penalties = buildingDisplay.Building.GetPenalties();
            int count = penalties.Count;

            HelperTools.NormalizePool(ref errorList, errorUI.gameObject, errorUI.transform.parent, count);
            for (int i = 0; i < count; i++)
            {
                errorList[i].Init(new ViewPoolItemUI.Detail(
                    string.Empty,
                    GameManager.Instance.GetPenaltyIcon(penalties[i], true),
                    System.Array.Empty<string>()), null, true);
                string tooltipKey = HelperTools.LocalizeUpper(penalties[i].ToString(), ELocalizationCategory.Tooltips);
                errorList[i].InitTooltip(() => tooltipKey);
                // Moving each row to the end in turn leaves the rows' sibling order equal to the
                // penalty order.
                errorList[i].transform.SetAsLastSibling();
            }
            errorGO.SetActive(true);
        }
        #endregion

        #region ControlAndConsumption
        // Only energy, water, spices and workers are checked, and a resource is listed only when
        // its consumption is positive. Sorting then applies the shared resource order.
        if (buildingDisplay.Building.HasConsumption())
        {
            #region Consumption
            {
                List<(EResourceType, int)> consumptions = new List<(EResourceType, int)>();

                Action<EResourceType> action = type =>
                {
                    int consumption = buildingDisplay.Building.GetConsumption(type, false);
                    if (consumption > 0)
                    {
                        consumptions.Add((type, consumption));
                    }
                };

                action(EResourceType.Energy);
                action(EResourceType.Water);
                action(EResourceType.Spices);
                action(EResourceType.Workers);

                HelperTools.SortWithConfig(consumptions, t => t.Item1, Config.SortedResources);

                HelperTools.NormalizePool(ref consumptionList, consumptionUI.gameObject, consumptionUI.transform.parent, consumptions.Count);

                for (int i = 0; i < consumptions.Count; i++)
                {
                    consumptionList[i].Init(new ViewPoolItemUI.Detail(string.Empty, $"<sprite name={consumptions[i].Item1.ToString().ToLower()}> {consumptions[i].Item2}"), null, true);
                }

                consumptionGO.SetActive(true);
                controlAndConsumptionGO.SetActive(true);
            }
            #endregion
        }

        #region Control
        {
            // The control block is shown for every building. Only the two toggles inside it depend
            // on the building info.
            controlGO.SetActive(true);
            controlAndConsumptionGO.SetActive(true);

            if (info.isSwitchOffable)
            {
                controlTurnOn.gameObject.SetActive(true);
                // ShowNew has already removed this toggle's listeners, so assigning isOn here
                // cannot fire the callback of an earlier selection. The listener is added only
                // after the value is set.
                controlTurnOn.isOn = buildingDisplay.Building.PlayerEnabledModifier > 0f;
                controlTurnOn.onValueChanged.RemoveAllListeners();
                controlTurnOn.onValueChanged.AddListener(b =>
                {
                    if (b)
                        buildingDisplay.Building.Enable(true);
                    else
                        buildingDisplay.Building.Disable();

                    // The redraw waits until late update so it reads the building state after the
                    // enable or disable has been applied. It passes false so the selected module
                    // is not reset.
                    GameManager.OnLateUpdate += () => Init(buildingDisplay, onAreaOffsetChangeCallback, false);
                });
            }
            else
            {
                controlTurnOn.gameObject.SetActive(false);
            }

            // Half mode is offered only for buildings that can also be switched off.
            if (info.isHalfPowerPossible && info.isSwitchOffable)
            {
                controlHalfMode.gameObject.SetActive(true);
                controlHalfMode.isOn = buildingDisplay.Building.IsHalfMode;
                controlHalfMode.onValueChanged.RemoveAllListeners();
                controlHalfMode.onValueChanged.AddListener(b =>
                {
                    buildingDisplay.Building.SetHalfMode(b);
                    // After the half mode changes, a building that the player has switched on is
                    // enabled again so the new mode takes effect. The deferred redraw then resets
                    // the area offset controls.
                    if(buildingDisplay.Building.PlayerEnabledModifier > 0f)
                        buildingDisplay.Building.Enable();

                    GameManager.OnLateUpdate += () => 
                    {
                        Init(buildingDisplay, onAreaOffsetChangeCallback, false);
                        areaOffsetControlsUI.ResetOffset();
                    };
                });
            }
            else
            {
                controlHalfMode.gameObject.SetActive(false);
            }

            // The white frame takes color 1 in half mode and color 0 otherwise. Red marks a
            // disabled building. Yellow marks a building in half mode that is not disabled.
            frameWhite.color = buildingDisplay.Building.IsHalfMode ? frameWhiteColors[1] : frameWhiteColors[0];
            frameRed.gameObject.SetActive(buildingDisplay.Building.IsDisabled);
            frameYellow.gameObject.SetActive(!buildingDisplay.Building.IsDisabled && buildingDisplay.Building.IsHalfMode);
            // The module color index is 0 when the building is disabled, 2 when it is fully
            // enabled, and 1 otherwise.
            controlModuleImage.color = controlModuleColors[buildingDisplay.Building.IsDisabled ? 0 : buildingDisplay.Building.IsFullyEnabled ? 2 : 1];
            if (!buildingDisplay.Building.HasPenalties || buildingDisplay.Building.PlayerEnabledModifier == 0)
            {
                // The key is built from twice the enabled modifier: 0 gives BUILDING_STATE_0, 0.5
                // gives _1 and 1 gives _2. This key is used when there are no penalties or the
                // player has switched the building off. Otherwise the disabled key is used.
                buildingStateText.text = HelperTools.Localize($"Buildings/BUILDING_STATE_{buildingDisplay.Building.EnabledModifier * 2f}");
            }
            else
            {
                buildingStateText.text = HelperTools.Localize($"Buildings/BUILDING_STATE_DISABLED");
            }
        }
        #endregion
        #endregion

        #region Modules
        BuildingModuleInfo[] modules = info.buildingModules;
        // Only modules whose map attributes match the current scenario's map are listed. Indices
        // used by the toggles below refer to this filtered array.
        modules = modules.Where(m => m.MatchMapAttribute(playData.scenarioData.mapAttributes)).ToArray();
        int moduleCount = modules.Length;

        if (moduleCount > 0)
        {
            moduleGO.SetActive(true);
            // While this Init runs, toggle callbacks fired by SetToggle or SetAllTogglesOff must
            // not hide the NEW marker. The closures capture this variable, and it is set to false
            // at the end, so later clicks by the player do hide the marker.
            bool skipHideNEW = true;
            bool hasNewModule = false;
            BuildingModuleInfo installedModule = modules.FirstOrDefault(m => buildingDisplay.Building.HasModule(m.type));
            // The header icon is the installed module's icon in full color. With no module
            // installed, it is the first module's icon in the monochrome material.
            moduleIcon.sprite = installedModule?.icon ?? modules[0].icon;
            moduleIcon.material = installedModule ? null : moduleMonocolor;

            HelperTools.NormalizePool(ref modulesList, modulesUI.gameObject, modulesUI.transform.parent, moduleCount);

            for (int i = 0; i < moduleCount; i++)
            {
                BuildingModuleInfo m = modules[i];
                // The module's availability greys out its icon and title and is passed as the last
                // argument of InitToggle.
                bool active = GameManager.Instance.IsUpgradeAvailable(m.type);
                modulesList[i].Init(new ViewPoolItemUI.Detail(
                    string.Empty,
                    m.icon,
                    m.Title
                    ), null, true);
                modulesList[i].InitToggle(new ViewPoolToggleUI.DetailToggle(i, modulesToggleGroup,
                    (id, isOn) =>
                    {
                        // Turning a module toggle off only hides the details. Turning it on
                        // rebuilds the description, cost, consumption and action button for the
                        // module at that index.
                        controls.SetActive(isOn);
                        modulesDescription.enabled = isOn;
                        if (!isOn)
                            return;

                        BuildingModuleInfo module = modules[id];
                        bool active = GameManager.Instance.IsUpgradeAvailable(module.type);
                        bool levelActive = module.minimumBuildingLevel <= buildingDisplay.Building.Level;
                        bool isInstalled = buildingDisplay.Building.HasModule(module.type);
                        #region Description
                        modulesDescription.text = module.Description;

                        if (!skipHideNEW)
                        {
                            moduleNEWTitleGO.SetActive(false);
                        }

                        // Viewing a module clears its NEW flag in the scenario data. The header
                        // marker is recomputed on the next Init.
                        if (GameManager.Instance.ScenarioData.newModules.Contains(module.type))
                        {
                            GameManager.Instance.ScenarioData.newModules.Remove(module.type);
                        }
                        #endregion
                        #region Cost
                        {
                            List<(EResourceType, int, Color)> list = new List<(EResourceType, int, Color)>();

                            // A positive hard value is listed as is in white; this is used for
                            // extra consumption. Otherwise the module's cost for that resource is
                            // listed when it is positive, but only while the module is not
                            // installed or was installed this turn. The color is yellow when
                            // installed, white when affordable and red when not affordable.
                            Action<List<(EResourceType, int, Color)>, EResourceType, int> func = (target, resourceType, hardValue) =>
                            {
                                if (hardValue > 0)
                                {
                                    target.Add((resourceType, hardValue, Color.white));
                                }
                                else
                                {
                                    if (module.GetCost(resourceType) > 0)
                                    {
                                        if (!isInstalled || isInstalled && buildingDisplay.Building.ModuleInstallTurn == currentTurn)
                                        {
                                            Color textColor = isInstalled ? Color.yellow : module.IsEnoughResources(GameManager.Instance.PlayData, resourceType) ? Color.white : Color.red;
                                            target.Add((resourceType, module.GetCost(resourceType), textColor));
                                        }
                                    }
                                }
                            };

                            func(list, EResourceType.Metal, 0);
                            func(list, EResourceType.Glass, 0);
                            func(list, EResourceType.Electronics, 0);
                            func(list, EResourceType.Quarks, 0);

                            #region Consumption
                            {
                                // Extra energy and water consumption go to a separate list shown
                                // in their own pooled rows. Only the resource list feeds the
                                // affordability check and the cost text.
                                List<(EResourceType, int, Color)> consumptions = new List<(EResourceType, int, Color)>();

                                func(consumptions, EResourceType.Energy, module.extraElectricityConsumption);
                                func(consumptions, EResourceType.Water, module.extraWaterConsumption);

                                HelperTools.NormalizePool(ref modulesСonsumptionList, moduleConsPrefab.gameObject, moduleConsHolder, consumptions.Count);

                                for (int j = 0; j < consumptions.Count; j++)
                                {
                                    modulesСonsumptionList[j].Init(new ViewPoolItemUI.Detail(string.Empty, mainSpProduction, $"<sprite name={consumptions[j].Item1.ToString().ToLower()}> {consumptions[j].Item2}"), null, true);
                                }
                            }
                            #endregion

                            // Installing is affordable only when no cost entry is red. Yellow
                            // entries for a module installed this turn do not block.
                            bool active1 = !list.Any(r => r.Item3 == Color.red);

                            modulesCost.text = string.Empty;

                            bool needComaBefore = false;
                            foreach (var resource in list)
                            {
                                if (needComaBefore)
                                {
                                    modulesCost.text += ", ";
                                }
                                else
                                {
                                    needComaBefore = true;
                                }
                                // Entries are joined with ", ". Each entry is wrapped in a color
                                // tag that matches its computed color.
                                modulesCost.text += $" <color={(resource.Item3 == Color.red ? "red" : resource.Item3 == Color.yellow ? "yellow" : "white")}>{HelperTools.FormatResourceString(resource.Item1, resource.Item2)}</color>";
                            }

                            #endregion

                            // Listeners are removed before isOn is set, so changing the display
                            // state does not install or uninstall anything.
                            modulesAction.onValueChanged.RemoveAllListeners();
                            if (isInstalled)
                            {
                                modulesAction.isOn = true;
                                modulesAction.interactable = true;
                                modulesActionText.text = HelperTools.Localize("UNINSTALL");
                            }
                            else
                            {
                                modulesAction.isOn = false;
                                // Installing requires that the building has no module yet, that
                                // the upgrade is available, that the building level is high enough
                                // and that everything is affordable.
                                modulesAction.interactable = !buildingDisplay.Building.HasModule() && active && levelActive && active1;
                                modulesActionText.text = HelperTools.Localize("INSTALL");
                            }
                            modulesAction.onValueChanged.RemoveAllListeners();
                            modulesAction.onValueChanged.AddListener(isOn =>
                            {
                                if (!skipHideNEW)
                                {
                                    moduleNEWTitleGO.SetActive(false);
                                }

                                //Hack to hide the price
                                priceHolder.SetActive(!isOn);
                                // Switching on hides the price and shows full consumption.
                                // Switching off shows the price and dims consumption to 0.25.
                                consumptionCanvasGroup.alpha = isOn ? 1f : 0.25f;

                                if (isOn)
                                    buildingDisplay.AddModule(module);
                                else
                                    buildingDisplay.RemoveModule(module);

                                // m is declared inside the outer loop, so each toggle's handler
                                // clears the NEW flag of the module it was created for.
                                if (GameManager.Instance.ScenarioData.newModules.Contains(m.type))
                                {
                                    GameManager.Instance.ScenarioData.newModules.Remove(m.type);
                                }

                                // The redraw and build sound are deferred to late update so the
                                // panel shows the building after the module change.
                                GameManager.OnLateUpdate += () =>
                                {
                                    Init(buildingDisplay, onAreaOffsetChangeCallback, false);
                                    SoundPlayer.Instance.PlaySound(ESfxType.SurfaceBuild);
                                };
                            });

                            // When a StableQuark module is installed, the action stays usable only
                            // in the turn it was installed. The other conditions set above still
                            // apply.
                            modulesAction.interactable = modulesAction.interactable
                               && (!buildingDisplay.Building.HasModule()
                               || buildingDisplay.Building.Module != EModuleType.StableQuark
                               || buildingDisplay.Building.ModuleInstallTurn == GameManager.Instance.PlayData.header.turnNumber);
                            priceHolder.SetActive(!isInstalled);
                        }
                    }), false, active);

                if (modulesList[i].TryGetImage(0, out Image image))
                {
                    image.material = active ? null : moduleMonocolor;
                }

                if (modulesList[i].TryGetText(0, out TextMeshProUGUI text))
                {
                    text.color = active ? Color.white : Color.grey;
                }

                // The second image marks the module that is currently installed.
                if (buildingDisplay.Building.HasModule(m.type) && modulesList[i].TryGetImage(1, out Image image1))
                {
                    image1.enabled = true;
                }

                if (GameManager.Instance.ScenarioData.newModules.Contains(m.type))
                {
                    hasNewModule = true;
                }
            }

            moduleNEWTitleGO.SetActive(hasNewModule);

            // On a fresh selection, the first installed module's toggle is selected so its details
            // show. With none installed, all toggles are switched off, which hides the controls
            // through the toggle callbacks.
            if (resetSelectedModule)
            {
                bool installed = false;
                for (int i = 0; i < moduleCount; i++)
                {
                    if (buildingDisplay.Building.HasModule(modules[i].type))
                    {
                        modulesList[i].SetToggle(true);
                        installed = true;
                        break;
                    }
                }

                if (!installed)
                {
                    modulesToggleGroup.SetAllTogglesOff(true);
                }
            }
            skipHideNEW = false;
        }
        #endregion

        // Factories show the deposit of the tile they stand on, without changing the main level
        // label.
        if (info.type == EBuildingType.Factory || info.type == EBuildingType.FactoryGlass || info.type == EBuildingType.FactoryElectronics)
        {
            ShowDepositBlock(GameManager.Instance.CurrentLevel.GetTile(buildingDisplay.Building.Location), false);
        }

        if (lastBuildingDisplay != buildingDisplay)
        {
            ResetLastInfo();
            lastBuildingDisplay = buildingDisplay;
            // The sound comes from the building info's first skin. It plays only for buildings
            // that are not disabled and not empty houses.
            if (!buildingDisplay.Building.IsDisabled && !buildingDisplay.Building.IsEmptyHouse && info.GetSkin(0).soundVisiting != null)
                SoundManager.PlaySeparateIfNotPlaying(info.GetSkin(0).soundVisiting);
        }
    }

    /// <summary>
    /// Returns the panel to a blank state before any Init fills it. Listeners are removed so no
    /// callback from the previous selection survives. productionBlock, storageBlock and mainLevel
    /// are not touched here because every Init sets them itself.
    /// </summary>
    private void ShowNew()
    {
        happinessUI.gameObject.SetActive(false);
        areaGO.SetActive(false);
        areaOffsetControlsUI.Disable();
        infographicGO.SetActive(false);
        depositGO.SetActive(false);
        anomalyGO.SetActive(false);
        terraformGO.SetActive(false);
        upgradeGO.SetActive(false);
        ubGO.SetActive(false);
        errorGO.SetActive(false);
        controlAndConsumptionGO.SetActive(false);
        consumptionGO.SetActive(false);
        controlGO.SetActive(false);
        controlTurnOn.onValueChanged.RemoveAllListeners();
        controlHalfMode.onValueChanged.RemoveAllListeners();
        frameRed.gameObject.SetActive(false);
        frameYellow.gameObject.SetActive(false);
        moduleGO.SetActive(false);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Forgets all previous selections, so the next Init of any kind counts as a new selection and
    /// plays its sound.
    /// </summary>
    private void ResetLastInfo()
    {
        lastTile = null;
        lastAnomaly = null;
        lastBuildingDisplay = null;
    }

    /// <summary>
    /// Hides the panel and forgets the selection. Reopening the same object afterwards therefore
    /// plays its sound again.
    /// </summary>
    public void Hide()
    {
        ResetLastInfo();

        controlTurnOn.onValueChanged.RemoveAllListeners();
        controlHalfMode.onValueChanged.RemoveAllListeners();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// An empty list leaves the area block in whatever state it already has. The alpha applies to
    /// the whole area block, including any offset controls that are already shown.
    /// </summary>
    private void ShowEffectsBlock(List<(string, Sprite)> effects, bool active)
    {
        if (effects.Count == 0)
            return;
        areaCanvasGroup.alpha = active ? 1 : DISABLED_ALPHA;
        areaGO.SetActive(true);

        HelperTools.NormalizePool(ref areaEffectList, areaEffectUI.gameObject, areaEffectUI.transform.parent, effects.Count);

        for (int i = 0; i < effects.Count; i++)
        {
            areaEffectList[i].Init(new ViewPoolItemUI.Detail(string.Empty, effects[i].Item2, effects[i].Item1), null, true);
        }
    }

    /// <summary>
    /// Returns unless at least one discovery mark is set and at least one disposition or
    /// deposit-turn bit is set. Each mark index selects both an icon and the localization key
    /// DISCOVERY_MARKS_n.
    /// </summary>
    private void ShowInfographicBlock(EDiscovery state, Tile tile)
    {
        if ((state & (EDiscovery.Mark_Hole | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Resource | EDiscovery.Mark_FloorSolid)) == 0
            || (state & (EDiscovery.Mask_TileDisposition | EDiscovery.Mask_ComponentDepositTurn | EDiscovery.Mask_ExtractorDepositTurn)) == 0)
            return;

        List<int> marks = new List<int>();
        if (state.HasFlag(EDiscovery.Mark_Hole))
        {
            marks.Add(0);
        }
        // An anomaly mark takes precedence over the resource mark. The resource mark is split by
        // terrain: geothermal and rare metal give 2, water and ice give 3, and any other terrain
        // gives 4. For example, Hole plus Resource on water gives marks 0 and 3.
        if (state.HasFlag(EDiscovery.Mark_Anomaly))
        {
            marks.Add(1);
        }
        else if (state.HasFlag(EDiscovery.Mark_Resource))
        {
            if (tile.TerrainType == ETerrainType.Geothermal || tile.TerrainType == ETerrainType.RareMetal)
                marks.Add(2);
            else if (tile.TerrainType == ETerrainType.Water || tile.TerrainType == ETerrainType.Ice)
                marks.Add(3);
            else
                marks.Add(4);
        }
        if (state.HasFlag(EDiscovery.Mark_FloorSolid))
        {
            marks.Add(5);
        }

        infographicGO.SetActive(true);
        HelperTools.NormalizePool(ref infographicList, infographicUI.gameObject, infographicUI.transform.parent, marks.Count);

        for (int i = 0; i < marks.Count; i++)
        {
            infographicList[i].Init(new ViewPoolItemUI.Detail(string.Empty, infographicIcons[marks[i]], HelperTools.Localize($"DISCOVERY_MARKS_{marks[i]}", ELocalizationCategory.Terrains)), null, true);
        }
    }

    /// <summary>
    /// Shows how much of the tile's deposit is left and how fast a factory on it drains it. The
    /// displayed values are half of the tile's raw value.
    /// </summary>
    private void ShowDepositBlock(Tile tile, bool updateLevel = false)
    {
        depositAmount.fillAmount = tile.DepositNormalizedValue;
        int level = tile.DepostiCurrentLevel;
        Building b = tile.GetBuilding(EBuildingType.Factory, EBuildingType.FactoryElectronics, EBuildingType.FactoryGlass);
        float modifier = 0f;
        // A factory on the tile drains 2 raw units when fully enabled, 1 when partly enabled and 0
        // when off. Without a factory the modifier stays 0.
        if (b != null)
            modifier = b.EnabledModifier == 1f ? -2 : b.EnabledModifier == 0 ? 0 : -1;
        if (b != null && b.HasModule(EModuleType.StableQuark))
        {
            float mod = 2;
            if (Config.STABLEQUARK_PRODUCTION_MULTIPLIER.ContainsKey(b.BuildingInfo.type))
            {
                mod = Config.STABLEQUARK_PRODUCTION_MULTIPLIER[b.BuildingInfo.type];
            }
            else
                Debug.LogWarning("Can't find a superquark production modifier for: " + b.BuildingInfo.type);
            // A StableQuark module multiplies the drain by the configured factor for that factory
            // type, or by 2 when none is configured, and then rounds. For example, a factor of 3
            // turns -2 into -6, shown as " - 3".
            modifier = Mathf.RoundToInt(modifier * mod);
        }
        for (int i = 0; i < depositTexts.Length; i++)
        {
            depositTexts[i].text = (tile.Value / 2f).ToString(".#");
            if(modifier != 0)        
                depositTexts[i].text += "<color=red> - " + Mathf.Abs(modifier / 2f).ToString("0.#") + "</color>";
            // There is one text per deposit level, and only the one at the tile's current level
            // has its parent shown. For example, a raw value of 7 reads "3.5".
            depositTexts[i].transform.parent.gameObject.SetActive(level == i);
        }
        depositGO.SetActive(true);
        depositTooltip.Init(() => string.Format(HelperTools.Localize("DEPOSIT", ELocalizationCategory.Tooltips), tile.Value / 2f));
        depositTooltip.tooltipType = TooltipArea.ETooltipType.Delegate;
        if (updateLevel)
        {
            // Deposit levels are zero-based, so the label shows the level plus one.
            mainLevel.text = HelperTools.Localize("LEVEL") + " " + (level + 1).ToString();
            mainLevel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Flips the breakdown list. The arrow points at 0 degrees when expanded and 180 when
    /// collapsed. The flag persists for later Init calls.
    /// </summary>
    private void OnBreakdownButton()
    {
        upgradeBreakdownShow = !upgradeBreakdownShow;
        upgradeBreakdownButtonArrow.rotation = Quaternion.Euler(0, 0, upgradeBreakdownShow ? 0 : 180);
        ubGO.SetActive(upgradeBreakdownShow);
    }

    /// <summary>
    /// The tooltip is built each time it is shown from the building info's progress bonus sources.
    /// The keys are localized per line, and entries with a zero value are dropped.
    /// </summary>
    private void SetUpgradeTooltip(BuildingInfo info)
    {
        upgradeTooltipArea.tooltipType = TooltipArea.ETooltipType.Delegate;
        upgradeTooltipArea.Init(() =>
        {
            List<(string, float)> bonuses = new List<(string, float)>();
            if (info)
            {
                if (info.neighborBonusFromTerrain != ETerrainType.None)
                {
                    bonuses.Add(($"Terrains/TITLE_{info.neighborBonusFromTerrain.ToString().ToUpper()}", info.progressBonusFromTerrain));
                }
                if (info.uniqueBonusFrom != EUniqueBonusType.None)
                {
                    // The unique bonus is listed under its upper-case enum name, using
                    // progressBonusFromTerrain as its value.
                    bonuses.Add(($"{info.uniqueBonusFrom.ToString().ToUpper()}", info.progressBonusFromTerrain));
                }
                foreach (BuildingInfo.Bonus neiborBonus in info.bonusFromNeighbors)
                {
                    BuildingInfo.Bonus b = neiborBonus;
                    bonuses.Add(($"Buildings/TITLE_{b.buildingType.ToString().ToUpper()}", b.value));
                }
            }
            // Positive sources go under the bonus header as green "+n" lines. Negative ones go
            // under the penalty header as red lines. A newline separates the two sections when
            // both exist.
            List<(string, float)> positive = bonuses.Where(i => i.Item2 > 0).ToList();

            string repText = string.Empty;
            if (positive.Count > 0)
            {
                repText += $"{HelperTools.Localize("PROGRESS_BONUS", ELocalizationCategory.Tooltips)}:";
                for (int i = 0; i < positive.Count; i++)
                {
                    repText += $"\n<color=green>+{positive[i].Item2:0}</color> {HelperTools.Localize(positive[i].Item1)}";
                }
            }
            List<(string, float)> negative = bonuses.Where(i => i.Item2 < 0).ToList();
            if (negative.Count > 0)
            {
                if (positive.Count > 0)
                    repText += "\n";
                repText += string.Format(HelperTools.Localize("PROGRESS_PENALTY", ELocalizationCategory.Tooltips), "<sprite name=bonusDown>");
                for (int i = 0; i < negative.Count; i++)
                {
                    repText += $"\n<color=red>{negative[i].Item2:0}</color> {HelperTools.Localize(negative[i].Item1)}";
                }
            }
            return repText;
        });
    }

    /// <summary>
    /// Any open or close of the modules panel hides the NEW marker. The full module view follows
    /// the toggle state.
    /// </summary>
    public void OnModulesPanelToggle(bool isOn)
    {
        moduleNEWTitleGO.SetActive(false);
        moduleFullGO.SetActive(isOn);
    }
}
