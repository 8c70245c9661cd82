/*
 * Answers whether a type may be used in a given connection state, based on the
 * AllowInStateAttribute entries declared on that type. IsAllowed builds the type's state list on
 * first use and caches it in a static dictionary, so later checks are a single lookup. A type with
 * no such attributes is allowed in no state.
 */
using System;
using System.Collections.Generic;
using IxvoNo.API;
using IxvoNo.Common;
using IxvoNo.DTS.Enums;

namespace IxvoNo.ServerConnector
{
    public static class StateChecker
    {
        #region Nested types and enums

        #endregion

        #region Public data and properties

        #endregion

        #region Public methods

        public static bool IsAllowed(Type type, ConnectionState state)
        {
            if (!allowedStates.ContainsKey(type))
                allowedStates.Add(type, new List<ConnectionState>(CollectAllowedStates(type)));
            return allowedStates[type].Contains(state);
        }

        #endregion

        #region Non-public data and properties

        private static Dictionary<Type, List<ConnectionState>> allowedStates = new Dictionary<Type, List<ConnectionState>>();
        #endregion

        #region Non-public methods

        private static IEnumerable<ConnectionState> CollectAllowedStates(Type type)
        {
            foreach (AllowInStateAttribute allowInStateAttribute in AttributeUtil.GetAttributesOfType<AllowInStateAttribute>(type))
                yield return allowInStateAttribute.state;
        }

        #endregion
    }
}
