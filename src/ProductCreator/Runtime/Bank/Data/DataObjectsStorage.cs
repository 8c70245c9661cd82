/*
 * Keeps DataObject arrays under random four-digit ids in a serializable list. SaveArray stores an
 * array and returns a fresh id, and LoadArray finds the array again by linear search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Data
{
  [Serializable]
  public class DataObjectsStorage
  {
    [Serializable]
    private struct DataArrayWithId
    {
      public int id;
      public DataObject[] array;
    }

    [SerializeField] private List<DataArrayWithId> dataArrays = new List<DataArrayWithId>();
    private static readonly DataObject[] emptyDataArray = new DataObject[0];

    public int SaveArray(DataObject[] array)
    {
      var container = new DataArrayWithId
      {
        id = GenerateNewId(),
        array = array
      };
      dataArrays.Add(container);
      return container.id;
    }

    public DataObject[] LoadArray(int arrayId)
    {
      // An unknown id gives a shared static zero-length array instead of null.
      if (TryGetById(arrayId, out var array) == false)
      {
        return emptyDataArray;
      }
      return array;
    }

    private bool TryGetById(int arrayId, out DataObject[] array)
    {
      foreach (var dataArrayWithId in dataArrays)
      {
        if (dataArrayWithId.id == arrayId)
        {
          array = dataArrayWithId.array;
          return true;
        }
      }

      array = null;
      return false;
    }

    private int GenerateNewId()
    {
      int id;
      // Random.Range with int bounds excludes the maximum, so ids lie in 1000–9999. The loop
      // redraws until no stored array already has the id.
      do
      {
        id = UnityEngine.Random.Range(1000, 10000);
      } while (TryGetById(id, out _));

      return id;
    }
  }
}
