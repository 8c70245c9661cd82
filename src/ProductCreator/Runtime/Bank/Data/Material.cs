/*
 * Serializable material record holding an id, a name and the shader's name.
 */
using System;

namespace ProductCreator.Runtime.Bank.Data
{
  [Serializable]
  public struct Material
  {
    public int id;
    public string name;
    public string shaderName;
  }
}
