/*
 * Fills a building preview panel from a BuildingInfo. Show moves the panel to an optional rect and
 * writes the title and description. It then builds a cost line colored by what the player can
 * afford, and fills pooled icon rows for terrain, requirements, neighbors, production, storage,
 * neighbor bonuses, effects and consumption. Each row keeps its own list of ViewPoolItemUI copies,
 * sized through HelperTools.NormalizePool from a template that Awake deactivates, so repeated Show
 * calls reuse the same instances. The current level's selected depth decides which terrains, skins
 * and upgradable buildings appear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

#pragma warning disable 649
public class PreviewPanelUI : MonoBehaviour
{
	/// <summary>
	/// When true, the panel starts inactive and only appears once Show is called.
	/// </summary>
	[SerializeField] private bool hideOnAwake = true;

	[SerializeField] private TextMeshProUGUI title;
	[SerializeField] private GameObject descriptionBlock;
	[SerializeField] private TextMeshProUGUI description;
	[SerializeField] private Image frame;
	[SerializeField] private Image arrow;
	[SerializeField, Header("Cost")] private TextMeshProUGUI costText;
	[SerializeField] private GameObject costBlock;

    [SerializeField, Header("Terrain")] private ViewPoolItemUI terrainUI;
    [SerializeField, Header("Requires")] private GameObject requiresGO;
    [SerializeField] private ViewPoolItemUI requiresUI;
    [SerializeField] private GameObject requiresNeighborGO;
    [SerializeField] private TextMeshProUGUI requiresNeighborTitle;
    [SerializeField] private ViewPoolItemUI requiresNeighborUI;
    [SerializeField, Header("Production")] private GameObject productionGO;
    [SerializeField] private ViewPoolItemUI productionUI;
    [SerializeField, Header("Storage")] private GameObject storageGO;
    [SerializeField] private ViewPoolItemUI storageUI;
    [SerializeField, Header("Progress")] private GameObject progressGO;
    [SerializeField] private GameObject progressPanel;
    [SerializeField] private ViewPoolItemUI progressUI;
    [SerializeField, Header("Effect")] private GameObject effectGO;
    [SerializeField] private ViewPoolItemUI effectUI;
    [SerializeField, Header("Video")] private Image videoFrame;
	[SerializeField] private VideoPanel videoPanel;
	[SerializeField] private GameObject videoPanelHolder;
    [SerializeField, Header("Consumption")] private GameObject consumptionGO;
    [SerializeField] private ViewPoolItemUI consumptionUI;

	/// <summary>
	/// Per-row pools of item copies; NormalizePool receives each by ref, so the call can assign a
	/// new list as well as resize it.
	/// </summary>
	private List<ViewPoolItemUI> terrainList = new List<ViewPoolItemUI>();
	private List<ViewPoolItemUI> requiresList = new List<ViewPoolItemUI>();
    private List<ViewPoolItemUI> requiresNeighborList = new List<ViewPoolItemUI>();
    private List<ViewPoolItemUI> productionList = new List<ViewPoolItemUI>();
    private List<ViewPoolItemUI> storageList = new List<ViewPoolItemUI>();
    private List<ViewPoolItemUI> progressList = new List<ViewPoolItemUI>();
    private List<ViewPoolItemUI> effectList = new List<ViewPoolItemUI>();
    private List<ViewPoolItemUI> consumptionList = new List<ViewPoolItemUI>();

	void Awake()
	{
		if(hideOnAwake)
			Hide();
        // Template items stay inactive; the rows display copies made from them by NormalizePool.
        terrainUI.gameObject.SetActive(false);
        requiresUI.gameObject.SetActive(false);
        requiresNeighborUI.gameObject.SetActive(false);
        productionUI.gameObject.SetActive(false);
        storageUI.gameObject.SetActive(false);
        progressUI.gameObject.SetActive(false);
        effectUI.gameObject.SetActive(false);
        consumptionUI.gameObject.SetActive(false);
	}

	/// <summary>
	/// A null posRect leaves the panel where it was; showVideo can suppress the effect clip even
	/// when the building has one.
	/// </summary>
	public void Show(BuildingInfo info, RectTransform posRect, bool showVideo)
	{
		int depth = GameManager.Instance.CurrentLevel.SelectedDepth;
		// Any depth above zero sets upgradResident, which selects the terrain sprite variant in
		// every GetTerrainSprite and GetTerrainSpriteTop call below.
		bool upgradResident = depth > 0;

		if (posRect != null)
			transform.position = posRect.position;
		
        gameObject.SetActive(true);

		//Title and description
		title.text = info.Title;
		description.text = info.Description;

		// The description block is hidden when the description is null or empty.
		descriptionBlock.SetActive(!string.IsNullOrEmpty(info.Description));
		//------------------------

		//Cost
		costText.text = string.Empty;
		bool isCost = false;
		bool canAfford = true;

		// Cost entries follow this fixed order; each resource with a positive cost appends a
		// sprite tag and amount, comma-separated. Example: Metal 20 with 15 owned and Glass 5 with
		// 10 owned gives a red "20" and a white "5", and canAfford ends false.
		foreach(var type in  new EResourceType[] { EResourceType.Metal, EResourceType.Glass, EResourceType.Electronics, EResourceType.Spices, EResourceType.TerraTech, EResourceType.Workers, EResourceType.Quarks})
		{
			int cost = info.GetResourceCost(type);
			if (cost > 0)
			{
				isCost = true;
				bool lack = GameManager.Instance.PlayData.GetResourceValue(type) < cost;
				if (!string.IsNullOrEmpty(costText.text)) costText.text += ", ";
				costText.text += string.Format("<sprite name={0}><color={1}> {2}</color>", type.ToString().ToLower(), lack ? "red" : "white", cost);
				canAfford &= !lack;
			}
		}

		// The cost block is hidden when no listed resource has a positive cost.
		costBlock.SetActive(isCost);
		//------------------------

		//Colors
		frame.color = arrow.color = canAfford ? Color.white : Color.red;
		videoFrame.color = arrow.color = canAfford ? Color.white : Color.red;
		//------------------------

		//Terrain
		List<ETerrainType> terrain = info.upgradedBuildingsOnly ? new List<ETerrainType>() : info.allowedConstructionTerrain.Where(t => DataManager.Instance.GetTerrainData(t).IsAvailableDepth(depth)).ToList();
		HelperTools.SortWithConfig(terrain, Config.SortedTerrains);

		// Upgrade-only buildings instead list the upgradable building types valid at this depth,
		// leaving out ElevatorBottom; the depth check's comment output is discarded.
		var upgradedBuildings = info.upgradedBuildingsOnly ? info.upgradedBuildings.Where(t => t.buildingType != EBuildingType.ElevatorBottom && DataManager.Instance.GetBuildingInfo(t.buildingType).IsProperDepth(depth, false, out var comment)).ToList() : new List<BuildingInfo.UpgradedBuilding>();
		var anomalyTypes = info.allowedConstructionAnomalies;

		// One pool holds three consecutive segments: terrains, then upgraded buildings, then
		// anomalies, so the loops below offset their indices. Example: 2 terrains, 0 upgraded
		// buildings and 1 anomaly give a pool of 3, with index 2 reading anomalyTypes[0].
		HelperTools.NormalizePool(ref terrainList, terrainUI.gameObject, terrainUI.transform.parent, terrain.Count + upgradedBuildings.Count + anomalyTypes.Count);

		for (int i = 0; i < terrain.Count; i++)
		{
			var sprite = DataManager.Instance.GetTerrainSprite(terrain[i], upgradResident);
			// Statues pass 1 as the last argument of the top-sprite lookup; every other building
			// passes 0.
			var additionalSprite = DataManager.Instance.GetTerrainSpriteTop(terrain[i], upgradResident, info.type == EBuildingType.Statue ? 1 : 0);
			// With a top sprite the item gets two layered images, and each is resized to its
			// sprite's native size.
			if (additionalSprite)
            {
				terrainList[i].Init(new ViewPoolItemUI.Detail(string.Empty, new []{ sprite, additionalSprite }), null, true);

				if (terrainList[i].TryGetImage(0, out var image))
					image.SetNativeSize();
				if (additionalSprite && terrainList[i].TryGetImage(1, out image))
					image.SetNativeSize();
			}
			else
            {
				terrainList[i].Init(new ViewPoolItemUI.Detail(string.Empty, sprite), null, true);

				if (terrainList[i].TryGetImage(0, out var image))
					image.SetNativeSize();
			}
		}

		for (int i = terrain.Count; i < terrain.Count + upgradedBuildings.Count; i++)
		{
			var upgraded = upgradedBuildings[i - terrain.Count];

			// The icon shows the minimum upgraded level, clamped to at least 1 so a minimum of 0
			// still shows the level-1 sprite.
			var sprite = DataManager.Instance.GetBuildingInfo(upgraded.buildingType).GetSkin(depth).GetUISprite(Mathf.Max(1, upgraded.minimumUpgradedBuildingLevel), true);

			terrainList[i].Init(new ViewPoolItemUI.Detail(string.Empty, sprite), null, true);

			if (terrainList[i].TryGetImage(0, out var image))
				image.SetNativeSize();
		}

		for (int i = terrain.Count + upgradedBuildings.Count; i < terrain.Count + upgradedBuildings.Count + anomalyTypes.Count; i++)
        {
			var anomalyType = anomalyTypes[i - terrain.Count - upgradedBuildings.Count];
			var sprite = DataManager.Instance.GetAnomalyData(anomalyType).animInfos.IconSprite;
			terrainList[i].Init(new ViewPoolItemUI.Detail(string.Empty, sprite), null, true);

			if (terrainList[i].TryGetImage(0, out var image))
				image.SetNativeSize();
		}
		//-----------------------

		//Requires
		List<Building.EPenalty> requires = info.GetConditions();

		HelperTools.SortWithConfig(requires, Config.SortedConditions);
		
        // Base buildings never show the requirements row, even when conditions exist. Each label
        // is localized from "Buildings/CONDITION_" plus the upper-cased enum name.
        if (requires.Count > 0 && !info.IsBase)
		{
			HelperTools.NormalizePool(ref requiresList, requiresUI.gameObject, requiresUI.transform.parent, requires.Count);

			for (int i = 0; i < requires.Count; i++)
			{
				requiresList[i].Init(new ViewPoolItemUI.Detail(string.Empty, GameManager.Instance.GetPenaltyIcon(requires[i], false), new[] { HelperTools.Localize("Buildings/CONDITION_" + requires[i].ToString().ToUpper()) }), null, true);
			}

			requiresGO.SetActive(true);
		}
		else
		{
			requiresGO.SetActive(false);
		}
		//------------------------

		//Requires Neighbor
		if (info.IsNeghborRequired)
		{
			var sprites = new List<Sprite>();
			bool range = false;
			// Research camps list every anomaly icon; other buildings list each building type
			// whose supportedAreaNeighbor contains this type.
			if (info.type == EBuildingType.ResearchCamp)
			{
				sprites.AddRange(DataManager.Instance.anomalyInfo.Select(i => { return i.animInfos.IconSprite; }));
			}
			else
			{
				var buildings = DataManager.Instance.BuildingInfos.Where(i => { return i.supportedAreaNeighbor.Contains(info.type); });
				sprites.AddRange(buildings.Select(i => { return i.GetSkin(depth).GetUISprite(1, true); }));
				// The title wording follows the first matching building: area offset controls or
				// an effect radius above 1 select the "in the area" text, otherwise "built near".
				range = buildings.First().hasAreaOffsetControls || buildings.First().effectRadius > 1;
			}

			HelperTools.NormalizePool(ref requiresNeighborList, requiresNeighborUI.gameObject, requiresNeighborUI.transform.parent, sprites.Count);

			for (int i = 0; i < sprites.Count; i++)
			{
				requiresNeighborList[i].Init(new ViewPoolItemUI.Detail(string.Empty, sprites[i]), null, true);
			}

			requiresNeighborTitle.text = (range ? HelperTools.Localize("SHOULD_BE_BUILD_IN_THE_AREA") : HelperTools.Localize("SHOULD_BE_BUILT_NEAR")) + ":";

			requiresNeighborGO.SetActive(true);
		}
		else
		{
			requiresNeighborGO.SetActive(false);
		}
		//------------------------

		List<(EResourceType resource, int amount)> production = new List<(EResourceType, int)>();
		List<(EResourceType resource, int amount)> storage = new List<(EResourceType, int)>();

		List<EResourceType> resources = new List<EResourceType>();
		// Every resource type is collected and then ordered by Config.SortedResources, so
		// production and storage rows follow the configured order.
		foreach (var res in Enum.GetValues(typeof(EResourceType)))
		{
			resources.Add((EResourceType)res);
		}

		HelperTools.SortWithConfig(resources, Config.SortedResources);

		foreach (var type in resources)
		{
			// Workers are left out of production and storage, and amounts are read with the
			// arguments 1 and 0.
			if (type != EResourceType.Workers)
			{
				if (info.IsProducing(type))
					production.Add((type, info.GetProduction(type, 1, 0)));
				if (info.IsStorage(type))
					storage.Add((type, info.GetStorage(type, 1, 0)));
			}
		}

		if (production.Count > 0)
        {
			HelperTools.NormalizePool(ref productionList, productionUI.gameObject, productionUI.transform.parent, production.Count);
			
			for (int i = 0; i < production.Count; i++)
			{
				// Items for resources where HasSpecificProduction is true move to the start of the
				// parent's children and the rest move to the end, so the specific ones are listed
				// first.
				if (info.HasSpecificProduction(production[i].resource))
					productionList[i].transform.SetAsFirstSibling();
				else
					productionList[i].transform.SetAsLastSibling();

				productionList[i].Init(new ViewPoolItemUI.Detail(string.Empty, new []{ string.Format("<sprite name={0}> {1}", production[i].resource.ToString().ToLower(), production[i].amount) }), null, true);
			}
		}
		productionGO.SetActive(production.Count > 0);

		if (storage.Count > 0)
        {
			HelperTools.NormalizePool(ref storageList, storageUI.gameObject, storageUI.transform.parent, storage.Count);

			for (int i = 0; i < storage.Count; i++)
			{
				// Storage entries use the resource name with a "-store" suffix as the sprite name.
				storageList[i].Init(new ViewPoolItemUI.Detail(string.Empty, new[] { string.Format("<sprite name={0}-store> {1}", storage[i].resource.ToString().ToLower(), storage[i].amount) }), null, true);
			}
		}
		storageGO.SetActive(storage.Count > 0);

		// The bonus list holds the sorted bonus building types, plus one trailing terrain entry
		// when neighborBonusFromTerrain is not None. Example: 2 bonus buildings and a terrain
		// bonus give total 3, and index 2 draws the terrain.
		if (info.IsLeveledUp)
		{
			var bonuses = info.bonusFromNeighbors.Select(n => n.buildingType).ToList();
			HelperTools.SortWithConfig(bonuses, Config.SortedBuildings);

			var total = bonuses.Count + (info.neighborBonusFromTerrain == ETerrainType.None ? 0 : 1);

			HelperTools.NormalizePool(ref progressList, progressUI.gameObject, progressUI.transform.parent, total);

			for (int i = 0; i < total; i++)
			{
				if (i + 1 == total && info.neighborBonusFromTerrain != ETerrainType.None)
				{
					var sprite = DataManager.Instance.GetTerrainSprite(info.neighborBonusFromTerrain, upgradResident);
					var additionalSprite = DataManager.Instance.GetTerrainSpriteTop(info.neighborBonusFromTerrain, upgradResident, 0);
					
					progressList[i].Init(additionalSprite ? new ViewPoolItemUI.Detail(string.Empty, new []{ sprite, additionalSprite }) : new ViewPoolItemUI.Detail(string.Empty, sprite), null, true);

					if (progressList[i].TryGetImage(0, out var image))
						image.SetNativeSize();
					if (additionalSprite && progressList[i].TryGetImage(1, out image))
						image.SetNativeSize();
				}
				else
				{ 
					var buildingInfo = DataManager.Instance.GetBuildingInfo(bonuses[i]);
					var sprite = buildingInfo.GetSkin(depth).GetUISprite(1, true);
				
					progressList[i].Init(new ViewPoolItemUI.Detail(string.Empty, sprite), null, true);

					if (progressList[i].TryGetImage(0, out var image))
						image.SetNativeSize();
				}
			}
			
			// progressPanel is reparented under the effect block for happiness bonuses. Otherwise
			// it goes under the storage block when storage exists, else under production, so it is
			// only visible while that parent block is active.
			if (info.neighborBonusType == EBonusType.Happiness)
			{
				progressPanel.SetActive(true);
				progressPanel.transform.SetParent(effectGO.transform);
            }
            else
            {
				progressPanel.SetActive(true);
				if (storage.Count > 0)
				{
					progressPanel.transform.SetParent(storageGO.transform);
				}
				else
				{
					progressPanel.transform.SetParent(productionGO.transform);
				}
			}
		}
        else
        {
			progressPanel.SetActive(false);
        }

		bool isVideo = info.effectVideoClip != null;
		// The video holder shows only when a clip exists and showVideo is true, and only then is
		// the clip played.
		videoPanelHolder.gameObject.SetActive(isVideo && showVideo);
		if(isVideo && showVideo)
			videoPanel.PlayVideo(info.effectVideoClip, true);

		// Each effect pair becomes one item, with Item2 as its image and Item1 as its single text.
		if(info.TryGetEffects(out var effects, false))
        {
			effectGO.SetActive(true);

			HelperTools.NormalizePool(ref effectList, effectUI.gameObject, effectUI.transform.parent, effects.Count);

			for (int i = 0; i < effects.Count; i++)
			{
				effectList[i].Init(new ViewPoolItemUI.Detail(string.Empty, effects[i].Item2, new []{ effects[i].Item1 }), null, true);
			}			
        }
        else
        {
			effectGO.SetActive(false);
        }

		if (info.HasConsumption())
		{
			var consumptions = new List<(EResourceType resource, int amount)>();

			// Only energy, water, spices and workers are checked, ordered by the configured
			// resource order.
			var consumTypes = new List<EResourceType>();
			consumTypes.Add(EResourceType.Energy);
			consumTypes.Add(EResourceType.Water);
			consumTypes.Add(EResourceType.Spices);
			consumTypes.Add(EResourceType.Workers);

			HelperTools.SortWithConfig(consumTypes, Config.SortedResources);

			foreach (var type in consumTypes)
			{
				AddResource(type);
			}

			// This local function captures info and consumptions and keeps only types with a
			// positive consumption.
			void AddResource(EResourceType type)
            {
				var amt = info.GetConsumption(type);

				if (amt > 0)
				{
					consumptions.Add((type, amt));
				}
			}

			// The pool is sized to the number of resources with positive consumption.
			HelperTools.NormalizePool(ref consumptionList, consumptionUI.gameObject, consumptionUI.transform.parent, consumptions.Count);

			for (int i = 0; i < consumptions.Count; i++)
			{
				consumptionList[i].Init(new ViewPoolItemUI.Detail(string.Empty, new[] { string.Format("<sprite name={0}> {1}", consumptions[i].resource.ToString().ToLower(), consumptions[i].amount) }), null, true);
			}

			consumptionGO.SetActive(true);
		}
		else
		{
			consumptionGO.SetActive(false);
		}
	}

	public void Hide()
	{
		// Deactivating the object keeps the pooled items for the next Show.
		gameObject.SetActive(false);
	}
}
