/*
 * Loads vertex positions from OBJ-style text for the animations. Only lines starting with "v " are
 * read; faces and other records are skipped. Coordinates are multiplied by 1e6, so each Mesh scale
 * undoes that: a scale of 1e-7 draws a unit vertex at 0.1 voxels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace LeapCube
{
    public struct Vertex
    {
        public float x, y, z;

        public Vertex(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }
    }

    /// <summary>
    /// Mesh is a struct, but vertices is a list reference, so meshes built from one import share
    /// the same vertices.
    /// </summary>
    public struct Mesh
    {
        public List<Vertex> vertices;
        public float scale;
        public float pos_x, pos_y, pos_z;
        public float rot_x, rot_y, rot_z;

        public Mesh(List<Vertex> _vertices, float _scale, float _pos_x, float _pos_y, float _pos_z, float _rot_x, float _rot_y, float _rot_z)
        {
            vertices = _vertices;
            scale = _scale;
            pos_x = _pos_x;
            pos_y = _pos_y;
            pos_z = _pos_z;
            rot_x = _rot_x;
            rot_y = _rot_y;
            rot_z = _rot_z;
        }
    }

    public class MeshImporter
    {
        public MeshImporter()
        {
        }

        public static Mesh Import(string fileName)
        {
            List<Vertex> vertices = new List<Vertex>();

            StreamReader sr = File.OpenText(fileName);
            string text = sr.ReadToEnd();
            sr.Close();

            string[] lines = text.Split('\n');

            foreach (string line in lines)
            {
                if (line.StartsWith("v "))
                {
                    // Fields are split on single spaces, so the three values must sit at indices 1
                    // to 3.
                    string[] vLine = line.Split(' ');
                    vertices.Add(new Vertex(float.Parse(vLine[1], CultureInfo.InvariantCulture) * (1e6f), float.Parse(vLine[2], CultureInfo.InvariantCulture) * (1e6f), float.Parse(vLine[3], CultureInfo.InvariantCulture) * (1e6f)));
                }
            }

            // New meshes start at (4, 4, 4) with scale 1 and no rotation.
            return new Mesh(vertices, 1, 4.0f, 4.0f, 4.0f, 0, 0, 0);
        }
    }
}
