/*
 * Tags a class with a connection state it is allowed in; several may be stacked, and subclasses do
 * not inherit them.
 */
using System;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class AllowInStateAttribute : Attribute
    {
        public readonly ConnectionState state;

        public AllowInStateAttribute(ConnectionState state)
        {
            this.state = state;
        }
    }
}
