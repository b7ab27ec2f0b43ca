// Stand-in for the ObjReader asset: reads a Wavefront .obj file (and, with useMtl, the .mtl that it
// names) and puts one GameObject a group into the scene, with its mesh and a copy of the material.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public class ObjReader : MonoBehaviour
{
    public static ObjReader use;

    class Group
    {
        public string name;
        public string material;
        public readonly List<Vector3> vertices = new List<Vector3>();
        public readonly List<int> triangles = new List<int>();
    }

    void Awake()
    {
        use = this;
    }

    public GameObject[] ConvertFile(string objPath, bool useMtl, Material standardMaterial, Material transparentMaterial)
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        List<Vector3> vertices = new List<Vector3>();
        // Faces before any o or g line go to a group named after the file.
        Group group = new Group { name = Path.GetFileNameWithoutExtension(objPath) };
        List<Group> groups = new List<Group> { group };
        foreach (string[] words in Lines(objPath))
        {
            switch (words[0])
            {
                case "mtllib":
                    if (useMtl)
                    {
                        ReadMtl(Path.Combine(Path.GetDirectoryName(objPath), words[1]), colors);
                    }
                    break;
                case "v":
                    vertices.Add(new Vector3(Number(words[1]), Number(words[2]), Number(words[3])));
                    break;
                case "o":
                case "g":
                    groups.Add(group = new Group { name = words[1] });
                    break;
                case "usemtl":
                    group.material = words[1];
                    break;
                case "f":
                    // Each corner gets its own vertex; a polygon is cut into a fan of triangles.
                    int first = group.vertices.Count;
                    foreach (string word in words.Skip(1))
                    {
                        int index = int.Parse(word.Split('/')[0]);
                        group.vertices.Add(vertices[index < 0 ? vertices.Count + index : index - 1]);
                    }
                    for (int i = first + 2; i < group.vertices.Count; i++)
                    {
                        group.triangles.AddRange(new[] { first, i - 1, i });
                    }
                    break;
            }
        }
        return groups.Where(g => g.triangles.Count > 0).Select(g =>
        {
            GameObject model = new GameObject(g.name);
            model.AddComponent<MeshFilter>().mesh = new Mesh { vertices = g.vertices.ToArray(), triangles = g.triangles.ToArray() };
            model.AddComponent<MeshRenderer>().material = g.material != null && colors.TryGetValue(g.material, out Color color)
                ? new Material(color.a < 1 ? transparentMaterial : standardMaterial) { name = g.material, color = color }
                : new Material(standardMaterial);
            return model;
        }).ToArray();
    }

    // Keeps the colour (Kd) and opacity (d) of each material that the .mtl file defines.
    static void ReadMtl(string mtlPath, Dictionary<string, Color> colors)
    {
        string name = null;
        foreach (string[] words in Lines(mtlPath))
        {
            switch (words[0])
            {
                case "newmtl":
                    name = words[1];
                    colors[name] = Color.white;
                    break;
                case "Kd":
                    colors[name] = new Color(Number(words[1]), Number(words[2]), Number(words[3]), colors[name].a);
                    break;
                case "d":
                    Color color = colors[name];
                    colors[name] = new Color(color.r, color.g, color.b, Number(words[1]));
                    break;
            }
        }
    }

    static IEnumerable<string[]> Lines(string path)
    {
        return File.ReadLines(path).Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(words => words.Length > 1);
    }

    static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }
}
