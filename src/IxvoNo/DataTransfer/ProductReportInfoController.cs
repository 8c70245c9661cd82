/*
 * Exports the team's catalogue of products and product options to a user CSV file, and imports an
 * edited CSV back into the saved summary report. For export, the code builds the list of all known
 * parts from active categories, the product list and each product's prefab options, and merges the
 * saved report rows over it. It then writes one row per part in the column order of CSVColumn. For
 * import, it loads a file and asks the user to confirm in a units dialog, then parses the rows
 * into part configs. It drops duplicates and unknown products before saving the result as the new
 * report parts list.
 */
using ProductCreator.Runtime.Shared.Options;
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;

namespace IxvoNo.DataTransfer
{
    using System.Linq;
    using Common.Serialization;
    using DTS;
    using DTS.Enums;
    using Helpers;
    using Root;
    using RootInterfaces;
    using UI;
    using UI.Common;
    using UnityEngine;

    public class ProductReportInfoController : IProductReportInfoController
    {
        /// <summary>
        /// Resolves once the merged list has been written to the user file and rejects if either
        /// source fetch, or the save, fails. Both sources are fetched in parallel and captured into
        /// the two locals below. Saved report rows override matching known parts, so user edits
        /// survive a re-export.
        /// </summary>
        public IPromise SaveAllAvailableProductsToCSV()
        {
            Deferred deferred = new Deferred();
            List<SummaryReportPartsList.PartConfig> allKnownParts = null;
            List<SummaryReportPartsList.PartConfig> partsWithReportData = null;

            Deferred.All(GetAllKnownParts().Done(parts => allKnownParts = parts),
                    Root.Profile.SummaryReport.GetPartsList().Done(partsList => partsWithReportData = partsList.parts))
                .Done(() =>
                {
                    // Known parts are deduplicated first, then every saved report row replaces its
                    // match, so the saved values win over the generated defaults.
                    List<SummaryReportPartsList.PartConfig> replaceWith = ReplaceExisting(allKnownParts, partsWithReportData);
                    string data = BelnoMex.Common.Serialization.CSVUtil.ToCSV(ExportReportInfoDataToCSV(replaceWith));
                    // The file is saved as "products" with a "csv" extension, and the outer
                    // deferred mirrors the outcome of this save.
                    Root.FileSystemIO.SaveUserFile(data, "products", "csv")
                        .Done(() => { deferred.Resolve(); }).Fail(ex => deferred.Reject(ex));
                })
                .Fail(ex => deferred.Reject(ex));

            return deferred;
        }

