// Stands in for the Unity engine: renderers, the orthographic camera and audio components. Nothing is drawn or played; they hold their values.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public Material sharedMaterial { get; set; }

        /// <summary>
        /// This returns and sets the shared material itself. Unity's material getter instead gives
        /// this renderer its own copy.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }

        internal MaterialPropertyBlock propertyBlock;

        public void SetPropertyBlock(MaterialPropertyBlock properties) { propertyBlock = properties; }

        // World-space box: a point at the transform unless the renderer knows its shape.
        public Bounds bounds => WorldBounds();

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        // The sprite's corners through the transform, boxed.
        internal override Bounds WorldBounds()
        {
            if (sprite == null) return base.WorldBounds();
            Bounds local = sprite.bounds;
            Vector3 lo = local.min, size = local.size;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue, z = transform.position.z;
            for (int i = 0; i < 4; i++)
            {
                float x = lo.x + (i & 1) * size.x, y = lo.y + (i >> 1) * size.y;
                if (flipX) x = -x;
                Vector3 p = transform.TransformPoint(new Vector3(x, y, 0));
                minX = Math.Min(minX, p.x); maxX = Math.Max(maxX, p.x);
                minY = Math.Min(minY, p.y); maxY = Math.Max(maxY, p.y);
            }
            return new Bounds(new Vector3((minX + maxX) / 2, (minY + maxY) / 2, z), new Vector3(maxX - minX, maxY - minY, 0));
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;

        public float startWidth { get; set; } = 1;

        public float endWidth { get; set; } = 1;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) { points[index] = position; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>
    /// This stub has no override of WorldBounds, so bounds is a point at the transform. Unity uses
    /// the mesh's bounds.
    /// </summary>
    public sealed class MeshRenderer : Renderer { }

    public sealed class Camera : Component
    {
        public float orthographicSize { get; set; } = 5;

        // Viewport in screen fractions, origin bottom left.
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        // The first camera alive on an active object.
        public static Camera main
        {
            // This takes any camera on an active object and checks no tag. Unity only returns an
            // enabled camera tagged MainCamera.
            get
            {
                foreach (GameObject go in EngineHost.objects)
                {
                    if (go.destroyed || !go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null) return c;
                }
                return null;
            }
        }

        Rect PixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);

        // Screen pixels (origin bottom left) to world, for an orthographic view centred on the camera.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Rect r = PixelRect;
            float unit = 2 * orthographicSize / r.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - r.center.x) * unit, c.y + (p.y - r.center.y) * unit, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Rect r = PixelRect;
            float pixels = r.height / (2 * orthographicSize);
            Vector3 c = transform.position;
            return new Vector3(r.center.x + (p.x - c.x) * pixels, r.center.y + (p.y - c.y) * pixels, p.z - c.z);
        }
    }

    public sealed class AudioSource : Component
    {
        bool playing;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1;

        public bool loop { get; set; }

        public float spatialBlend { get; set; }

        public bool isPlaying => playing;

        /// <summary>
        /// Nothing plays, and isPlaying stays true until Stop. In Unity, isPlaying turns false when
        /// a clip that does not loop ends.
        /// </summary>
        public void Play() { playing = clip != null; }

        public void Stop() { playing = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public sealed class AudioListener : Component { }
}
