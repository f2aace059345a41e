/*
 * Builds a handbook page with category lists of articles and two terraforming tables, one for
 * surface and one for underground terrain. Each table shows what every terraform type turns every
 * terrain into. Init spawns both tables once. Each time the book opens, UpdateArticles rebuilds
 * the article toggles and preselects the table that matches the level depth. Page holder 0 shows
 * article text, holder 1 the surface table and holder 2 the underground table. Toggling an article
 * switches between these pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class TerraformingHelpUI : BookUIPage
{
    [SerializeField] private GameObject tilePrefab;
    [SerializeField] private GridLayoutGroup gridLayoutGround;
    [SerializeField] private GridLayoutGroup gridLayoutUnderground;
    [SerializeField] private Transform tooltipHolder;
    [SerializeField] private Image articleImage;
    [SerializeField] private Transform[] categoryHolders;
    [SerializeField] private GameObject articlePrefab;
    [SerializeField] private GameObject[] pagesHolders;
    [SerializeField] private TextMeshProUGUI articlePageText;
    [SerializeField] private TextMeshProUGUI selectedArticleTitle;
    [SerializeField] ToggleGroup articlesToggleGroup;

    /// <summary>
    /// Keeps one pooled list per category holder, each sized to that category's article count.
    /// </summary>
    List<ViewPoolToggleUI>[] spawnedArticlesUI;
    /// <summary>
    /// Slot 0 holds the surface table toggle and slot 1 the underground one, which OnOpenBook uses
    /// to preselect a table.
    /// </summary>
    ViewPoolToggleUI[] tablesArticles;
    [SerializeField] bool sortByAlphabet;

    /// <summary>
    /// Each key is matched case-insensitively against the part of a description key after its first
    /// slash.
    /// </summary>
    [SerializeField] private Set2<string, Sprite>[] articleSprites;
    [SerializeField] private ManualArticle[] articles;
    private List<HandbookTileUI> tableTilesGround = new List<HandbookTileUI>();
    private List<HandbookTileUI> tableTilesUnderground = new List<HandbookTileUI>();

    public override void Init(PlayData playData)
    {
        base.Init(playData);
        SpawnTables();
    }
    private void UpdateArticles()
    {
        if (spawnedArticlesUI == null)
        {
            spawnedArticlesUI = new List<ViewPoolToggleUI>[categoryHolders.Length];
        }
        tablesArticles = new ViewPoolToggleUI[2];
        for (int categoryIndex = 0; categoryIndex < categoryHolders.Length; categoryIndex++)
        {
            // A category is matched to the holder whose index equals its enum value, so
            // categoryHolders must follow the EManualCategory order.
            var categoryArticles = articles.Where(a => (int)a.category == categoryIndex).ToList();
            // The pool is resized before sorting, and the toggles are then assigned by position in
            // the sorted list.
            HelperTools.NormalizePool(ref spawnedArticlesUI[categoryIndex], articlePrefab, categoryHolders[categoryIndex], categoryArticles.Count);

            if (sortByAlphabet)
            {
                categoryArticles.Sort((a, b) => a.Title.CompareTo(b.Title));
            }

            int i = 0;
            foreach (var article in categoryArticles)
            {
                // If several articles set a table flag, the last one in the list becomes the
                // preselect target.
                if (article.displaySurfaceTable)
                {
                    tablesArticles[0] = spawnedArticlesUI[categoryIndex][i];
                }
                else if (article.displayUndergroundTable)
                {
                    tablesArticles[1] = spawnedArticlesUI[categoryIndex][i];
                }
                spawnedArticlesUI[categoryIndex][i].InitToggle(new ViewPoolToggleUI.DetailToggle(article.DescriptionKey, articlesToggleGroup, (key, isOn) =>
                {
                    OnArticleToggle(key, isOn);
                    selectedArticleTitle.text = article.Title;
                }), false);
                if (spawnedArticlesUI[categoryIndex][i].TryGetText(0, out var titleText))
                {
                    titleText.text = article.Title;
                }
                i++;
            }
        }
    }
    private void OnArticleToggle(string descriptionKey, bool isOn)
    {
        // Only switching a toggle on does anything here.
        if (!isOn) return;
        if (descriptionKey == "TABLE_SURFACE")
        {
            SelectTable(true);
            return;
        }
        if (descriptionKey == "TABLE_UNDERGROUND")
        {
            SelectTable(false);
            return;
        }
        Sprite selectedSprite = null;
        // Non-table keys look like "Encyclopedia/DESCR_" plus an id, so index 1 is the part after
        // the slash.
        string selectedKey = descriptionKey.Split("/")[1];
        foreach (var set in articleSprites)
        {
            if (set.value1.Equals(selectedKey, StringComparison.InvariantCultureIgnoreCase))
            {
                selectedSprite = set.value2;
                break;
            }
        }

        // The image stays hidden when no sprite key matches.
        articleImage.gameObject.SetActive(selectedSprite != null);
        if (selectedSprite != null)
        {
            articleImage.sprite = selectedSprite;
            articleImage.SetNativeSize();
        }
        DisplayArticle(descriptionKey);
    }
    private void DisplayArticle(string descriptionKey)
    {
        for (int i = 0; i < pagesHolders.Length; i++)
        {
            // Shows only the article page and hides both tables.
            pagesHolders[i].SetActive(i == 0);
        }
        articlePageText.text = HelperTools.Localize(descriptionKey);
    }
    public override void OnOpenBook()
    {
        base.OnOpenBook();
        UpdateArticles();
        // Depth 0 preselects the surface table and any other depth the underground one. This needs
        // UpdateArticles to run first, because it fills tablesArticles.
        if (GameManager.Instance.CurrentLevel.SelectedDepth == 0)
        {
            tablesArticles[0].SetToggle(true);
        }
        else
        {
            tablesArticles[1].SetToggle(true);
        }
    }
    private void SpawnTables()
    {
        // The terrains are filtered by layer and the hide flag, then ordered by their position in
        // Config.SortedTerrains.
        List<TerrainInfo> surfaceTerrains = DataManager.Instance.terrainData.Where(data => data.isGround && !data.hideInTerraformingHandbook).ToList();
        //order tiles
        surfaceTerrains.Sort((p, q) => HelperTools.GetIndexOf(Config.SortedTerrains, p.type).CompareTo(HelperTools.GetIndexOf(Config.SortedTerrains, q.type)));
        SpawnTable(false, pagesHolders[1].transform, gridLayoutGround, tableTilesGround, surfaceTerrains);
        List<TerrainInfo> undergroundTerrains = DataManager.Instance.terrainData.Where(data => data.isUnderground && !data.hideInTerraformingHandbook).ToList();
        //order tiles
        undergroundTerrains.Sort((p, q) => HelperTools.GetIndexOf(Config.SortedTerrains, p.type).CompareTo(HelperTools.GetIndexOf(Config.SortedTerrains, q.type)));
        SpawnTable(true, pagesHolders[2].transform, gridLayoutUnderground, tableTilesUnderground, undergroundTerrains.ToList());
    }

    private void SpawnTable(bool isUnderground, Transform tableHolder, GridLayoutGroup gridLayout, List<HandbookTileUI> tableTiles, List<TerrainInfo> terrains)
    {
        // the first row and the first column will be only TerraformingInfo headers
        List<ETerraformType> types = Enum.GetValues(typeof(ETerraformType)).Cast<ETerraformType>().ToList();
        // Cells are laid out with rowAmmount cells per row: the column is i % rowAmmount and the
        // row is i / rowAmmount. With 5 terrains, cell 13 is column 1, row 2, which is terraform
        // type 2 applied to terrains[0].
        int rowAmmount = terrains.Count + 1;
        gridLayout.constraintCount = rowAmmount;
        HelperTools.NormalizePool(ref tableTiles, tilePrefab, tableHolder, (types.Count) * rowAmmount);
        int i = 0;
        foreach (var tileUI in tableTiles)
        {
            tileUI.AddTooltipHolder(tooltipHolder);
            var indexX = i % rowAmmount;
            var indexY = i / rowAmmount;
            // Row 0 holds the terrain headers after a hidden corner cell, and column 0 holds the
            // terraform type headers.
            if (indexY == 0)
            {
                if (indexX == 0)
                {
                    tileUI.Hide();
                }
                else
                {
                    tileUI.Display(isUnderground, terrains[indexX - 1], false, null, null, 0);
                }
            }
            else
            {
                if (indexX == 0)
                {
                    tileUI.Display(DataManager.Instance.GetTerraformInfo((ETerraformType)indexY), true);
                }
                else
                {
                    var terraformedTerrain = DataManager.Instance.GetTerraformInfo((ETerraformType)indexY).GetTerraformedTerrain(terrains[indexX - 1].type, false, isUnderground, true, false);
                    // None marks a terrain this type cannot change, which gets the impossible-cell
                    // display.
                    if (terraformedTerrain == ETerrainType.None)
                    {
                        tileUI.DisplayImpossibleTerraform(terrains[indexX - 1], DataManager.Instance.GetTerraformInfo((ETerraformType)indexY));
                    }
                    else
                    {
                        // TerrainUpgrade shows the original terrain with a last argument of 1.
                        // Other results show the resulting terrain's data with 0.
                        if (terraformedTerrain == ETerrainType.TerrainUpgrade)
                        {
                            tileUI.Display(isUnderground, terrains[indexX - 1], terraformedTerrain != ETerrainType.None, terrains[indexX - 1], DataManager.Instance.GetTerraformInfo((ETerraformType)indexY), 1);
                        }
                        else
                        {
                            tileUI.Display(isUnderground, DataManager.Instance.GetTerrainData(terraformedTerrain), terraformedTerrain != ETerrainType.None, terrains[indexX - 1], DataManager.Instance.GetTerraformInfo((ETerraformType)indexY), 0);
                        }
                    }
                }
            }
            i++;
        }
    }

    private void SelectTable(bool ground)
    {
        for (int i = 0; i < pagesHolders.Length; i++)
        {
            // Shows holder 1 for the surface table and holder 2 for the underground one, and hides
            // the rest.
            pagesHolders[i].SetActive(ground ? i == 1 : i == 2);
        }
    }
    [Serializable]
    private struct ManualArticle
    {
        public bool isMechanic;
        public EColonyMechanics colonyMechanic;
        public string id;
        public EManualCategory category;
        public bool displaySurfaceTable;
        public bool displayUndergroundTable;
        /// <summary>
        /// Mechanic articles take their title from the colony-info localization, and the others
        /// from an encyclopedia title built from the id.
        /// </summary>
        public string Title => isMechanic ? HelperTools.Localize("MECH_" + colonyMechanic.ToString().ToUpper(), ELocalizationCategory.Colony_info) : HelperTools.Localize("TITLE_" + id.ToUpper(), ELocalizationCategory.Encyclopedia);
        public string Description => (displaySurfaceTable | displayUndergroundTable) ? string.Empty : HelperTools.Localize(DescriptionKey);
        /// <summary>
        /// The surface flag takes precedence over the underground flag, and both take precedence
        /// over the mechanic or id key. Table articles therefore get an empty description.
        /// </summary>
        public string DescriptionKey => displaySurfaceTable ? "TABLE_SURFACE" : displayUndergroundTable ? "TABLE_UNDERGROUND" : isMechanic ? "Encyclopedia/DESCR_" + colonyMechanic.ToString().ToUpper() : "Encyclopedia/DESCR_" + id.ToUpper();
        public enum EManualCategory
        {
            Terraforming,
            Population,
            ColonyDevelopment,
            Economy,
            Events
        }
    }
}
