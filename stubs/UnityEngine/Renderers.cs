// Stand-in for Unity's UnityEngine: renderers, text meshes, GUIText/GUITexture, particles, Camera and 2D physics (state only; the host prints them).
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }
    }

    public class Material : Object
    {
    }

    public class Renderer : Component
    {
        bool m_enabled = true;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public virtual Bounds bounds { get { return new Bounds(transform.position, new Vector3(0f, 0f, 0f)); } }

        internal Bounds Scaled(float width, float height)
        {
            Vector3 s = transform.lossyScale;
            return new Bounds(transform.position, new Vector3(System.Math.Abs(width * s.x), System.Math.Abs(height * s.y), 0f));
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                // The sprite size always assumes 100 pixels per unit, whereas Unity uses the
                // sprite's own pixels-per-unit setting, so a sprite imported at another density
                // gets other bounds here.
                return Scaled(sprite.rect.width / 100f, sprite.rect.height / 100f);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                TextMesh text = GetComponent<TextMesh>();
                if (text == null || text.text == null) return base.bounds;
                // This is a rough estimate, not measured glyphs as in Unity: each character is
                // half a line wide. For example, the text "ab" with fontSize 0 (taken as 13) and
                // characterSize 1 gives a line of 1.3 and a width of 2 × 1.3 × 0.5 = 1.3, before
                // scale.
                float line = 0.1f * (text.fontSize == 0 ? 13 : text.fontSize) * text.characterSize;
                return Scaled(text.text.Length * line * 0.5f, line);
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public int fontSize { get; set; }

        public float characterSize { get; set; } = 1f;

        internal override void OnAdded()
        {
            if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
        }
    }

    public class ParticleSystem : Component
    {
        internal override void OnAdded()
        {
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
        }
    }

    public class GUIElement : Behaviour
    {
    }

    public sealed class GUIText : GUIElement
    {
        public string text { get; set; } = "";

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public int fontSize { get; set; }
    }

    public sealed class GUITexture : GUIElement
    {
        public Texture texture { get; set; }

        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }

    public sealed class Camera : Behaviour
    {
        internal static Camera s_main;

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public float orthographicSize { get; set; } = 5f;

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>
        /// Unity returns the enabled camera tagged MainCamera, or null when there is none; this
        /// stub takes the first enabled active camera regardless of tag and otherwise creates a new
        /// "Main Camera" object.
        /// </summary>
        public static Camera main
        {
            get
            {
                if (s_main != null && s_main.enabled && s_main.gameObject.activeInHierarchy && !s_main.gameObject.m_asset) return s_main;
                s_main = null;
                foreach (GameObject go in Engine.SceneObjects())
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled && go.activeInHierarchy) return s_main = c;
                }
                return s_main = new GameObject("Main Camera").AddComponent<Camera>();
            }
        }

        /// <summary>
        /// The camera is treated as orthographic and unrotated, and the whole screen is used; Unity
        /// applies the camera's full projection, rotation and viewport.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width * 2f - 1f) * orthographicSize * aspect,
                c.y + (p.y / Screen.height * 2f - 1f) * orthographicSize, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(((p.x - c.x) / (orthographicSize * aspect) + 1f) / 2f * Screen.width,
                ((p.y - c.y) / orthographicSize + 1f) / 2f * Screen.height, p.z - c.z);
        }
    }

    public class Collider2D : Behaviour
    {
        internal virtual bool OverlapPoint(Vector2 p) { return false; }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override bool OverlapPoint(Vector2 p)
        {
            Vector3 c = transform.position;
            Vector3 s = transform.lossyScale;
            float r = radius * System.Math.Max(System.Math.Abs(s.x), System.Math.Abs(s.y));
            return (p.x - c.x) * (p.x - c.x) + (p.y - c.y) * (p.y - c.y) <= r * r;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
    }

    public sealed class Physics2D
    {
        // Only the cast from a point that the game makes (direction zero): the topmost collider under the point.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            var hit = new RaycastHit2D();
            float bestZ = float.MaxValue;
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                {
                    Collider2D col = c as Collider2D;
                    if (col == null || !col.enabled || col.m_destroyed || !col.OverlapPoint(origin)) continue;
                    float z = go.transform.position.z;
                    if (hit.collider == null || z < bestZ)
                    {
                        hit.collider = col;
                        hit.point = origin;
                        bestZ = z;
                    }
                }
            }
            return hit;
        }
    }
}
