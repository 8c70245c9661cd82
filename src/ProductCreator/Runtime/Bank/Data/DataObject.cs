/*
 * Property bag for component settings that Unity can serialize. Each supported value type has its
 * own list of name/value pairs. Values go in through typed Write overloads and come back through
 * matching Read overloads, both keyed by a ParameterDescriptor's Name. Unity's serializer can
 * store these lists, while it does not store dictionaries. A name may appear once per type, but
 * the same name may be used in two lists, e.g. an int and a float both called "size". An instance
 * must come from Create, because a default one has null lists.
 */
using System;
using System.Collections.Generic;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Data
{
  [Serializable]
  public struct DataObject
  {
    /// <summary>
    /// The lists are private but marked SerializeField, so Unity persists them while callers go
    /// through Write and Read only; each list is null until Create assigns it.
    /// </summary>
    [SerializeField]
    private List<NamedInt> ints;
    
    [SerializeField]
    private List<NamedBool> booleans;
    
    [SerializeField]
    private List<NamedFloat> floats;
    
    [SerializeField]
    private List<NamedVector2> vector2s;
    
    [SerializeField]
    private List<NamedVector3> vector3s;
    
    [SerializeField]
    private List<NamedVector4> vector4s;
    
    [SerializeField]
    private List<NamedColor> colors;
    
    [SerializeField]
    private List<NamedString> strings;
    
    [SerializeField]
    private List<NamedGuid> guids;
    
    [SerializeField]
    private List<NamedIntArray> intArrays;
    
    [SerializeField]
    private List<NamedColorArray> colorArrays;

    /// <summary>
    /// Each Named struct pairs a descriptor name with one value; the structs differ only in the
    /// value type.
    /// </summary>
    [Serializable]
    struct NamedInt
    {
      public string name;
      public int value;
    }
    
    [Serializable]
    struct NamedBool
    {
      public string name;
      public bool value;
    }
    
    [Serializable]
    struct NamedFloat
    {
      public string name;
      public float value;
    }
    
    [Serializable]
    struct NamedVector2
    {
      public string name;
      public Vector2 value;
    }
    
    [Serializable]
    struct NamedVector3
    {
      public string name;
      public Vector3 value;
    }
    
    [Serializable]
    struct NamedVector4
    {
      public string name;
      public Vector4 value;
    }
    
    [Serializable]
    struct NamedColor
    {
      public string name;
      public UnityEngine.Color value;
    }
    
    [Serializable]
    struct NamedString
    {
      public string name;
      public string value;
    }
    
    [Serializable]
    struct NamedGuid
    {
      public string name;
      public SerializableGuid value;
    }
    
    [Serializable]
    struct NamedIntArray
    {
      public string name;
      public Int32[] value;
    }
    
    [Serializable]
    struct NamedColorArray
    {
      public string name;
      public UnityEngine.Color[] value;
    }

    /// <summary>
    /// Create fills all eleven lists with empty instances. It must run before any Write or Read,
    /// since those call members on the lists.
    /// </summary>
    public static DataObject Create()
    {
      var outcome = new DataObject();
      outcome.ints = new List<NamedInt>();
      outcome.booleans = new List<NamedBool>();
      outcome.floats = new List<NamedFloat>();
      outcome.vector2s = new List<NamedVector2>();
      outcome.vector3s = new List<NamedVector3>();
      outcome.vector4s = new List<NamedVector4>();
      outcome.colors = new List<NamedColor>();
      outcome.strings = new List<NamedString>();
      outcome.guids = new List<NamedGuid>();
      outcome.intArrays = new List<NamedIntArray>();
      outcome.colorArrays = new List<NamedColorArray>();
      return outcome;
    }

    /// <summary>
    /// Write appends a new pair and returns this. Because DataObject is a struct, the returned
    /// value is a copy, but the copy shares the same list objects, so the new entry is seen through
    /// the original and the copy alike. Names are compared with string ==, which is ordinal and
    /// case sensitive, so "Size" and "size" are distinct.
    /// </summary>
    internal DataObject Write(ParameterDescriptor<int> descriptor, int value)
    {
      // Rejecting a repeated name keeps Read unambiguous: a second write of "thumbnail_id" throws
      // InvalidOperationException and leaves the list unchanged instead of replacing the first
      // value.
      if (ints.Exists(x => x.name == descriptor.Name))
      {
        throw new InvalidOperationException($"duplicate value detected: {descriptor.Name}");
      }
      ints.Add(new NamedInt { name = descriptor.Name, value = value });
      return this;
    }

    /// <summary>
    /// Read scans linearly and returns the first pair whose name matches. A missing name yields the
    /// type's fallback, here 0, so an absent value and a stored zero look the same to callers.
    /// </summary>
    internal int Read(ParameterDescriptor<int> descriptor)
    {
      foreach (var named in ints)
      {
        if (named.name == descriptor.Name)
        {
          return named.value;
        }
      }
      return 0;
    }
    
    /// <summary>
    /// Same duplicate rule and shared-list behaviour as the int overload; each type checks only its
    /// own list.
    /// </summary>
    internal DataObject Write(ParameterDescriptor<bool> descriptor, bool value)
    {
      if (booleans.Exists(x => x.name == descriptor.Name))
      {
        throw new InvalidOperationException($"duplicate value detected: {descriptor.Name}");
      }
      booleans.Add(new NamedBool { name = descriptor.Name, value = value });
      return this;
    }

    /// <summary>
    /// The fallback is false, so it cannot be told apart from a stored false.
    /// </summary>
    internal bool Read(ParameterDescriptor<bool> descriptor)
    {
      foreach (var named in booleans)
      {
        if (named.name == descriptor.Name)
        {
          return named.value;
        }
      }
      return false;
    }
    
    internal DataObject Write(ParameterDescriptor<float> descriptor, float value)
    {
      if (floats.Exists(x => x.name == descriptor.Name))
      {
        throw new InvalidOperationException($"duplicate value detected: {descriptor.Name}");
      }
      floats.Add(new NamedFloat { name = descriptor.Name, value = value });
      return this;
    }

    internal float Read(ParameterDescriptor<float> descriptor)
    {
      foreach (var named in floats)
      {
        if (named.name == descriptor.Name)
        {
          return named.value;
        }
      }
      return 0.0f;
    }
    
    internal DataObject Write(ParameterDescriptor<Vector2> descriptor, Vector2 value)
    {
      if (vector2s.Exists(x => x.name == descriptor.Name))
      {
        throw new InvalidOperationException($"duplicate value detected: {descriptor.Name}");
      }
      vector2s.Add(new NamedVector2 { name = descriptor.Name, value = value });
      return this;
    }

    /// <summary>
    /// Vector reads fall back to the zero vector of their size.
    /// </summary>
    internal Vector2 Read(ParameterDescriptor<Vector2> descriptor)
    {
      foreach (var named in vector2s)
      {
        if (named.name == descriptor.Name)
        {
          return named.value;
        }
      }
      return Vector2.zero;
    }
    
    internal DataObject Write(ParameterDescriptor<Vector3> descriptor, Vector3 value)
    {
      if (vector3s.Exists(x => x.name == descriptor.Name))
      {
        throw new InvalidOperationException($"duplicate value detected: {descriptor.Name}");
      }
      vector3s.Add(new NamedVector3 { name = descriptor.Name, value = value });
      return this;
    }

    internal Vector3 Read(ParameterDescriptor<Vector3> descriptor)
    {
      foreach (var named in vector3s)
      {
        if (named.name == descriptor.Name)
        {
          return named.value;
        }
      }
      return Vector3.zero;
    }
    
    internal DataObject Write(ParameterDescriptor<Vector4> descriptor, Vector4 value)
    {
      if (vector4s.Exists(x => x.name == descriptor.Name))
      {
        throw new InvalidOperationException($"duplicate value detected: {descriptor.Name}");
      }
      vector4s.Add(new NamedVector4 { name = descriptor.Name, value = value });
      return this;
    }

    internal Vector4 Read(ParameterDescriptor<Vector4> descriptor)
    {
      foreach (var named in vector4s)
      {
        if (named.name == descriptor.Name)
        {
          return named.value;
        }
      }
      return Vector4.zero;
    }
    
    internal DataObject Write(ParameterDescriptor<UnityEngine.Color> descriptor, UnityEngine.Color value)
    {
      if (colors.Exists(x => x.name == descriptor.Name))
      {
        throw new InvalidOperationException($"duplicate value detected: {descriptor.Name}");
      }
      colors.Add(new NamedColor { name = descriptor.Name, value = value });
      return this;
    }

    /// <summary>
    /// Unlike the numeric reads, a missing color yields white (1, 1, 1, 1), not transparent black.
    /// </summary>
    internal UnityEngine.Color Read(ParameterDescriptor<UnityEngine.Color> descriptor)
    {
      foreach (var named in colors)
      {
        if (named.name == descriptor.Name)
        {
          return named.value;
        }
      }
      return UnityEngine.Color.white;
    }
    
    internal DataObject Write(ParameterDescriptor<string> descriptor, string value)
    {
      if (strings.Exists(x => x.name == descriptor.Name))
      {
        throw new InvalidOperationException($"duplicate value detected: {descriptor.Name}");
      }
      strings.Add(new NamedString { name = descriptor.Name, value = value });
      return this;
    }

    /// <summary>
    /// A missing name gives string.Empty, while a stored null comes back as null, so the two cases
    /// differ.
    /// </summary>
    internal string Read(ParameterDescriptor<string> descriptor)
    {
      foreach (var named in strings)
      {
        if (named.name == descriptor.Name)
        {
          return named.value;
        }
      }
      return string.Empty;
    }
    
    internal DataObject Write(ParameterDescriptor<SerializableGuid> descriptor, SerializableGuid value)
    {
      if (guids.Exists(x => x.name == descriptor.Name))
      {
        throw new InvalidOperationException($"duplicate value detected: {descriptor.Name}");
      }
      guids.Add(new NamedGuid { name = descriptor.Name, value = value });
      return this;
    }

    /// <summary>
    /// A missing name yields Guid.Empty, converted to SerializableGuid by the conversion this
    /// return statement relies on.
    /// </summary>
    internal SerializableGuid Read(ParameterDescriptor<SerializableGuid> descriptor)
    {
      foreach (var named in guids)
      {
        if (named.name == descriptor.Name)
        {
          return named.value;
        }
      }
      return Guid.Empty;
    }
    
    /// <summary>
    /// The array is stored by reference, so later changes to the caller's array show up in what
    /// Read returns.
    /// </summary>
    internal DataObject Write(ParameterDescriptor<int[]> descriptor, Int32[] value)
    {
      if (intArrays.Exists(x => x.name == descriptor.Name))
      {
        throw new InvalidOperationException($"duplicate value detected: {descriptor.Name}");
      }
      intArrays.Add(new NamedIntArray { name = descriptor.Name, value = value });
      return this;
    }

    /// <summary>
    /// Returns the stored array itself, not a copy; a missing name gives a fresh zero-length array
    /// on each call.
    /// </summary>
    internal Int32[] Read(ParameterDescriptor<int[]> descriptor)
    {
      foreach (var named in intArrays)
      {
        if (named.name == descriptor.Name)
        {
          return named.value;
        }
      }
      return new Int32[0];
    }
    
    internal DataObject Write(ParameterDescriptor<UnityEngine.Color[]> descriptor, UnityEngine.Color[] value)
    {
      if (colorArrays.Exists(x => x.name == descriptor.Name))
      {
        throw new InvalidOperationException($"duplicate value detected: {descriptor.Name}");
      }
      colorArrays.Add(new NamedColorArray { name = descriptor.Name, value = value });
      return this;
    }

    /// <summary>
    /// Same rule as the int array read: the stored array itself, or a new empty one when the name
    /// is absent.
    /// </summary>
    internal UnityEngine.Color[] Read(ParameterDescriptor<UnityEngine.Color[]> descriptor)
    {
      foreach (var named in colorArrays)
      {
        if (named.name == descriptor.Name)
        {
          return named.value;
        }
      }
      return new UnityEngine.Color[0];
    }
  }
}
