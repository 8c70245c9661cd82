/*
 * Empty marker on static non-public methods that Root runs to turn live objects into bank data.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using System;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding
{
    public class ProductToBankAttribute : Attribute
    {
    }
}
