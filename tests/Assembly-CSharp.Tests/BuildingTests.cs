using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class BuildingTests
{
    [Fact]
    public void Explore()
    {
        Play.Boot();
        Play.Run("click MainMenuScreen.bScenario", "click SlotItemUI#1.toggle", "click SlotsPanelUI.startNew", "click ScenarioItemUI.toggle", "click ViewPoolToggleUI#4.toggle", "click ScenarioPanelUI.bAction", "frames 30", "key Space", "frames 300");
        Play.Run(File.ReadAllLines("/tmp/b11/cmds.txt"));
        Level level = GameManager.Instance.CurrentLevel;
        var sb = new StringBuilder();
        for (int y = level.Dimension.y - 1; y >= 0; y--)
        {
            for (int x = 0; x < level.Dimension.x; x++)
            {
                Tile t = level.GetTile(new Location(x, y, 0));
                sb.Append($"{(int)t.TerrainType,3}{(t.HasBuilding() ? "B" : level.GetDiscoveryState(t.Location).HasFlag(EDiscovery.Open) ? "." : "?")}");
            }
            sb.AppendLine($"   y={y}");
        }
        foreach (Building b in (System.Collections.Generic.List<Building>)typeof(PlayData).GetField("buildings", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(GameManager.Instance.PlayData)) sb.AppendLine($"{b.BuildingInfo.type} {b.Location} en={b.EnabledModifier} pen={string.Join(",", b.GetPenalties())} prod={b.GetProduction(EResourceType.Energy)}");
        PlayData pd = GameManager.Instance.PlayData;
        GameInputHandler.Instance.TryGetSelectedTile(out Location sel); sb.AppendLine($"selected {sel} mode {GameInputHandler.Instance.SelectedDisplayMode} mouse {Input.mousePosition} world {UIManager.MouseToWorldPosition} tilepos {level.GetTile(new Location(5,6,0)).transform.position}");
        foreach (EResourceType r in new[] { EResourceType.Energy, EResourceType.Metal, EResourceType.Water, EResourceType.House }) sb.AppendLine($"{r}: {pd.GetResourceValue(r)} income {pd.GetIncome(r)}");
        sb.AppendLine(string.Join("\n", Program.Texts()));
        File.WriteAllText("/tmp/b11/map.txt", sb.ToString());
    }
}
