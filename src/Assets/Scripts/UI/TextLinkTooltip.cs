/*
 * Reports which TextMeshPro link the mouse is over while the pointer is inside the text. Pointer
 * enter and exit set the enter flag. While it is set, each Update finds the link under the mouse
 * and calls onLinkEnter when the link id changes and onLinkExit when the mouse leaves every link.
 * Init must run first, because it stores the callbacks and fetches the TMP_Text component.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TMP_Text))]
public class TextLinkTooltip : MonoBehaviour , IPointerEnterHandler, IPointerExitHandler
{
    private UnityAction<string, Vector2> onLinkEnter;

    private UnityAction<string, Vector2> onLinkExit;

    private TMP_Text pTextMeshPro;

    private string link;

    private bool enter;

    public void Init(UnityAction<string, Vector2> onLinkEnter, UnityAction<string, Vector2> onLinkExit)
    {
        this.onLinkEnter = onLinkEnter;
        this.onLinkExit = onLinkExit;
        pTextMeshPro = this.GetComponent<TMP_Text>();
    }

    public void Update()
    {
        if (enter)
        {
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, null);
            if (linkIndex != -1)
            { 
                TMP_LinkInfo linkInfo = pTextMeshPro.textInfo.linkInfo[linkIndex];
                string linkId = linkInfo.GetLinkID();
                // Comparing against the last id makes onLinkEnter fire once per link rather than
                // every frame.
                if (!linkId.Equals(this.link))
                {
                    this.link = linkId;
                    onLinkEnter?.Invoke(link, Input.mousePosition);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(this.link))
                {
                    // The id is cleared before the call, so onLinkExit receives an empty string
                    // here, whereas OnPointerExit passes the last id.
                    this.link = string.Empty;
                    onLinkExit?.Invoke(link, Input.mousePosition);
                }
            }
        }

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        link = string.Empty;
        enter = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Fires even when no link was hovered, passing an empty id.
        onLinkExit?.Invoke(link, Input.mousePosition);

        link = string.Empty;
        enter = false;
    }
}
