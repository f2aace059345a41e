/*
 * Fills a pooled dialog row from a ModalDialog.ViewItemDetail and, on Kill, returns the row to the
 * pool under the stored id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModalDialogViewItem : MonoBehaviour
{
    [SerializeField]
    private Image imIcon;

    [SerializeField]
    private TextMeshProUGUI tTitle;

    [SerializeField]
    private TextMeshProUGUI tText;

    [SerializeField]
    private TextMeshProUGUI tLevel;

    private string poolId;


    public void Init(ModalDialog.ViewItemDetail detail)
    {

        // Texts map by position to title, text and level. An index past the end of detail.texts
        // disables that label, so text from an earlier use never stays visible.
        void TryText(int index, TextMeshProUGUI tmp)
        {
            if (detail.texts.Length > index)
            {
                tmp.text = detail.texts[index];
                tmp.enabled = true;
            }
            else
            {
                tmp.enabled = false;
            }
        }
        // Stored so that Kill returns the object under the same pool id.
        poolId = detail.poolId;
        imIcon.sprite = detail.sprite;
        TryText(0, tTitle);
        TryText(1, tText);
        TryText(2, tLevel);

        gameObject.SetActive(true);
    }

    public void Kill()
    {
        Pool.Set(poolId, gameObject, true);
    }
}
