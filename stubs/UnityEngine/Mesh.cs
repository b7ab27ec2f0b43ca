// Stand-in for Unity's meshes and materials.
namespace UnityEngine;

public class Mesh : Object
{
    public Vector3[] vertices;
    public int[] triangles;
}

public class MeshFilter : Component
{
    public Mesh mesh;
}

public class MeshRenderer : Component
{
    /// <summary>
    /// A plain field here; Unity's getter hands back a per-renderer copy.
    /// </summary>
    public Material material;
}

public class Material : Object
{
    public Color color = Color.white;

    public Material(string name)
    {
        this.name = name;
    }

    public Material(Material source)
    {
        name = source.name;
        color = source.color;
    }
}
