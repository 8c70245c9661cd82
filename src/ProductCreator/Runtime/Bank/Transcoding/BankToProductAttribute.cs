/*
 * Empty marker on static non-public methods that Root runs to turn bank data into objects.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using System;

namespace ProductCreator.Runtime.Bank.Transcoding
{
    public class BankToProductAttribute : Attribute
    {
    }
}
