/*
 * Serializable record of one component attached to a bank game object. It holds the game object's
 * id, a byte type code and a DataObject bag with the component's settings. Create is the way to
 * get one whose bag is usable.
 */
using System;
using System.Linq.Expressions;
using ProductCreator.Runtime.Shared;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Data
{
  [Serializable]
  public struct Component
  {
    /// <summary>
    /// Stored as a byte, so every code must stay within 0–255, and renumbering or reusing a number
    /// changes how saved components are read.
    /// </summary>
    [Serializable]
    public enum TypeCode : byte
    {
      Product = 1,
      ProductThumbnail = 3,
      CustomCollisionCollider = 4,
      CustomRotationSnapAngle = 5,
      ClipOnTarget = 6,
      
      SphereCollider = 10,
      CapsuleCollider = 11,
      BoxCollider = 12,
      MeshCollider = 13,
      
      SelfJumpOnThings = 100,
      ThingsJumpOnMe = 101,
      Artboards = 102,
      SnappingSwitcher = 103,
      SnappingBar = 104,
      GeometrySwitcher = 105,
      Options = 106,
      UserAnimation = 107,
      PartSizer = 108,
      Mover = 109,
      Color = 110,
      BentMesh = 111,
      UserDiscreteAnimation = 113,
      PanelConstructor = 114,
      TrussConstructor = 115,
      BoxMeshGenerator = 116,
      ClipOn = 117,
      
      PathMarker = 180,
      TrainCarriage = 181,
      TrainController = 182,

      Transform = 200,
      MeshFilter = 201,
      MeshRenderer = 202,
      SkinnedMeshRenderer = 203,
      
      Light = 210,
      
      UnityAnimation = 211,
      
      RectTransform = 220,
      Canvas = 221,
      CanvasScaler = 222,
      GraphicRaycaster = 223,
      CanvasRenderer = 224,
      
      NoGraphicsImage = 225,
      
      Button = 226
    }

    public int gameObjectId;
    public TypeCode componentTypeCode;
    public DataObject data;

    /// <summary>
    /// The data comes from DataObject.Create, so its lists exist. A Component made with new or
    /// default has a data whose lists are null, and any Write or Read on it would throw
    /// NullReferenceException.
    /// </summary>
    public static Component Create(int gameObjectId, TypeCode componentTypeCode)
    {
      var outcome = new Component();
      outcome.gameObjectId = gameObjectId;
      outcome.componentTypeCode = componentTypeCode;
      outcome.data = DataObject.Create();
      return outcome;
    }
  }
}
