// Stand-in for Unity: meshes, materials, renderers, the orthographic camera, textures, sprites and the
// animator. Nothing is drawn: a renderer keeps its materials and its bounds, as the scripts read them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public int renderQueue = 2000;
        public Vector2 mainTextureOffset;

        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            renderQueue = source.renderQueue;
            mainTextureOffset = source.mainTextureOffset;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }

        public Color GetColor(string propertyName)
        {
            Color c;
            return colors.TryGetValue(propertyName, out c) ? c : new Color(0, 0, 0, 0);
        }

    }

    public class Mesh : Object
    {
        Vector3[] points = new Vector3[0];

        public int blendShapeCount { get; private set; }
        public Bounds bounds { get; private set; }

        public Vector3[] vertices
        {
            get { return (Vector3[])points.Clone(); }
            set
            {
                points = (Vector3[])value.Clone();
                Vector3 min = points.Length > 0 ? points[0] : Vector3.zero, max = min;
                foreach (Vector3 p in points)
                {
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                bounds = new Bounds((min + max) / 2, max - min);
            }
        }

        /// <summary>
        /// Only the count changes here: the name, weight and deltas are dropped, and each call
        /// counts as a new shape, whereas Unity adds the frame to an existing shape of the same
        /// name.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            blendShapeCount++;
        }

        /// <summary>
        /// This does nothing here; Unity recalculates the normals from the mesh's triangles and
        /// vertices.
        /// </summary>
        public void RecalculateNormals() { }

        internal Mesh Copy()
        {
            Mesh m = new Mesh();
            m.name = name;
            m.vertices = points;
            m.blendShapeCount = blendShapeCount;
            return m;
        }

        // the eight corners of a box
        public static Mesh Box(Vector3 min, Vector3 max)
        {
            Vector3[] v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
            Mesh m = new Mesh();
            m.vertices = v;
            return m;
        }

        // the world bounds of a mesh placed by a transform
        internal static Bounds WorldBounds(Mesh mesh, Transform t)
        {
            if (mesh == null) return new Bounds(t.position, Vector3.zero);
            Bounds b = mesh.bounds;
            System.Numerics.Matrix4x4 world = t.world;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
                Vector3 w = Vector3.From(System.Numerics.Vector3.Transform(corner.n, world));
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
            return new Bounds((min + max) / 2, max - min);
        }

        internal static Mesh Of(GameObject go)
        {
            MeshFilter mf = go.GetComponent<MeshFilter>();
            if (mf != null) return mf.sharedMesh;
            SkinnedMeshRenderer smr = go.GetComponent<SkinnedMeshRenderer>();
            return smr != null ? smr.sharedMesh : null;
        }
    }

    public class MeshFilter : Component
    {
        [NonSerialized] bool instanced;

        public Mesh sharedMesh;

        // this filter's own copy of its mesh, as Unity's
        public Mesh mesh
        {
            get
            {
                if (!instanced && sharedMesh != null)
                {
                    sharedMesh = sharedMesh.Copy();
                    instanced = true;
                }
                return sharedMesh;
            }
        }
    }

    public class Renderer : Component
    {
        [NonSerialized] bool instanced;
        Material[] shared = new Material[0];

        public bool enabled = true;

        // this renderer's own copy of its material, so that one object's colours are not another's
        public Material material
        {
            get { Instance(); return shared.Length > 0 ? shared[0] : null; }
            set { materials = new[] { value }; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])shared.Clone(); }
            set
            {
                shared = (Material[])value.Clone();
                instanced = false;
            }
        }

        void Instance()
        {
            if (instanced) return;
            shared = Array.ConvertAll(shared, m => m == null ? null : new Material(m));
            instanced = true;
        }

        public Bounds bounds { get { return Mesh.WorldBounds(Mesh.Of(gameObject), transform); } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public Mesh sharedMesh;

        public void SetBlendShapeWeight(int index, float value) { weights[index] = value; }

        public float GetBlendShapeWeight(int index)
        {
            float w;
            return weights.TryGetValue(index, out w) ? w : 0;
        }
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> positions = new List<Vector3> { Vector3.zero, Vector3.forward };

        public bool useWorldSpace = true;
        public float startWidth;
        public float endWidth;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount { get { return positions.Count; } }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }

        public void SetVertexCount(int count)
        {
            while (positions.Count < count) positions.Add(Vector3.zero);
            if (positions.Count > count) positions.RemoveRange(count, positions.Count - count);
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class TrailRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5;

        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.components)
                    if (c is Camera && c.gameObject.tag == "MainCamera" && ((Camera)c).enabled && c.gameObject.activeInHierarchy) return (Camera)c;
                return null;
            }
        }

        float halfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

        /// <summary>
        /// The orthographic flag is never read, so rays and screen points always follow an
        /// orthographic projection even when it is false; a new Unity camera is perspective and
        /// projects accordingly.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 offset = new Vector3((position.x / Screen.width * 2 - 1) * halfWidth, (position.y / Screen.height * 2 - 1) * orthographicSize, 0);
            return new Ray(transform.position + transform.rotation * offset, transform.forward);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / halfWidth + 1) / 2 * Screen.width, (local.y / orthographicSize + 1) / 2 * Screen.height, local.z);
        }
    }

    public class Texture : Object
    {
    }

    public class MovieTexture : Texture
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Sprite : Object
    {
    }

    public class Animator : Behaviour
    {
        public string state;
        public float normalizedTime;

        /// <summary>
        /// The layer is ignored, and the state and time are only stored: the time never advances,
        /// whereas Unity plays the state on the given layer and moves its time on each frame.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            this.normalizedTime = normalizedTime;
        }
    }
}
