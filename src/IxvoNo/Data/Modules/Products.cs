/*
 * Keeps the product catalogue and a team's summary-report part configuration, each in its own
 * single-object cache backed by a JSON file. Reads try memory, then the server, then the disk copy
 * on DisconnectException. Writes call the server first and patch the cached list only once that
 * promise succeeds. GetCustomizedName combines both sources, preferring the part configuration and
 * falling back to the catalogue name.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
	public class Products : IProducts
	{
		private readonly Data data;

		private readonly ISmartCacheSingle<ProductsList> productsListCache;
		private readonly ISmartCacheSingle<SummaryReportPartsList> summaryReportPartsListCache;
		/// <summary>
		/// When true, GetAll behaves as if disconnected and uses only the disk copy. Add, Edit and
		/// Delete skip the server and resolve at once, so the catalogue changes only in the local
		/// cache.
		/// </summary>
		private readonly bool blockServerProductsAndCategoriesUpdate;

		public Products(Data data, ILocalCache localCache)
		{
			this.data = data;

			blockServerProductsAndCategoriesUpdate = localCache.Typed.TryLoad(out TestTools testTools) && testTools.blockServerProductsAndCategoriesUpdate;

			productsListCache = localCache.CreateSmartCacheSingleJson<ProductsList>("products_list.json");
			summaryReportPartsListCache = localCache.CreateSmartCacheSingleJson<SummaryReportPartsList>("products_summary_report_parts_list.json");
		}

		public IPromise<ProductsList> GetAll()
		{
			if (productsListCache.TryLoadFromMemory(out ProductsList productsList))
			{
				return Deferred<ProductsList>.Resolved(productsList);
			}

			Deferred<ProductsList> resultPromise = Deferred<ProductsList>.GetFromPool();
			IPromise<ProductsList> serverPromise = blockServerProductsAndCategoriesUpdate ? Deferred<ProductsList>.Rejected(new DisconnectException()) : data.ServerAPI.GetProducts();
			serverPromise
			.Done(products =>
			{
				productsListCache.Save(products);

				resultPromise.Resolve(products);
			})
			.Fail(ex =>
			{
				if (ex is DisconnectException && productsListCache.TryLoadFromDisk(out ProductsList productsContainer))
				{
					resultPromise.Resolve(productsContainer);
				}
				else
				{
					resultPromise.Reject(ex);
				}
			});

			return resultPromise;
		}

		public IPromise<ProductsList.ProductInfo> GetById(Guid productId)
		{
			Deferred<ProductsList.ProductInfo> resultPromise = Deferred<ProductsList.ProductInfo>.GetFromPool();
			// Goes through GetAll, so lookups follow the same memory, server and disk order. If
			// the list loads but lacks the id, the promise rejects with NotFoundException.
			GetAll()
			.Done(list =>
			{
				foreach (ProductsList.ProductInfo info in list.products)
				{
					if (info.id == productId)
					{
						resultPromise.Resolve(info);
						return;
					}
				}

				resultPromise.Reject(new NotFoundException());
			})
			.Fail(ex =>
			{
				resultPromise.Reject(ex);
			});

			return resultPromise;
		}

		public IPromise Add(ProductsList.ProductInfo product)
		{
			IPromise result = blockServerProductsAndCategoriesUpdate ? Deferred.Resolved() : data.ServerAPI.AddProduct(product);

			result.Done(() =>
			{
				productsListCache.Edit(list =>
				{
					// Set removes every entry with the same id before appending. Adding an
					// existing id therefore replaces it, and Add and Edit differ only in which
					// server call they make.
					Set(ref list, product);
					return list;
				});
			});

			return result;
		}

		public IPromise Edit(ProductsList.ProductInfo product)
		{
			IPromise result = blockServerProductsAndCategoriesUpdate ? Deferred.Resolved() : data.ServerAPI.EditProduct(product);

			result.Done(() =>
			{
				productsListCache.Edit(list =>
				{
					Set(ref list, product);
					return list;
				});
			});

			return result;
		}

		public IPromise Delete(Guid productId)
		{
			IPromise result = blockServerProductsAndCategoriesUpdate ? Deferred.Resolved() : data.ServerAPI.DeleteProduct(productId);

			result.Done(() =>
			{
				productsListCache.Edit(list =>
				{
					Delete(ref list, productId);
					return list;
				});
			});

			return result;
		}

		/// <summary>
		/// Resolves "name size" for the unit asked for. For example, name "Pipe" with sizeMetric
		/// "20 mm" and Metric gives "Pipe 20 mm". An empty size for that unit, or any other unit
		/// value, resolves the bare part name.
		/// </summary>
		public IPromise<string> GetCustomizedName(Guid teamId, Guid productId, MeasurementUnit unit)
		{
			Deferred<string> result = Deferred<string>.GetFromPool();
			GetSummaryReportPartsList(teamId)
			.Done(partsList =>
			{
				// A product with no part config, or a team with no config at all
				// (NotFoundException below), falls back to the catalogue name. Any other error
				// rejects instead.
				if (partsList.TryGetPartConfigById(productId, null, null, out SummaryReportPartsList.PartConfig partConfig))
				{
					switch (unit)
					{
						case MeasurementUnit.Metric:
							if (string.IsNullOrEmpty(partConfig.sizeMetric) == false)
							{
								result.Resolve($"{partConfig.name} {partConfig.sizeMetric}");
								return;
							}

							break;
						case MeasurementUnit.Imperial:
							if (string.IsNullOrEmpty(partConfig.sizeImperial) == false)
							{
								result.Resolve($"{partConfig.name} {partConfig.sizeImperial}");
								return;
							}

							break;
					}

					result.Resolve(partConfig.name);
				}
				else
				{
					GetFromProductsList();
				}
			})
			.Fail(ex =>
			{
				if (ex is NotFoundException)
				{
					GetFromProductsList();
				}
				else
				{
					result.Reject(ex);
				}
			});

			return result;

			// Shared fallback for both branches above, so the catalogue lookup and its
			// NotFoundException for an unknown product apply to both paths.
			void GetFromProductsList()
			{
				GetById(productId)
				.Done(productInfo =>
				{
					result.Resolve(productInfo.name);
				})
				.Fail(ex =>
				{
					result.Reject(ex);
				});
			}
		}

		private static void Delete(ref ProductsList productsList, Guid productId)
		{
			List<ProductsList.ProductInfo> list = productsList.products;
			// Iterates backwards so RemoveAt never shifts entries that are still unchecked; every
			// match is removed, not just the first.
			for (int i = list.Count - 1; i >= 0; --i)
			{
				if (list[i].id == productId)
				{
					list.RemoveAt(i);
				}
			}
		}

		private static void Set(ref ProductsList productsList, ProductsList.ProductInfo productInfo)
		{
			Delete(ref productsList, productInfo.id);
			productsList.products.Add(productInfo);
		}

		/// <summary>
		/// The cache holds one parts list with no team key, so once it is in memory it is returned
		/// for any teamId.
		/// </summary>
		internal IPromise<SummaryReportPartsList> GetSummaryReportPartsList(Guid teamId)
		{
			Deferred<SummaryReportPartsList> resultPromise = Deferred<SummaryReportPartsList>.GetFromPool();

			if (summaryReportPartsListCache.TryLoadFromMemory(out SummaryReportPartsList partsList))
			{
				resultPromise.Resolve(partsList);
			}
			else
			{
				data.Teams.GetMetaData(teamId, TeamMetaDataKey.SummaryReportConfig)
				.Done(json =>
				{
					// Empty JSON resolves an empty list that is not saved, so the next call asks
					// the server again.
					if (string.IsNullOrEmpty(json))
					{
						resultPromise.Resolve(new SummaryReportPartsList
						{
							parts = new List<SummaryReportPartsList.PartConfig>(0)
						});
						return;
					}

					try
					{
						// A parse failure is logged with the raw JSON and rejected. Because that
						// error is not a NotFoundException, GetCustomizedName then rejects rather
						// than falling back to the catalogue.
						SummaryReportPartsList t = UnityEngine.JsonUtility.FromJson<SummaryReportPartsList>(json);
						summaryReportPartsListCache.Save(t);
						resultPromise.Resolve(t);
					}
					catch (Exception ex)
					{
						LogHelper.Collector.LogWarning(null, $"json file failed to parse: {json}");
						resultPromise.Reject(ex);
					}
				})
				.Fail(ex =>
				{
					if (ex is DisconnectException && summaryReportPartsListCache.TryLoadFromDisk(out SummaryReportPartsList productsContainer))
					{
						resultPromise.Resolve(productsContainer);
					}
					else if (ex is NotFoundException)
					{
						// A missing config resolves as an empty list instead of failing. As in the
						// empty-JSON case, that list is not cached.
						resultPromise.Resolve(new SummaryReportPartsList
						{
							parts = new List<SummaryReportPartsList.PartConfig>(0)
						});
					}
					else
					{
						resultPromise.Reject(ex);
					}
				});
			}

			return resultPromise;
		}
	}
}
