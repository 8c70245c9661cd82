/*
 * Converts a document revision and its placed products to and from a JSON string using SimpleJSON.
 * Writing always tags the output as version 2 and stores ids in Guid string form. Reading picks a
 * Guid parser from that version tag and hands the same parser to each product, so the whole
 * document is read with one id format. Vectors and floats go through the shared Serializator
 * helpers as strings, and reading falls back to fixed defaults when they fail to parse. While
 * reading, a product id that repeats an earlier one is replaced, so every product in the result
 * has a distinct id.
 */
using System;

using SimpleJSON;

using UnityEngine;

using IxvoNo.DTS;
using IxvoNo.DTS.Products;

using IxvoNo.Common;

namespace IxvoNo.API
{
    using Helpers = IxvoNo.Helpers.Serializator;

    public static class DocumentRevisionSerializator
    {
        #region CONSTS
        private const string
            // - RevisionData
            r_version = "version",

            r_parentRevisionId = "ParentRevisionID",
            r_saveTime = "SaveTimeStampUTC",
            r_name = "Name",
            r_desc = "Description",
            r_measurementUnitId = "MeasurementUnitID",
            r_dimensions = "Dimensions",
            r_floorEnabled = "FloorEnabled",
            r_skyboxBrightness = "SkyboxBrightness",
            r_previewImageId = "PreviewImageID",
            r_floorArtboardInfo = "FloorArtboardInfo",
            r_floorMaterial = "FloorMaterial",
            r_products = "ProductsArrangement",

            // - ProductData
            p_id = "ID",
            p_baseProductId = "BaseProductID",
            p_position = "Position",
            p_rotation = "Rotation",
            p_groupId = "GroupID",
            p_options = "ProductOptionValues";
        #endregion CONSTS

        #region API
        public static string ToJson(RevisionData input)
        {
            JSONClass _root = new JSONClass();

            // Version 2 tells ToRevisionData that ids are plain Guid strings, which is what every
            // ToString call below produces.
            _root[r_version].AsInt = 2;

            if (input.hasParentRevision)
            {
                _root[r_parentRevisionId] = input.parentRevisionId.ToString();
            }

            // Seconds since the Unix epoch become a universal sortable string, e.g. 0 gives
            // "1970-01-01 00:00:00Z"; reading parses it back to the same whole seconds.
            _root[r_saveTime] = (DateTimeOffset.FromUnixTimeSeconds(input.saveTimeStampUTC)).DateTime.ToString("u");
            _root[r_name] = input.name;
            _root[r_desc] = input.description;
            _root[r_measurementUnitId] = input.measurementUnitId.ToString();
            _root[r_dimensions] = Helpers.Vector3ToString(input.dimensions);
            _root[r_floorEnabled].AsBool = input.floorEnabled;
            _root[r_skyboxBrightness] = Helpers.FloatToString(input.skyboxBrightness);
            _root[r_previewImageId] = input.previewImageId.ToString();
            _root[r_floorArtboardInfo] = input.floorArtboardInfo;
            _root[r_floorMaterial] = input.floorMaterial;

            for (int i = 0; i < input.products.Length; i++)
            {
                // Index -1 on a SimpleJSON node appends, creating the ProductsArrangement array
                // when the first product is added.
                _root[r_products][-1] = (ToJson(input.products[i]));
            }

            return _root.ToString();
        }

