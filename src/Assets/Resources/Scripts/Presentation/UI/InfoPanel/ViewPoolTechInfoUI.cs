/*
 * Keeps the optional building info given to InitPreview, shows the info icon only when there is
 * one, and opens or closes the preview panel from it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ViewPoolTechInfoUI : ViewPoolItemUI
{
    public DoubleImageUI doubleImageUI;

    [SerializeField]
    private PreviewPanelUI previewPanel;
    [SerializeField]
    private GameObject infoIcon;

    private BuildingInfo buildingInfo;

    public void InitPreview(BuildingInfo info)
    {
        buildingInfo = info;
        infoIcon.gameObject.SetActive(buildingInfo != null);
    }

    public void ShowPreview()
    {
        // With no building stored, the panel is hidden so an earlier preview is not left open.
        if (buildingInfo == null)
        {
            previewPanel.Hide();
            return;
        }
        previewPanel.Show(buildingInfo, null, false);
    }
    public void HidePreview()
    {
        previewPanel.Hide();
    }
}
