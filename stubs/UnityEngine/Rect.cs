// Stand-in for Unity's UnityEngine: Rect.
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        float m_x, m_y, m_width, m_height;

        public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_width = width; m_height = height; }
        public Rect(Rect source) { m_x = source.m_x; m_y = source.m_y; m_width = source.m_width; m_height = source.m_height; }

        public float x { get { return m_x; } set { m_x = value; } }
        public float y { get { return m_y; } set { m_y = value; } }
        public float width { get { return m_width; } set { m_width = value; } }
        public float height { get { return m_height; } set { m_height = value; } }

        public float xMin { get { return m_x; } set { float old = xMax; m_x = value; m_width = old - m_x; } }
        public float yMin { get { return m_y; } set { float old = yMax; m_y = value; m_height = old - m_y; } }
        public float xMax { get { return m_x + m_width; } set { m_width = value - m_x; } }
        public float yMax { get { return m_y + m_height; } set { m_height = value - m_y; } }

        public Vector2 center { get { return new Vector2(m_x + m_width / 2f, m_y + m_height / 2f); } }
        public Vector2 size { get { return new Vector2(m_width, m_height); } }
        public Vector2 min { get { return new Vector2(xMin, yMin); } }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public bool Contains(Vector3 point) { return Contains(new Vector2(point.x, point.y)); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_x, m_y, m_width, m_height);
        }
    }
}
