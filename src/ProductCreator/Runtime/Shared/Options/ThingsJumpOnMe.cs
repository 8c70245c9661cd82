/*
 * Option that holds two flags: a default value and isUserOption.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class ThingsJumpOnMe : ProductOptionBase
    {
        public bool defaultValue;
        public bool isUserOption;
    }
}
