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
        readonly Dictionary<int, int> _fileToMesh = new Dictionary<int, int>();

        // Turns an .obj index (1-based, or negative from the end) into this group's own vertex index.
        public int Vertex(List<Vector3> fileVertices, int index)
        {
            int fileIndex = index < 0 ? fileVertices.Count + index : index - 1;
            if (!_fileToMesh.TryGetValue(fileIndex, out int meshIndex))
            {
                meshIndex = vertices.Count;
                _fileToMesh[fileIndex] = meshIndex;
                vertices.Add(fileVertices[fileIndex]);
            }
            return meshIndex;
        }
    }

    void Awake()
    {
        use = this;
    }

    public GameObject[] ConvertFile(string objPath, bool useMtl, Material standardMaterial, Material transparentMaterial)
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        List<Vector3> vertices = new List<Vector3>();
        List<Group> groups = new List<Group>();
        Group group = null;
        Group Current()
        {
            if (group == null)
            {
                groups.Add(group = new Group { name = Path.GetFileNameWithoutExtension(objPath) });
            }
            return group;
        }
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
                    Current().material = words[1];
                    break;
                case "f":
                    int[] face = words.Skip(1).Select(word => Current().Vertex(vertices, int.Parse(word.Split('/')[0]))).ToArray();
                    for (int i = 2; i < face.Length; i++)
                    {
                        group.triangles.AddRange(new[] { face[0], face[i - 1], face[i] });
                    }
                    break;
            }
        }
        return groups.Where(g => g.triangles.Count > 0).Select(g =>
        {
            GameObject model = new GameObject(g.name);
            model.AddComponent<MeshFilter>().mesh = new Mesh { vertices = g.vertices.ToArray(), triangles = g.triangles.ToArray() };
            Material material = new Material(standardMaterial);
            if (g.material != null && colors.TryGetValue(g.material, out Color color))
            {
                material = new Material(color.a < 1 ? transparentMaterial : standardMaterial) { name = g.material, color = color };
            }
            model.AddComponent<MeshRenderer>().material = material;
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
