/*
 * Serializable snapshot of a product as flat lists of game objects, materials, meshes, components,
 * sprites and animation clips, plus a storage for DataObject arrays referenced by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Data
{
  [Serializable]
  public class ProductComposite
  {
    public List<GameObject> gameObjects = new List<GameObject>();
    public List<Material> materials = new List<Material>();
    public List<Mesh> meshes = new List<Mesh>();
    public List<Component> components = new List<Component>();
    public List<Sprite> sprites = new List<Sprite>();
    public List<AnimationClip> animationClips = new List<AnimationClip>();

    public DataObjectsStorage dataObjectsStorage = new DataObjectsStorage();
  }
}
