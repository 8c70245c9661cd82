/*
 * Typed DataObject key: the name selects the entry, and T selects which overload applies.
 */
namespace ProductCreator.Runtime.Bank.Data
{
  class ParameterDescriptor<T>
  {
    private readonly string name;

    internal string Name => name;

    internal ParameterDescriptor(string name)
    {
      this.name = name;
    }
  }
}
