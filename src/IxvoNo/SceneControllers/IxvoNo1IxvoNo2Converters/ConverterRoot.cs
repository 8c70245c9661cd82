/*
 * Runs every converter of one kind through reflection. The public entry point asks for methods
 * marked with IxvoNo2ToIxvoNo1Attribute. Transcode finds the matching static methods in this
 * assembly and calls each one with the same prefab reference.
 */
using System.Reflection;
using UnityEngine;
using Attribute = System.Attribute;
using Type = System.Type;
using Delegate = System.Delegate;
using AttributeUtil = ProductCreator.Runtime.Bank.AttributeUtil;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    /// <summary>
    /// Marker attribute for converter methods. It carries no data and is read only by the scan in
    /// Transcode.
    /// </summary>
    public class IxvoNo2ToIxvoNo1Attribute : Attribute { }

    public static class ConverterRoot
    {
        public static void TranscodeIxvoNo2ToIxvoNo1( ref GameObject prefab )
        {
            Transcode<IxvoNo2ToIxvoNo1Attribute>( ref prefab );
        }

        //---------------------------- Utility functions -------------------------//
        private static void Transcode<A>( ref GameObject prefab ) where A : Attribute
        {
            var executingAssembly = typeof( ConverterRoot ).Assembly;
            var types = executingAssembly.GetTypes();
            foreach( var type in types )
            {
                // Only static non-public methods are found, so a marked public method would be
                // skipped.
                var methods = type.GetMethods( BindingFlags.Static | BindingFlags.NonPublic );
                foreach( var method in methods )
                {
                    if( AttributeUtil.AttributeExists<A>( method ) )
                    {
                        // Creating the delegate throws if the marked method does not fit
                        // TranscodeDelegate. The order in which converters run follows reflection
                        // order.
                        var del = ( TranscodeDelegate ) Delegate.CreateDelegate( typeof( TranscodeDelegate ), method );
                        del( ref prefab );
                    }
                }
            }
        }
    }
}
