/*
 * Bank record of a sprite: its texture is referred to by id, and its pivot is a fraction of the
 * rect.
 */
using System;
using ProductCreator.Runtime.Shared;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Data
{
  [Serializable]
  public struct Sprite
  {
    public int id;
    public SerializableGuid textureId;
    public string name;
    public Rect rect;
    public Vector4 border;
    public Vector2 pivot;
    public float pixelsPerUnit;
  }
}
