// Stand-in for UnityEngine.Rect and RectOffset: a serializable rectangle and layout padding.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        /// <summary>
        /// Unity's Rect exposes x, y, width and height as properties over serialized m_XMin,
        /// m_YMin, m_Width and m_Height, whereas this stub makes them plain public fields.
        /// </summary>
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }
}
