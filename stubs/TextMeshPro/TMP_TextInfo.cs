// Stand-in for TMPro.TMP_TextInfo, TMP_LinkInfo and TMP_TextUtilities: the <link="id"> tags of a text; no glyph geometry, so no point hits a link.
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
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }
}
