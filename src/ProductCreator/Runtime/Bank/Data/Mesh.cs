/*
 * Serializable mesh record: id, name, vertices, normals, first UV set and triangle indices.
 */
using System;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Data
{
  [Serializable]
  public struct Mesh
  {
    public int id;
    public string name;
    public Vector3[] vertices;
    public Vector3[] normals;
    public Vector2[] uv0;
    public int[] triangles;
  }
}
