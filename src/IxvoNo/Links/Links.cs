/*
 * Serializable link types that wrap a single string id. The base exposes the id raw and through an
 * overridable display value, and LinkToProductOption sets it in its constructor and exposes it as
 * OptionId.
 */
using System;
using UnityEngine;

namespace IxvoNo.Links
{
    [Serializable]
    public abstract class BaseLink
    {
        [SerializeField]
        protected string id;

        public string RawId
        {
            get
            {
                return id;
            }
        }

        public virtual string DisplayValue
        {
            get
            {
                return id;
            }
        }
    }

    [Serializable]
    public class LinkToProductOption : BaseLink
    {
        public LinkToProductOption(string optionId)
        {
            id = optionId;
        }

        public string OptionId
        {
            get
            {
                return id;
            }
        }
    }
}
