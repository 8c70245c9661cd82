/*
 * Plain serializable record of an animation clip: each curve binds one property, located by
 * relative path and binding type, to keyframes that hold time, value, tangents and weights.
 */
using System;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Data
{
  [Serializable]
  public struct AnimationClip
  {
    public int id;
    public string name;
    public Curve[] curves;
    
    /// <summary>
    /// These byte values are what gets stored, so renumbering a member changes how existing data
    /// reads back.
    /// </summary>
    [Serializable]
    public enum CurveBindingType : byte
    {
      Transform = 10,
      RectTransform = 11,
      GameObject = 20
    }
    
    [Serializable]
    public struct Key
    {
      public float time;
      public float value;
      
      public float inTangent;
      public float outTangent;
      
      public float inWeight;
      public float outWeight;
    }

    [Serializable]
    public struct Curve
    {
      public string relativePath;
      public string propertyName;
      public CurveBindingType bindingType;
      public Key[] keys;
    }
  }
}
