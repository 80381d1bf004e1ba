// Stand-in for UnityEngine's renderers, render settings, meshes, materials, shaders, textures, sprites and fonts: they hold what is set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }

    /// <summary>Named shader values (floats, colours/vectors, textures), as a material or a property block holds them.</summary>
    internal sealed class ShaderValues
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        internal void CopyFrom(ShaderValues o)
        {
            floats.Clear(); vectors.Clear(); textures.Clear();
            foreach (var kv in o.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in o.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in o.textures) textures[kv.Key] = kv.Value;
        }
        internal float GetFloat(string n) => floats.TryGetValue(n, out float f) ? f : 0f;
        internal Vector4 GetVector(string n) => vectors.TryGetValue(n, out Vector4 v) ? v : Vector4.zero;
    }

    public static partial class RenderSettings
    {
        public static Color ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
    }

    public partial class Shader : Object
    {
        public static int globalMaximumLOD = int.MaxValue;
        public Shader() { }
    }

    public partial class Material : Object
    {
        internal readonly ShaderValues values = new ShaderValues();
        public Shader shader;

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values.CopyFrom(source.values);
        }

        public void CopyPropertiesFromMaterial(Material mat) => values.CopyFrom(mat.values);
        public void SetFloat(string name, float value) => values.floats[name] = value;
        public float GetFloat(string name) => values.GetFloat(name);
        public void SetColor(string name, Color value) => values.vectors[name] = value;
        public void SetVector(string name, Vector4 value) => values.vectors[name] = value;
        public void SetTexture(string name, Texture value) => values.textures[name] = value;

        /// <summary>The offset is kept as the zw part of the texture's "_ST" vector, as the engine stores it.</summary>
        public void SetTextureOffset(string name, Vector2 value)
        {
            Vector4 st = values.vectors.TryGetValue(name + "_ST", out Vector4 v) ? v : new Vector4(1f, 1f, 0f, 0f);
            values.vectors[name + "_ST"] = new Vector4(st.x, st.y, value.x, value.y);
        }
    }

    public sealed partial class MaterialPropertyBlock
    {
        internal readonly ShaderValues values = new ShaderValues();
        public void SetFloat(string name, float value) => values.floats[name] = value;
        public float GetFloat(string name) => values.GetFloat(name);
        public void SetColor(string name, Color value) => values.vectors[name] = value;
        public void SetVector(string name, Vector4 value) => values.vectors[name] = value;
        public Vector4 GetVector(string name) => values.GetVector(name);
        public void SetTexture(string name, Texture value) => values.textures[name] = value;
    }

    public partial class Texture : Object { }
    public partial class Texture2D : Texture { }
    public partial class RenderTexture : Texture { }
    public partial class Font : Object { }

    public partial class Sprite : Object
    {
        public Texture2D texture;
        public Sprite() { texture = new Texture2D(); }
    }

    public partial class Renderer : Component
    {
        public bool enabled = true;
        Material[] mats = new Material[1];

        /// <summary>The materials of each slot, as the prefab holds them (the host sets them).</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set { mats = (Material[])(value ?? new Material[0]).Clone(); instanced = false; }
        }
        public int sortingOrder;
        public string sortingLayerName = "Default";
        readonly ShaderValues block = new ShaderValues();
        bool instanced;

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; instanced = false; }
        }

        /// <summary>The renderer's own copies of its materials, made on first use, as the engine does.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < mats.Length; i++)
                        if (mats[i] != null) mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
                    instanced = true;
                }
                return (Material[])mats.Clone();
            }
        }

        public Material material
        {
            // Reads through materials, so the first read copies the material in every slot;
            // Unity's renderer.material makes an instance of only the first material and leaves
            // the others shared.
            get => materials.Length > 0 ? mats[0] : null;
            set { sharedMaterial = value; instanced = true; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block.CopyFrom(properties.values);
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.values.CopyFrom(block);

        /// <summary>Seen by a camera: enabled, on an active object, its position inside an enabled camera's view.</summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                foreach (var cam in Object.FindObjectsOfType<Camera>())
                {
                    if (!cam.enabled || !cam.gameObject.activeInHierarchy) continue;
                    // Only the transform's position is tested. Unity counts a renderer as visible
                    // when any part of its bounds is in a camera's view, so a large object whose
                    // pivot is off screen reads false here but true in Unity.
                    Vector3 v = cam.WorldToViewportPoint(transform.position);
                    if (v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f) return true;
                }
                return false;
            }
        }
    }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public partial class MeshRenderer : Renderer { }

    public partial class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public partial class LineRenderer : Renderer
    {
        Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        public Color startColor = Color.white, endColor = Color.white;
        public float widthMultiplier = 1f;
        public bool useWorldSpace = true, loop;
        public LineTextureMode textureMode;

        public int positionCount
        {
            get => positions.Length;
            set { var p = new Vector3[Mathf.Max(0, value)]; System.Array.Copy(positions, p, Mathf.Min(p.Length, positions.Length)); positions = p; }
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];

        /// <summary>Sets as many positions as positionCount allows.</summary>
        public void SetPositions(Vector3[] newPositions)
        {
            for (int i = 0; i < positions.Length && i < newPositions.Length; i++) positions[i] = newPositions[i];
        }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool owned;

        /// <summary>The filter's own mesh: a copy of the shared one made on first use (a new one if none).</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) { sharedMesh = new Mesh(); owned = true; }
                else if (!owned) { sharedMesh = sharedMesh.Copy(); owned = true; }
                return sharedMesh;
            }
            set { sharedMesh = value; owned = true; }
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public sealed partial class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        /// <summary>
        /// Unlike Unity's triangles, uv, colors and normals properties, which return copies, these
        /// public fields hand out the arrays themselves, so editing an element changes the mesh.
        /// </summary>
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public Vector3[] normals = new Vector3[0];

        public Mesh() { }

        /// <summary>Setting new vertices clears the per-vertex arrays that no longer match their count.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set
            {
                verts = (Vector3[])value.Clone();
                if (uv.Length != verts.Length) uv = new Vector2[0];
                if (colors.Length != verts.Length) colors = new Color[0];
                if (normals.Length != verts.Length) normals = new Vector3[0];
            }
        }

        internal Mesh Copy() => new Mesh
        {
            name = name, verts = (Vector3[])verts.Clone(), triangles = (int[])triangles.Clone(),
            uv = (Vector2[])uv.Clone(), colors = (Color[])colors.Clone(), normals = (Vector3[])normals.Clone(),
        };

        /// <summary>Appends every piece (moved by its matrix when useMatrices) into this mesh as one triangle list.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            // mergeSubMeshes is never read, so the result is always one triangle list; in Unity,
            // passing false keeps each piece as its own submesh.
            var v = new List<Vector3>(); var t = new List<int>(); var u = new List<Vector2>(); var c = new List<Color>(); var n = new List<Vector3>();
            bool allUv = true, allColors = true, allNormals = true;
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                Mesh m = ci.mesh; int b = v.Count;
                foreach (var p in m.verts) v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(p) : p);
                foreach (int i in m.triangles) t.Add(b + i);
                allUv &= m.uv.Length == m.verts.Length; allColors &= m.colors.Length == m.verts.Length; allNormals &= m.normals.Length == m.verts.Length;
                u.AddRange(m.uv); c.AddRange(m.colors);
                foreach (var q in m.normals) n.Add(useMatrices ? ci.transform.MultiplyVector(q).normalized : q);
            }
            verts = v.ToArray(); triangles = t.ToArray();
            uv = allUv ? u.ToArray() : new Vector2[0];
            colors = allColors ? c.ToArray() : new Color[0];
            normals = allNormals ? n.ToArray() : new Vector3[0];
        }
    }
}
