/*
 * On click, finds the TextMeshPro link under the pointer and opens its link ID as a URL; clicks
 * outside links (index -1) do nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TMP_Text))]
public class LinkOpener : MonoBehaviour, IPointerClickHandler
{
	public void OnPointerClick(PointerEventData eventData)
	{
		TMP_Text pTextMeshPro = GetComponent<TMP_Text>();
		int num = TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, eventData.position, null);
		if (num != -1)
		{
			TMP_LinkInfo tMP_LinkInfo = pTextMeshPro.textInfo.linkInfo[num];
			Application.OpenURL(tMP_LinkInfo.GetLinkID());
		}
	}  
}
