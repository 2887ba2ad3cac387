// Stand-in for Unity's UnityEngine: Sprite.
namespace UnityEngine
{
    public class Sprite : Object
    {
        Texture2D m_texture;
        Rect m_rect;
        internal Vector2 m_pivot;            // normalised, as passed to Create

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.m_texture = texture;
            sprite.m_rect = rect;
            sprite.m_pivot = pivot;
            return sprite;
        }

        public Texture2D texture { get { return m_texture; } }
        public Rect rect { get { return m_rect; } }
    }
}
