// Stand-in for TMPro.TMP_TextInfo, TMP_LinkInfo and TMP_TextUtilities: the <link="id"> tags of a text; links hit by a point on the text's rect.
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        private static readonly Regex LinkTag = new Regex("<link=\"?([^\">]*)\"?>");

        public TMP_LinkInfo[] linkInfo;

        public TMP_TextInfo(string text)
        {
            MatchCollection matches = LinkTag.Matches(text ?? "");
            linkInfo = new TMP_LinkInfo[matches.Count];
            for (int i = 0; i < matches.Count; i++)
            {
                linkInfo[i] = new TMP_LinkInfo(matches[i].Groups[1].Value);
            }
        }
    }

    public struct TMP_LinkInfo
    {
        private readonly string linkId;

        public TMP_LinkInfo(string linkId)
        {
            this.linkId = linkId;
        }

        public string GetLinkID() => linkId;
    }

    public static class TMP_TextUtilities
    {
        // No glyph geometry: the visible characters share the text's rect evenly along one line; the link under the point is hit.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            Rect rect = text.rectTransform.rect;
            Vector3 origin = text.rectTransform.position;
            string[] parts = Regex.Split(text.text ?? "", "(<[^>]*>)");
            int visible = 0;
            foreach (string part in parts) visible += part.StartsWith("<") ? 0 : part.Length;
            float x = (position.x - origin.x - rect.x) / rect.width, y = position.y - origin.y - rect.y;
            if (!(x >= 0f && x < 1f) || y < 0f || y > rect.height) return -1;
            int hit = (int)(x * visible), index = 0, link = -1;
            bool inLink = false;
            foreach (string part in parts)
            {
                if (part.StartsWith("<link")) { link++; inLink = true; }
                else if (part == "</link>") inLink = false;
                else if (!part.StartsWith("<") && hit < (index += part.Length)) return inLink ? link : -1;
            }
            return -1;
        }
    }
}
