/*
 * Clones a batch of ProductData records, giving each clone a new Guid and rewriting option values
 * that link to other products. The first pass copies each record and its option pairs and records
 * old-to-new ids, but only for ids that are non-empty and occur exactly once in the input. The
 * second pass rewrites option values through that table. Values are pipe-separated strings tagged
 * SmartClamp or ClipOn. Active links whose target is not in the table are cleared and their flags
 * set to "0", so connections to products outside the batch are dropped. All other values pass
 * through unchanged.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS.Products;
using IxvoNo.DTS;
using UnityEngine;

namespace IxvoNo.NodeSystem.Nodes.SC
{
    public static class ProductCloneUtility
    {
        const string SmartClampMarker = "SmartClamp";
        const string ClipOnMarker = "ClipOn";

        /// <summary>
        /// Default field values by index, used to pad short SmartClamp strings. Its 15 entries also
        /// cap the accepted field count; entry 0 is the marker itself.
        /// </summary>
        static readonly string[] SmartClampDefaults = { SmartClampMarker, "1", "EGF", "EGF", "0", "0", "Front", string.Empty, string.Empty, "0", "0.5", string.Empty, string.Empty, "ClampOnly", "0" };
        const string FalseValue = "0";
        const string TrueValue = "1";

        public static ProductData CloneProduct(ProductData source)
        {
            List<ProductData> clonedProducts = CloneProducts(new[] { source });
            return clonedProducts.Count > 0 ? clonedProducts[0] : new ProductData();
        }

        public static List<ProductData> CloneProducts(IEnumerable<ProductData> sourceProducts)
        {
            // A null input yields an empty result.
            List<ProductData> sources = sourceProducts != null ? new List<ProductData>(sourceProducts) : new List<ProductData>();
            List<ProductData> clones = new List<ProductData>(sources.Count);
            Dictionary<string, int> sourceIdCounts = CountSourceIds(sources);
            Dictionary<string, string> idRemap = new Dictionary<string, string>(StringComparer.Ordinal);

            for (int i = 0; i < sources.Count; i++)
            {
                ProductData source = sources[i];
                ProductData clone = CopyProductData(source);
                Guid sourceId = source.id;
                Guid cloneId = Guid.NewGuid();
                clone.id = cloneId;

                string sourceIdString = sourceId.ToString();
                // Ids shared by several sources are left out of the remap, so links to them cannot
                // be resolved and get disconnected. An empty id is never mapped.
                if (sourceId != Guid.Empty &&
                    sourceIdCounts.TryGetValue(sourceIdString, out int sourceCount) &&
                    sourceCount == 1)
                {
                    idRemap[sourceIdString] = cloneId.ToString();
                }

                clones.Add(clone);
            }

            // Remapping waits until every clone has its id, so a link can point to a product later
            // in the batch.
            for (int i = 0; i < clones.Count; i++)
            {
                ProductData clone = clones[i];
                clone.options = RemapOptionLinks(clone.options, idRemap);
                clones[i] = clone;
            }

            return clones;
        }

        static Dictionary<string, int> CountSourceIds(List<ProductData> sources)
        {
            Dictionary<string, int> sourceIdCounts = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int i = 0; i < sources.Count; i++)
            {
                Guid sourceId = sources[i].id;
                if (sourceId == Guid.Empty)
                    continue;

                string sourceIdString = sourceId.ToString();
                sourceIdCounts.TryGetValue(sourceIdString, out int count);
                sourceIdCounts[sourceIdString] = count + 1;
            }

            return sourceIdCounts;
        }

        static ProductData CopyProductData(ProductData source)
        {
            // The pair list is copied so that the in-place rewrite in RemapOptionLinks changes the
            // clone's list rather than the source's.
            source.options = CopyOptions(source.options);
            return source;
        }

        static KeyValuePairs CopyOptions(KeyValuePairs source)
        {
            if (source.values == null)
                return source;

            KeyValuePairs copy = KeyValuePairs.Empty;
            for (int i = 0; i < source.values.Count; i++)
            {
                KeyValuePairs.Pair pair = source.values[i];
                copy.values.Add(new KeyValuePairs.Pair(pair.key, pair.value));
            }

            return copy;
        }

        static KeyValuePairs RemapOptionLinks(KeyValuePairs options, Dictionary<string, string> idRemap)
        {
            if (options.values == null)
                return options;

            for (int i = 0; i < options.values.Count; i++)
            {
                KeyValuePairs.Pair pair = options.values[i];
                pair.value = RemapOptionValue(pair.value, idRemap);
                // The rewritten pair is stored back at the same index.
                options.values[i] = pair;
            }

            return options;
        }

        static string RemapOptionValue(string value, Dictionary<string, string> idRemap)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // The marker must be followed by '|'; a bare marker or any other prefix is returned
            // unchanged.
            if (value.StartsWith(SmartClampMarker + "|", StringComparison.Ordinal))
                return RemapSmartClampValue(value, idRemap);

            if (value.StartsWith(ClipOnMarker + "|", StringComparison.Ordinal))
                return RemapClipOnValue(value, idRemap);

            return value;
        }

        static string RemapSmartClampValue(string value, Dictionary<string, string> idRemap)
        {
            List<string> parts = new List<string>(value.Split('|'));
            // Only strings with 6 to 15 fields are rewritten. Fields used here: 5 is the
            // roof-active flag, 7 the linked wall id, 8 the roof id and 9 the wall-connected flag.
            if (parts.Count < 6 || parts.Count > SmartClampDefaults.Length || parts[0] != SmartClampMarker)
                return value;

            bool wallConnected = IsSmartClampWallConnected(parts);

            string linkedWallId = GetPart(parts, 7);
            if (wallConnected)
            {
                // A connected wall whose id has no clone disconnects the wall, which also clears
                // the roof, and returns at once. For example, ten fields with field 9 "1" and
                // field 7 naming a product outside the batch end with fields 5 and 9 set to "0"
                // and fields 7 and 8 empty.
                if (string.IsNullOrEmpty(linkedWallId) || !idRemap.TryGetValue(linkedWallId, out string remappedWallId))
                {
                    DisconnectSmartClampWall(parts);
                    return string.Join("|", parts);
                }

                EnsureSmartClampPartCount(parts, 10);
                parts[7] = remappedWallId;
            }
            else if (!string.IsNullOrEmpty(linkedWallId) && idRemap.TryGetValue(linkedWallId, out string remappedInactiveWallId))
            {
                parts[7] = remappedInactiveWallId;
            }

            bool roofActive = GetPart(parts, 5) == TrueValue;
            string roofId = GetPart(parts, 8);
            if (roofActive)
            {
                if (string.IsNullOrEmpty(roofId) || !idRemap.TryGetValue(roofId, out string remappedRoofId))
                {
                    DisconnectSmartClampRoof(parts);
                    return string.Join("|", parts);
                }

                EnsureSmartClampPartCount(parts, 9);
                parts[8] = remappedRoofId;
            }
            else
            {
                // An inactive roof still pads the string to at least nine fields and clears the
                // roof id. For example, a six-field string with field 5 "0" gains fields 6 to 8
                // from SmartClampDefaults and leaves with field 8 empty.
                DisconnectSmartClampRoof(parts);
            }

            return string.Join("|", parts);
        }

        static bool IsSmartClampWallConnected(List<string> parts)
        {
            // With ten or more fields, the explicit flag at 9 decides. A shorter string counts as
            // connected when field 1 is "1" and field 7, if present, holds an id. A seven-field
            // string with field 1 "1" is therefore connected but has no wall id, so it gets
            // disconnected.
            if (parts.Count >= 10)
                return parts[9] == TrueValue;

            return GetPart(parts, 1) == TrueValue && (parts.Count < 8 || !string.IsNullOrEmpty(GetPart(parts, 7)));
        }

        static void DisconnectSmartClampWall(List<string> parts)
        {
            EnsureSmartClampPartCount(parts, 10);
            parts[5] = FalseValue;
            parts[7] = string.Empty;
            parts[8] = string.Empty;
            parts[9] = FalseValue;
            // Fields 11 and 12 are cleared only when the string already has them, because padding
            // stops at ten.
            if (parts.Count >= 12)
                parts[11] = string.Empty;
            if (parts.Count >= 13)
                parts[12] = string.Empty;
        }

        static void DisconnectSmartClampRoof(List<string> parts)
        {
            EnsureSmartClampPartCount(parts, 9);
            parts[5] = FalseValue;
            parts[8] = string.Empty;
            if (parts.Count >= 13)
                parts[12] = string.Empty;
        }

        static void EnsureSmartClampPartCount(List<string> parts, int count)
        {
            while (parts.Count < count)
            {
                // Appends the default for the next index. Callers ask for at most ten fields,
                // which stays inside the 15 defaults.
                parts.Add(SmartClampDefaults[parts.Count]);
            }
        }

        static string RemapClipOnValue(string value, Dictionary<string, string> idRemap)
        {
            List<string> parts = new List<string>(value.Split('|'));
            // Only 5 to 7 fields are accepted. Field 6 holds the target id, and field 5 is reset
            // together with it.
            if ((parts.Count != 5 && parts.Count != 6 && parts.Count != 7) || parts[0] != ClipOnMarker)
                return value;

            string targetId = GetPart(parts, 6);
            if (!string.IsNullOrEmpty(targetId) && idRemap.TryGetValue(targetId, out string remappedTargetId))
            {
                parts[6] = remappedTargetId;
                return string.Join("|", parts);
            }

            // A missing, unknown or duplicated target clears the link. A five-field string gains a
            // sixth field "0"; a seven-field string gets field 5 set to "0" and field 6 emptied.
            ClearClipOnStuckTarget(parts);
            return string.Join("|", parts);
        }

        static void ClearClipOnStuckTarget(List<string> parts)
        {
            while (parts.Count < 6)
                parts.Add(FalseValue);

            parts[5] = FalseValue;
            if (parts.Count >= 7)
                parts[6] = string.Empty;
        }

        static string GetPart(List<string> parts, int index)
        {
            // Out-of-range reads return empty, so a short string reads as having no id and no true
            // flag there.
            if (index < 0 || index >= parts.Count)
                return string.Empty;

            return parts[index];
        }
    }
}
