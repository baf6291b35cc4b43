// Stand-in for Unity's rendering types (Sprite, Texture, Material, Shader, Renderer and its kinds, Camera, Light, GUI,
// Gizmos, Graphics) plus UnityEngine.Rendering.SortingGroup and UnityEngine.U2D.PixelPerfectCamera: they hold what is
// set on them and answer with it; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture { }

    public class RenderTexture : Texture
    {
        public int depth;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    /// <summary>A sprite is only a named handle here (tests create them with new Sprite { name = ... }).</summary>
    public class Sprite : Object { }

    public class Shader : Object { }

    /// <summary>Material: colour, floats and colours by property name, held in dictionaries.</summary>
    public class Material : Object
    {
        public Shader shader;
        [NonSerialized] Dictionary<string, float> floats;
        [NonSerialized] Dictionary<string, Color> colors;
        [NonSerialized] internal Renderer instanceOf;

        public Material() { }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            if (source.floats != null) floats = new Dictionary<string, float>(source.floats);
            if (source.colors != null) colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetFloat(string name, float value) => (floats ??= new Dictionary<string, float>())[name] = value;
        public void SetColor(string name, Color value) => (colors ??= new Dictionary<string, Color>())[name] = value;
        public Color GetColor(string name) => colors != null && colors.TryGetValue(name, out var v) ? v : (name == "_Color" ? Color.white : new Color(0, 0, 0, 0));
    }

    /// <summary>Renderer: holds enabled, sorting and materials. Reading material gives this renderer its own copy of the
    /// shared material (once), as Unity does; sharedMaterial answers with exactly what was set.</summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        Material shared;

        public Material sharedMaterial { get => shared; set => shared = value; }
        public Material material
        {
            get
            {
                if (shared != null && shared.instanceOf != this)
                {
                    shared = new Material(shared) { name = shared.name + " (Instance)" };
                    shared.instanceOf = this;
                }
                return shared;
            }
            set => shared = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public Vector3 GetPosition(int index) => points[index];
    }

    public class TrailRenderer : Renderer { }

    /// <summary>Camera with a plain orthographic mapping (no rotation): the screen is Screen.width x Screen.height
    /// pixels and shows 2*orthographicSize world units vertically, centred on the camera.</summary>
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        Vector3 Centre => transform != null ? transform.position : Vector3.zero;
        float HalfHeight => orthographicSize;
        float HalfWidth => orthographicSize * aspect;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = Centre;
            return new Vector3((p.x - c.x) / (2f * HalfWidth) + 0.5f, (p.y - c.y) / (2f * HalfHeight) + 0.5f, p.z - c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 c = Centre;
            return new Vector3(c.x + (v.x - 0.5f) * 2f * HalfWidth, c.y + (v.y - 0.5f) * 2f * HalfHeight, c.z + v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z));
    }

    public class Light : Behaviour { public Color color = Color.white; }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    /// <summary>Immediate-mode GUI: holds color and depth; draws nothing.</summary>
    public static class GUI
    {
        public static Color color = Color.white;
        public static int depth;
        public static void DrawTexture(Rect position, Texture image) { }
        public static void Label(Rect position, string text) { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Sorting group: holds its sorting order.</summary>
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}

namespace UnityEngine.U2D
{
    /// <summary>Pixel-perfect camera settings: held only.</summary>
    public class PixelPerfectCamera : Behaviour
    {
        public bool upscaleRT;
    }
}

namespace UnityEngine.VFX
{
    /// <summary>Visual effect graph component (src only imports the namespace): plays nothing.</summary>
    public class VisualEffect : Behaviour { }
}

namespace UnityEngine.UIElements
{
    /// <summary>src only imports this namespace (TextEvents.cs); one plain type keeps the using valid.</summary>
    public class VisualElement { }
}