        /// <summary>
        /// Every failure path logs with LocalizationKey.K3 and shows an error popup before
        /// rejecting, except a cancelled dialog, which rejects silently. Success shows a popup with
        /// the file name and only resolves after the filtered list has been saved to the profile.
        /// </summary>
        public IPromise LoadProductsReportInfoFromCSV(SummaryReportSettings.Coverage settingsCoverage)
        {
            Deferred deferred = new Deferred();

            Root.FileSystemIO.LoadUserFile(new[] { "csv" })
                .Done(file =>
                    Core_old.GetUIRoot()
                        .ShowProductsReportInfoMeasurementUnitsEditorDialog(settingsCoverage, file.FileName)
                        .Done(dialogResult =>
                        {
                            // The CSV is parsed only after the user confirms the dialog, so a
                            // cancel never reads the file body.
                            if (dialogResult == DialogOKCancelResults.OK)
                            {
                                // CSVColumn has twelve members, so totalCSVColumns is 12 here. It
                                // is also passed as the expected column count to the parser.
                                int totalCSVColumns = Enum.GetValues(typeof(CSVColumn)).Length;
                                IEnumerable<string[]> csvData =
                                    BelnoMex.Common.Serialization.CSVUtil.FromCSV(file.BodyAsText, true,
                                        (uint) totalCSVColumns);

                                // A single bad row makes this return false, and the whole import
                                // is then abandoned. The partially filled list is discarded rather
                                // than saved.
                                if (TryImportReportInfoDataFromCSV(csvData, totalCSVColumns,
                                    out List<SummaryReportPartsList.PartConfig> replacementPartInfo))
                                {
                                    // Parsed rows can repeat a product or refer to products the
                                    // client no longer has, so they are filtered before saving.
                                    ClearDuplicatedAndMissingParts(replacementPartInfo)
                                        .Done(partsFiltered =>
                                        {
                                            // The filtered list replaces the saved parts list as a
                                            // whole; it is not merged with what was stored before.
                                            Root.Profile.SummaryReport
                                                .Save(new SummaryReportPartsList() {parts = partsFiltered})
                                                .Done(() =>
                                                {
                                                    Core_old.GetUIRoot().ShowMessagePopup(LocalizationKey.F,
                                                        file.FileName);
                                                    deferred.Resolve();
                                                })
                                                .Fail(() =>
                                                {
                                                    Core_old.GetLogKeeper().LogError(GetType(),
                                                        LocalizationKey.K3,
                                                        "failed to save products info to server");
                                                    Core_old.GetUIRoot().ShowErrorPopup(LocalizationKey.K3);
                                                    deferred.Reject();
                                                });
                                        })
                                        .Fail(() =>
                                        {
                                            Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.K3,
                                                "failed to clear duplicated and missed products");
                                            Core_old.GetUIRoot().ShowErrorPopup(LocalizationKey.K3);
                                            deferred.Reject();
                                        });

                                    // Returning here keeps the success path from falling through
                                    // into the "failed reading csv file" error below.
                                    return;
                                }

                                Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.K3, "failed reading csv file");
                                Core_old.GetUIRoot().ShowErrorPopup(LocalizationKey.K3);
                                deferred.Reject();
                            }
                            else
                            {
                                deferred.Reject();
                            }
                        }).Fail(() =>
                        {
                            Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.K3, "failed from units popup dialog");
                            Core_old.GetUIRoot().ShowErrorPopup(LocalizationKey.K3);
                            deferred.Reject();
                        }))
                .Fail(() =>
                {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.K3, "failed to read file");
                    Core_old.GetUIRoot().ShowErrorPopup(LocalizationKey.K3);
                    deferred.Reject();
                });

            return deferred;
        }

        /// <summary>
        /// Chains three asynchronous steps: active categories for the current team, then all
        /// products, then the per-product prefab scan in the overload below. A rejection at any
        /// step rejects the returned promise with that exception.
        /// </summary>
        private IPromise<List<SummaryReportPartsList.PartConfig>> GetAllKnownParts()
        {
            Deferred<List<SummaryReportPartsList.PartConfig>> promise =
                new Deferred<List<SummaryReportPartsList.PartConfig>>();

            Root.Data.Categories.GetActive(Root.Profile.CurrentTeamInfo.Value.id)
                .Done(categories =>
                {
                    Root.Data.Products.GetAll()
                        .Done(productsList =>
                        {
                            GetAllKnownParts(categories, productsList)
                                .Done(parts => { promise.Resolve(parts); })
                                .Fail(ex => { promise.Reject(ex); });
                        })
                        .Fail(ex => { promise.Reject(ex); });
                })
                .Fail(ex => promise.Reject(ex));
            
            return promise;
        }

        /// <summary>
        /// Adds one entry per product listed in a category, with showInReport true. Once that
        /// product's prefab has loaded, it also adds option entries with showInReport false. There
        /// is one entry per GeometrySwitcher, with a null option value, and one per Options.Option,
        /// carrying its localizationKey as the value. A product listed in two categories produces
        /// two sets of entries, which are later collapsed by the duplicate checks in
        /// ReplaceExisting.
        /// </summary>
        private IPromise<List<SummaryReportPartsList.PartConfig>> GetAllKnownParts(CategoriesList categories, ProductsList productsList)
        {
            Deferred<List<SummaryReportPartsList.PartConfig>> promise =
                new Deferred<List<SummaryReportPartsList.PartConfig>>();

            // Collects every prefab load so the result is resolved only after all of them have
            // settled.
            List<IPromise> productPrefabPromises = new List<IPromise>();

            var result = new List<SummaryReportPartsList.PartConfig>();
            foreach (CategoriesList.CategoryInfo category in categories.categories)
            {
                foreach (GuidSerializable productId in category.products)
                {
                    // Category ids that are missing from the product list are logged and skipped,
                    // so they never reach the report.
                    int productIndex = productsList.products.FindIndex(x => x.id == productId);
                    if (productIndex >= 0)
                    {
                        result.Add(new SummaryReportPartsList.PartConfig()
                        {
                            productId = productId,
                            isProductOptionConfig = false,
                            name = productsList.products[productIndex].name,
                            categoryName = category.name,
                            showInReport = true
                        });

                        IPromise<GameObject> prefabPromise = Core_old.GetProductsBank().GetProductPrefab(productId);
                        // This callback appends to the shared result list asynchronously. Entries
                        // for a product's options therefore follow its product entry, but may be
                        // interleaved with other products' entries depending on load order.
                        prefabPromise.Done(prefab =>
                        {
                            foreach (GeometrySwitcher geometrySwitcher in prefab.GetComponentsInChildren<GeometrySwitcher>())
                            {
                                Guid optionId = default;
                                // An option id that cannot be read as a Guid is logged, and that
                                // switcher contributes no entry.
                                if (geometrySwitcher.optionId.TryGetGuid(out optionId))
                                {
                                    result.Add(new SummaryReportPartsList.PartConfig()
                                    {
                                        productId = productId,
                                        isProductOptionConfig = true,
                                        productOptionId = optionId,
                                        productOptionValue = null,
                                        name = productsList.products[productIndex].name,
                                        categoryName = category.name,
                                        showInReport = false
                                    });
                                }
                                else
                                {
                                    Common.LogHelper.Collector.LogError(this,
                                        $"product with ID {productId} has invalid option with ID {geometrySwitcher.optionId}");
                                }
                            }

                            foreach (Options options in
                                prefab.GetComponentsInChildren<ProductCreator.Runtime.Shared.Options.Options>())
                            {
                                Guid optionId = default;
                                // One Options component yields one entry per listed option value,
                                // all sharing the component's option id. For example, a component
                                // with three options adds three rows with the same
                                // productOptionId.
                                if (options.optionId.TryGetGuid(out optionId))
                                {
                                    foreach (ProductCreator.Runtime.Shared.Options.Options.Option option in
                                             options.options)
                                    {
                                        result.Add(new SummaryReportPartsList.PartConfig()
                                        {
                                            productId = productId,
                                            isProductOptionConfig = true,
                                            productOptionId = optionId,
                                            productOptionValue = option.localizationKey,
                                            name = productsList.products[productIndex].name,
                                            categoryName = category.name,
                                            showInReport = false
                                        });
                                    }
                                }
                                else
                                {
                                    Common.LogHelper.Collector.LogError(this,
                                        $"product with ID {productId} has invalid option with ID {options.optionId}");
                                }
                            }
                        });

                        productPrefabPromises.Add(prefabPromise);

                        // Skips the "not in products list" log below, which is reached only when
                        // the lookup failed.
                        continue;
                    }

                    Common.LogHelper.Collector.LogError(this,
                        $"product with ID {productId} exists in category '{category.name}' but not in products list");
                }
            }

            // Always is used rather than Done, so a product whose prefab fails to load still
            // contributes its product entry, just without option entries. The result still
            // resolves.
            Deferred.All(productPrefabPromises).Always(() =>
            {
                promise.Resolve(result);
            });

            return promise;
        }

        /// <summary>
        /// Merges in two passes. First it keeps only the first occurrence of each product entry and
        /// of each (product, option id, option value) triple in parts. Then, for each replacement,
        /// it removes any matching entry and appends the replacement. Example: parts [A,
        /// A/opt1/"x"] and replacements [A'] give [A/opt1/"x", A']. Replacements therefore end up
        /// after the remaining known parts, and if two replacements match each other the later one
        /// wins.
        /// </summary>
        private List<SummaryReportPartsList.PartConfig> ReplaceExisting(List<SummaryReportPartsList.PartConfig> parts,
            List<SummaryReportPartsList.PartConfig> replacements)
        {
            List<SummaryReportPartsList.PartConfig> filteredParts = new List<SummaryReportPartsList.PartConfig>();

            foreach (SummaryReportPartsList.PartConfig part in parts)
            {
                // Product entries are keyed by productId alone, while option entries are keyed by
                // product, option id and option value. The two kinds never collide even when they
                // share a productId.
                if (!part.isProductOptionConfig &&
                    filteredParts.Exists(x => !x.isProductOptionConfig && x.productId == part.productId))
                {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.A5,
                        $"product with ID {part.productId} already exists");
                    continue;
                }

                if (part.isProductOptionConfig &&
                    filteredParts.Exists(x => x.isProductOptionConfig
                                              && x.productId == part.productId
                                              && x.productOptionId == part.productOptionId &&
                                              CompareProductOptionValues(x.productOptionValue, part.productOptionValue)))
                {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.A5,
                        $"product option with ID {part.productOptionId} and value {part.productOptionValue} in product with ID {part.productId} already exists");
                    continue;
                }

                filteredParts.Add(part);
            }

            foreach (SummaryReportPartsList.PartConfig replacement in replacements)
            {
                if (!replacement.isProductOptionConfig)
                {
                    // RemoveAll can remove nothing when the replacement has no known counterpart.
                    // The replacement is still appended, so report rows for products no longer
                    // generated are kept.
                    filteredParts.RemoveAll(x => !x.isProductOptionConfig && x.productId == replacement.productId);
                }

                if (replacement.isProductOptionConfig)
                {
                    filteredParts.RemoveAll(x =>
                        x.isProductOptionConfig
                        && x.productId == replacement.productId
                        && x.productOptionId == replacement.productOptionId &&
                        CompareProductOptionValues(x.productOptionValue, replacement.productOptionValue));
                }

                filteredParts.Add(replacement);
            }

            return filteredParts;
        }

        /// <summary>
        /// Keeps the first occurrence of each product or option key and drops any part whose
        /// productId is absent from the current product list. The duplicate checks run before the
        /// existence check, so an unknown duplicate is logged as a duplicate. Rejects only if
        /// fetching the product list fails.
        /// </summary>
        private IPromise<List<SummaryReportPartsList.PartConfig>> ClearDuplicatedAndMissingParts(List<SummaryReportPartsList.PartConfig> parts)
        {
            Deferred<List<SummaryReportPartsList.PartConfig>> promise =
                new Deferred<List<SummaryReportPartsList.PartConfig>>();

            Root.Data.Products.GetAll()
                .Done(allProducts =>
                {
                    List<SummaryReportPartsList.PartConfig> filteredParts = new List<SummaryReportPartsList.PartConfig>();

                    foreach (SummaryReportPartsList.PartConfig part in parts)
                    {
                        if (!part.isProductOptionConfig &&
                            filteredParts.Exists(x => !x.isProductOptionConfig && x.productId == part.productId))
                        {
                            Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.A5,
                                $"product with ID {part.productId} already exists");
                            continue;
                        }

                        if (part.isProductOptionConfig &&
                            filteredParts.Exists(x => x.isProductOptionConfig
                                      && x.productId == part.productId
                                      && x.productOptionId == part.productOptionId &&
                                      CompareProductOptionValues(x.productOptionValue, part.productOptionValue)))
                        {
                            Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.A5,
                                $"product option with ID {part.productOptionId} and value {part.productOptionValue} in product with ID {part.productId} already exists");
                            continue;
                        }

                        if (!allProducts.products.Exists(x => x.id == part.productId))
                        {
                            Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.A5,
                                $"product with ID {part.productId} isn't known for client");
                            continue;
                        }

                        filteredParts.Add(part);
                    }

                    promise.Resolve(filteredParts);
                })
                .Fail(ex =>
                {
                    promise.Reject(ex);
                });

            return promise;
        }

        /// <summary>
        /// Produces the header row first, then one row per part config, in list order. Evaluation
        /// is lazy, so the rows are built while the CSV utility enumerates them.
        /// </summary>
        private IEnumerable<string[]> ExportReportInfoDataToCSV(List<SummaryReportPartsList.PartConfig> partConfigs)
        {
            yield return new List<string>(GetCSVHeader()).ToArray();

            foreach (var partConfig in partConfigs)
            {
                yield return new List<string>(GetCSVDataLine(partConfig)).ToArray();
            }
        }

        /// <summary>
        /// Header names are the enum member names in value order, which matches the order of the
        /// data cells produced by GetCSVDataLine.
        /// </summary>
        private IEnumerable<string> GetCSVHeader()
        {
            foreach (CSVColumn column in (CSVColumn[]) Enum.GetValues(typeof(CSVColumn)))
            {
                yield return column.ToString();
            }
        }

        /// <summary>
        /// Yields exactly one cell per CSVColumn member, in enum order. Adding a member without a
        /// matching case would shorten every row and shift the cells after it.
        /// </summary>
        private IEnumerable<string> GetCSVDataLine(SummaryReportPartsList.PartConfig partConfig)
        {
            foreach (CSVColumn column in (CSVColumn[]) Enum.GetValues(typeof(CSVColumn)))
            {
                switch (column)
                {
                    case CSVColumn.ProductID:
                        yield return partConfig.productId.ToString();
                        break;
                    case CSVColumn.ProductOptionID:
                        // Plain product entries leave the option cells empty. On import, an empty
                        // ProductOptionID cell marks the row as a product entry again.
                        yield return partConfig.isProductOptionConfig ? partConfig.productOptionId.ToString() : "";
                        break;
                    case CSVColumn.ProductOptionValue:
                        yield return partConfig.isProductOptionConfig ? partConfig.productOptionValue : "";
                        break;
                    case CSVColumn.CategoryName:
                        yield return partConfig.categoryName;
                        break;
                    case CSVColumn.ManufacturerPartId:
                        yield return partConfig.manufacturerPartId;
                        break;
                    case CSVColumn.ProductName:
                        yield return partConfig.name;
                        break;
                    case CSVColumn.ProductSizeMetric:
                        yield return partConfig.sizeMetric;
                        break;
                    case CSVColumn.ProductSizeImperial:
                        yield return partConfig.sizeImperial;
                        break;
                    case CSVColumn.ShowInReport:
                        yield return partConfig.showInReport.ToString();
                        break;
                    case CSVColumn.Price:
                        // Prices get two decimals and weights three; for example, a price of 12.5
                        // is written as "12.50" and a weight of 2.5 as "2.500". A missing value is
                        // written as an empty cell, which import reads back as null.
                        yield return partConfig.price.HasValue ? partConfig.price.Value.ToString("0.00") : "";
                        break;
                    case CSVColumn.Weight:
                        yield return partConfig.weight.HasValue ? partConfig.weight.Value.ToString("0.000") : "";
                        break;
                    case CSVColumn.Notes:
                        yield return partConfig.additionalNotes;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads columns by their CSVColumn index, so the file must keep the export column order. A
        /// row that fails to parse a Guid, bool or number is logged with its 1-based row count and
        /// zero-based column index, then skipped. The remaining rows are still parsed, but the
        /// method returns false.
        /// </summary>
        private bool TryImportReportInfoDataFromCSV(IEnumerable<string[]> csvData, int totalColumns,
            out List<SummaryReportPartsList.PartConfig> partConfigs)
        {

            // Null input, or a column count below the enum size, fails before any row is read and
            // leaves partConfigs null.
            if (csvData == null || totalColumns < (Enum.GetValues(typeof(CSVColumn)).Length))
            {
                partConfigs = null;
                return false;
            }

            partConfigs = new List<SummaryReportPartsList.PartConfig>();
            int line = 0;
            bool success = true;
            foreach (string[] csvLine in csvData)
            {
                line++;
                SummaryReportPartsList.PartConfig partConfig = new SummaryReportPartsList.PartConfig();
                Guid productIdTemp = default;
                if (Serializator.GuidHelper.TryParse(csvLine[(int) CSVColumn.ProductID], out productIdTemp))
                {
                    partConfig.productId = productIdTemp;
                }
                else
                {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.A5,
                        $"can't parse Guid value in csv doc, line {line}, column {(int) CSVColumn.ProductID}, text value \"{csvLine[(int) CSVColumn.ProductID]}\"");
                    success = false;
                    continue;
                }

                Guid productOptionIdTemp = default;
                // An empty option id makes the row a product entry, and its option value cell is
                // ignored. A present id must parse as a Guid, and the value cell is then taken
                // verbatim, including empty text.
                if (string.IsNullOrEmpty(csvLine[(int) CSVColumn.ProductOptionID]))
                {
                    partConfig.isProductOptionConfig = false;
                    partConfig.productOptionId = default;
                    partConfig.productOptionValue = default;
                }
                else if (Serializator.GuidHelper.TryParse(csvLine[(int) CSVColumn.ProductOptionID], out productOptionIdTemp))
                {
                    partConfig.isProductOptionConfig = true;
                    partConfig.productOptionId = productOptionIdTemp;
                    partConfig.productOptionValue = csvLine[(int) CSVColumn.ProductOptionValue];
                }
                else
                {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.A5,
                        $"can't parse Guid value in csv doc, line {line}, column {(int) CSVColumn.ProductOptionID}, text value \"{csvLine[(int) CSVColumn.ProductOptionID]}\"");
                    success = false;
                    continue;
                }

                partConfig.categoryName = csvLine[(int) CSVColumn.CategoryName];
                partConfig.manufacturerPartId = csvLine[(int) CSVColumn.ManufacturerPartId];
                partConfig.name = csvLine[(int) CSVColumn.ProductName];
                partConfig.sizeMetric = csvLine[(int) CSVColumn.ProductSizeMetric];
                partConfig.sizeImperial = csvLine[(int) CSVColumn.ProductSizeImperial];

                // Uses bool.TryParse, so only "True" or "False" (in any letter case, trimmed) are
                // accepted. These are the strings that bool.ToString writes on export.
                if (bool.TryParse(csvLine[(int) CSVColumn.ShowInReport], out bool showInReport))
                {
                    partConfig.showInReport = showInReport;
                }
                else
                {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.A5,
                        $"can't parse Bool value in csv doc, line {line}, column {(int) CSVColumn.ShowInReport}, text value \"{csvLine[(int) CSVColumn.ShowInReport]}\"");
                    success = false;
                    continue;
                }

                // Empty numeric cells become null rather than zero, which matches what export
                // writes for a missing value.
                if (string.IsNullOrEmpty(csvLine[(int) CSVColumn.Price]))
                {
                    partConfig.price = null;
                }
                else
                {
                    if (Serializator.TryStringToFloat(csvLine[(int) CSVColumn.Price],
                        out float priceTemp))
                    {
                        partConfig.price = priceTemp;
                    }
                    else
                    {
                        Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.A5,
                            $"can't parse Numeric value in csv doc, line {line}, column {(int) CSVColumn.Price}, text value \"{csvLine[(int) CSVColumn.Price]}\"");
                        success = false;
                        continue;
                    }
                }

                if (string.IsNullOrEmpty(csvLine[(int) CSVColumn.Weight]))
                {
                    partConfig.weight = null;
                }
                else
                {
                    if (Serializator.TryStringToFloat(csvLine[(int) CSVColumn.Weight],
                        out float weightTemp))
                    {
                        partConfig.weight = weightTemp;
                    }
                    else
                    {
                        Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.A5,
                            $"can't parse Numeric value in csv doc, line {line}, column {(int) CSVColumn.Weight}, text value \"{csvLine[(int) CSVColumn.Weight]}\"");
                        success = false;
                        continue;
                    }
                }

                partConfig.additionalNotes = csvLine[(int) CSVColumn.Notes];

                // A row is added only after every column has parsed, so a failing row leaves no
                // partial entry in the list.
                partConfigs.Add(partConfig);
            }

            return success;
        }

        /// <summary>
        /// Null and empty count as the same option value; otherwise the comparison is ordinal
        /// string equality. For example, (null, "") gives true, and ("a", "A") gives false.
        /// </summary>
        private static bool CompareProductOptionValues(string v1, string v2)
        {
            if (string.IsNullOrEmpty(v1) && string.IsNullOrEmpty(v2))
            {
                return true;
            }

            return v1 == v2;
        }

        /// <summary>
        /// The values double as zero-based column indices into each CSV row, and their declaration
        /// order fixes the file layout. Reordering or inserting members changes the layout and
        /// breaks files exported earlier.
        /// </summary>
        private enum CSVColumn : byte
        {
            ProductID = 0,
            ProductOptionID = 1,
            ProductOptionValue = 2,
            CategoryName = 3,
            ManufacturerPartId = 4,
            ProductName = 5,
            ProductSizeMetric = 6,
            ProductSizeImperial = 7,
            ShowInReport = 8,
            Price = 9,
            Weight = 10,
            Notes = 11,
        }
    }
}
