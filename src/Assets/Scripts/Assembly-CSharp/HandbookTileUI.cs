/*
 * Fills one handbook tile with a terrain or terraform icon, a background tint, an optional
 * checkmark and a rich-text tooltip message. Terrain tiles go through the first Display overload
 * and terraform tiles through the second. DisplayImpossibleTerraform shows a source-plus-terraform
 * combination with no result and leaves the icon hidden. Each display method writes the tooltip
 * message, so a reused tile does not keep text from an earlier call.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class HandbookTileUI : MonoBehaviour
{
    [SerializeField]
    private DoubleImageUI iconImage;

    [SerializeField]
    private Image backgroundImage;

    [SerializeField]
    private Sprite disabledTerraformSprite;

    [SerializeField]
    private Image checkmarkImage;

    [SerializeField]
    private TooltipArea tooltipArea;

    private const string TERRAFORM_COLOR = "#B7D4FF";


    public void AddTooltipHolder(Transform tooltipHolder)
    {
        tooltipArea.AddSpecialHolder(tooltipHolder);
    }


    public void Display(bool isUnderground, TerrainInfo terrainInfo, bool isTerrainDisplay, TerrainInfo fromTerrainInfo = null, TerraformInfo withTerraformInfo = null, int level = 0)
    {
        iconImage.Display(terrainInfo, isUnderground, level);
        backgroundImage.color = new Color(0f, 0f, 0f, 0f);
        // The result counts as impossible only when a source terrain is given and either differs
        // from the shown terrain or equals it with level above zero. With no source it is never
        // impossible. Example: source equal to the shown terrain at level 1 gives true.
        bool imPossible = fromTerrainInfo != null && (fromTerrainInfo != terrainInfo || (fromTerrainInfo == terrainInfo && level > 0));

        if (isTerrainDisplay)
        {
            // In terrain mode, a reachable result shows the checkmark and hides the icon, so the
            // check takes the icon's place. Otherwise the icon stays and no check shows.
            checkmarkImage.enabled = !imPossible;
            if (!imPossible) iconImage.Hide();

            if (fromTerrainInfo != null && withTerraformInfo != null)
            {
                // Argument 3 is the terraform colour, so the message reads source + terraform =
                // result, with source and result in yellow.
                tooltipArea.SetMessage(string.Format("<color=yellow>{0}</color> <size=125%><b>+</b></size> <color={3}>{1}</color> <size=125%><b>=</b></size> <color=yellow>{2}</color>", fromTerrainInfo.Title, withTerraformInfo.Title, terrainInfo.Title, TERRAFORM_COLOR));
            }
            else
            {
                tooltipArea.SetMessage(string.Format("<color=yellow>{0}</color>\n\n{1}", terrainInfo.Title, terrainInfo.Description));
            }

            // Scale is set only in terrain mode; the other branch leaves the tile's scale as it
            // is.
            transform.localScale = new Vector3(0.75f, 0.75f, 1f);
        }
        else
        {
            tooltipArea.SetMessage(string.Format("<color=yellow>{0}</color>\n\n{1}", terrainInfo.Title, terrainInfo.Description));
        }
    }

    public void Display(TerraformInfo terraformInfo, bool displayBackground)
    {
        iconImage.Display(terraformInfo.icon);
        // The background is black at 30% opacity when requested and fully transparent otherwise.
        backgroundImage.color = new Color(0f, 0f, 0f, (float)(displayBackground ? 0.3f : 0f));
        tooltipArea.SetMessage(string.Format("<color={1}>{0}</color>", terraformInfo.Title, TERRAFORM_COLOR));
    }

    public void DisplayImpossibleTerraform(TerrainInfo fromTerrainInfo, TerraformInfo withTerraformInfo)
    {
        backgroundImage.color = new Color(0f, 0f, 0f, 0f);
        // Same source + terraform = result layout as the terrain tooltip, with a large red X in
        // the result slot.
        tooltipArea.SetMessage(string.Format("<color=yellow>{0}</color> <size=125%><b>+</b></size> <color={3}>{1}</color> <size=125%><b>=</b></size> <color=yellow>{2}</color>", fromTerrainInfo.Title, withTerraformInfo.Title, "<size=150%><color=red>X</color></size>", TERRAFORM_COLOR));
        Hide();
    }

    public void Hide()
    {
        iconImage.Hide();
    }
}
