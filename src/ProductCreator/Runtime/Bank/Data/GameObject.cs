/*
 * Serializable game object record: an id that components refer to, a name and an enabled flag.
 */
using System;

namespace ProductCreator.Runtime.Bank.Data
{
  [Serializable]
  public struct GameObject
  {
    public int id;
    public string name;
    public bool enabled;
  }
}
