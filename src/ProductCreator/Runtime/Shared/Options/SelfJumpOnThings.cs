/*
 * Option that holds two flags: a default value and isUserOption.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class SelfJumpOnThings : ProductOptionBase
    {
        public bool defaultValue;
        public bool isUserOption;
    }
}