        public static RevisionData ToRevisionData(string input)
        {
            JSONNode _root = JSON.Parse(input);

            // Documents without a version key are treated as version 1.
            int version = _root[r_version] == null ? 1 : _root[r_version].AsInt;

            Func<string, Guid> guidParser;
            // Only version 2 uses the Guid string constructor; every other version, including any
            // higher number, is read as base64-encoded ids.
            switch (version)
            {
                case 2:
                    {
                        guidParser = (s) => { return new Guid(s); };
                        break;
                    }

                default:
                    {
                        guidParser = (s) => { return Helpers.GuidHelper.FromBase64String(s); };
                        break;
                    }
            }

            var products_jsonBatch = _root[r_products].AsArray;
            ProductData[] products = new ProductData[products_jsonBatch.Count];
            for (int i = 0; i < products.Length; i++)
            {
                products[i] = ToProductData(products_jsonBatch[i], guidParser);

                // Each product is checked against all earlier ones; the first occurrence keeps its
                // id and a later repeat gets a new random one, e.g. ids A, B, A become A, B and a
                // fresh Guid.
                for (int j = 0; j < i; j++)
                {
                    if (products[j].id == products[i].id)
                    {
                        products[i].id = Guid.NewGuid();
                        break;
                    }
                }
            }

            // A missing key and an explicit JSON null both mean no parent, and the parent id is
            // then left as a default Guid.
            bool hasParentRevision = !(_root[r_parentRevisionId] == null || _root[r_parentRevisionId].IsNull);
            Vector3 _v = default(Vector3);
            // Dimensions that fail to parse fall back to 5 on every axis, and skybox brightness
            // that fails to parse falls back to 1.
            return new RevisionData
            {
                hasParentRevision = hasParentRevision,
                parentRevisionId = hasParentRevision ? guidParser(_root[r_parentRevisionId]) : new Guid(),
                saveTimeStampUTC = new DateTimeOffset(DateTime.Parse(_root[r_saveTime])).ToUnixTimeSeconds(),
                name = _root[r_name].Value,
                description = _root[r_desc].Value,
                measurementUnitId = guidParser(_root[r_measurementUnitId].Value),
                dimensions = Helpers.TryStringToVector3(_root[r_dimensions], out _v) ? _v : Vector3.one * 5f,
                floorEnabled = _root[r_floorEnabled].AsBool,
                skyboxBrightness = Helpers.TryStringToFloat(_root[r_skyboxBrightness], out float _f) ? _f : 1f,
                previewImageId = guidParser(_root[r_previewImageId].Value),
                floorArtboardInfo = _root[r_floorArtboardInfo].Value,
                floorMaterial = _root[r_floorMaterial].Value,
                products = products
            };
        }
        #endregion API

        #region PRODUCTS_SERIALIZATION
        /// <summary>
        /// Options become a JSON object keyed by option key, so a repeated key keeps only its last
        /// value.
        /// </summary>
        private static JSONClass ToJson(ProductData input)
        {
            var options = new JSONClass();
            foreach (var optionPair in input.options.values)
            {
                options[optionPair.key] = optionPair.value;
            }

            var pd = new JSONClass();
            pd[p_id] = input.id.ToString();
            pd[p_baseProductId] = input.baseProductId.ToString();
            pd[p_position] = Helpers.Vector3ToString(input.position);
            pd[p_rotation] = Helpers.FloatToString(input.rotation);
            pd[p_groupId].AsInt = input.groupId;

            pd[p_options] = options;

            return pd;
        }

        /// <summary>
        /// Takes the parser chosen from the document version, so product ids are read in the same
        /// format as the revision's own ids; a position that fails to parse becomes the origin, and
        /// a rotation that fails becomes 0.
        /// </summary>
        private static ProductData ToProductData(JSONNode input, Func<string, Guid> guidParser)
        {
            var options = KeyValuePairs.Empty;
            Vector3 v = default(Vector3);
            foreach (var item in input[p_options].AsObject)
            {
                options.Set(item.Key, item.Value.Value);
            }

            return new ProductData
            {
                id = guidParser(input[p_id].Value),
                baseProductId = guidParser(input[p_baseProductId].Value),
                position = Helpers.TryStringToVector3(input[p_position], out v) ? v : Vector3.zero,
                rotation = Helpers.TryStringToFloat(input[p_rotation], out var f) ? f : 0f,
                groupId = input[p_groupId].AsInt,
                options = options,
            };
        }
        #endregion PRODUCTS_SERIALIZATION
    }
}
