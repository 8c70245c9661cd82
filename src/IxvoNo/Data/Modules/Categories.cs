/*
 * Serves category lists for the whole app (global) and per team, layering an in-memory cache, the
 * server and an on-disk copy. Reads return a memory hit at once. Otherwise they fetch from the
 * server, sort by order, save and resolve, and if the server fails with DisconnectException they
 * fall back to the copy on disk. Writes call the server first and patch the cached list only on
 * success, using the delete/insert/sort helpers so the cache stays ordered. A test flag from the
 * local cache turns reads into offline disk reads and writes into local-only edits.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using IxvoNo.Configuration;

namespace IxvoNo.Data.Modules
{
    public class Categories : ICategories
    {
        private readonly Data data;

        private readonly ISmartCacheSingle<CategoriesList> globalCategoriesList;
        private readonly ISmartCacheMulti<CategoriesList> teamCategoriesLists;
        /// <summary>
        /// When true, reads reject with DisconnectException on purpose so they take the disk
        /// fallback, and writes resolve at once without contacting the server.
        /// </summary>
        private readonly bool blockServerProductsAndCategoriesUpdate;

        public Categories(Data data, ILocalCache localCache)
        {
            this.data = data;

            // The flag is false unless a TestTools entry exists in the typed cache and has it set.
            blockServerProductsAndCategoriesUpdate = localCache.Typed.TryLoad(out TestTools tools) && tools.blockServerProductsAndCategoriesUpdate;

            globalCategoriesList = localCache.CreateSmartCacheSingleJson<CategoriesList>("categories_global.json");
            // All team lists share one multi-entry cache keyed by the team id string.
            teamCategoriesLists = localCache.CreateSmartCacheMultiJson<CategoriesList>("categories_team-{0}.json");
        }

        public IPromise<CategoriesList> GetGlobal()
        {
            if (globalCategoriesList.TryLoadFromMemory(out var categories))
            {
                return Deferred<CategoriesList>.Resolved(categories);
            }

            // The caller gets this separate promise rather than the server promise, so a server
            // failure can still be turned into a success by the disk fallback.
            var resultPromise = Deferred<CategoriesList>.GetFromPool();

            var promise = blockServerProductsAndCategoriesUpdate
                ? Deferred<CategoriesList>.Rejected(new DisconnectException())
                : data.ServerAPI.GetCategoriesGlobal();

            promise.Done(categories =>
            {
                Sort(ref categories);
                globalCategoriesList.Save(categories);
                resultPromise.Resolve(categories);
            }).Fail(ex =>
            {
                // Only a disconnect is treated as offline. Any other error, or a disconnect with
                // nothing on disk, rejects the caller's promise with the original exception.
                if (ex is DisconnectException && globalCategoriesList.TryLoadFromDisk(out categories))
                {
                    resultPromise.Resolve(categories);
                }
                else
                {
                    resultPromise.Reject(ex);
                }
            });

            return resultPromise;
        }

        public IPromise<CategoriesList> GetTeam(Guid teamId)
        {
            if (teamCategoriesLists.TryLoadFromMemory(teamId.ToString(), out var categories))
            {
                return Deferred<CategoriesList>.Resolved(categories);
            }

            var resultPromise = Deferred<CategoriesList>.GetFromPool();

            var promise = blockServerProductsAndCategoriesUpdate
                ? Deferred<CategoriesList>.Rejected(new DisconnectException())
                : data.ServerAPI.GetCategoriesTeam(teamId);

            promise.Done(categories =>
            {
                Sort(ref categories);
                teamCategoriesLists.Save(teamId.ToString(), categories);
                resultPromise.Resolve(categories);
            }).Fail(ex =>
            {
                if (ex is DisconnectException && teamCategoriesLists.TryLoadFromDisk(teamId.ToString(), out categories))
                {
                    resultPromise.Resolve(categories);
                }
                else
                {
                    resultPromise.Reject(ex);
                }
            });

            return resultPromise;
        }

        /// <summary>
        /// If the team list resolves with zero categories, the global list is fetched and returned
        /// instead. A failure at either step rejects the result, so a team fetch error never falls
        /// through to the global list.
        /// </summary>
        public IPromise<CategoriesList> GetActive(Guid teamId)
        {
            var result = Deferred<CategoriesList>.GetFromPool();

            GetTeam(teamId).Done(teamCategories =>
            {
                if (teamCategories.categories.Count > 0)
                {
                    result.Resolve(teamCategories);
                }
                else
                {
                    GetGlobal().Done(globalCategories => { result.Resolve(globalCategories); })
                        .Fail(ex => { result.Reject(ex); });
                }
            }).Fail(ex => { result.Reject(ex); });

            return result;
        }

        /// <summary>
        /// The cache is patched only after the server accepts the change. If the server rejects,
        /// the returned promise fails and the cached list is untouched.
        /// </summary>
        public IPromise AddGlobal(CategoriesList.CategoryInfo category)
        {
            var promise = blockServerProductsAndCategoriesUpdate
                ? Deferred.Resolved()
                : data.ServerAPI.AddCategoryGlobal(category);
            
            promise.Done(() =>
            {
                globalCategoriesList.Edit(list =>
                {
                    Set(ref list, category);
                    return list;
                });
            });

            return promise;
        }

        public IPromise AddTeam(Guid teamId, CategoriesList.CategoryInfo category)
        {
            var promise = blockServerProductsAndCategoriesUpdate
                ? Deferred.Resolved()
                : data.ServerAPI.AddCategoryTeam(teamId, category);
            
            promise.Done(() =>
            {
                teamCategoriesLists.Edit(teamId.ToString(), list =>
                {
                    Set(ref list, category);
                    return list;
                });
            });

            return promise;
        }

        public IPromise EditGlobal(CategoriesList.CategoryInfo category)
        {
            var promise = blockServerProductsAndCategoriesUpdate
                ? Deferred.Resolved()
                : data.ServerAPI.EditCategory(category);
            
            promise.Done(() =>
            {
                globalCategoriesList.Edit(list =>
                {
                    Set(ref list, category);
                    return list;
                });
            });

            return promise;
        }

        /// <summary>
        /// Team edits go to the same server call as global edits; the team id only selects which
        /// cached list is patched.
        /// </summary>
        public IPromise EditTeam(Guid teamId, CategoriesList.CategoryInfo category)
        {
            var promise = blockServerProductsAndCategoriesUpdate
                ? Deferred.Resolved()
                : data.ServerAPI.EditCategory(category);
            
            promise.Done(() =>
            {
                teamCategoriesLists.Edit(teamId.ToString(), list =>
                {
                    Set(ref list, category);
                    return list;
                });
            });

            return promise;
        }

        public IPromise DeleteGlobal(Guid categoryId)
        {
            var promise = blockServerProductsAndCategoriesUpdate
                ? Deferred.Resolved()
                : data.ServerAPI.DeleteCategory(categoryId);
            
            promise.Done(() =>
            {
                globalCategoriesList.Edit(list =>
                {
                    Delete(ref list, categoryId);
                    return list;
                });
            });

            return promise;
        }

        /// <summary>
        /// As with EditTeam, the server call takes only the category id, and teamId picks the
        /// cached list to update.
        /// </summary>
        public IPromise DeleteTeam(Guid teamId, Guid categoryId)
        {
            var promise = blockServerProductsAndCategoriesUpdate
                ? Deferred.Resolved()
                : data.ServerAPI.DeleteCategory(categoryId);
            
            promise.Done(() =>
            {
                teamCategoriesLists.Edit(teamId.ToString(), list =>
                {
                    Delete(ref list, categoryId);
                    return list;
                });
            });

            return promise;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift items not yet visited. It removes every entry
        /// with the id, not just the first, and an absent id leaves the list unchanged.
        /// </summary>
        private static void Delete(ref CategoriesList categoriesList, Guid categoryId)
        {
            var list = categoriesList.categories;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].id == categoryId)
                {
                    list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Acts as an upsert: existing entries with the same id are removed before the new one is
        /// added, so a repeated add or an edit leaves exactly one copy, which is then sorted into
        /// place.
        /// </summary>
        private static void Set(ref CategoriesList categoriesList, CategoriesList.CategoryInfo categoryInfo)
        {
            Delete(ref categoriesList, categoryInfo.id);
            categoriesList.categories.Add(categoryInfo);
            Sort(ref categoriesList);
        }

        private static void Sort(ref CategoriesList categories)
        {
            // Orders ascending by the order field, so orders 3, 1, 2 become 1, 2, 3. List.Sort is
            // not stable, so categories with equal order may swap places between sorts.
            int Compare(CategoriesList.CategoryInfo a, CategoriesList.CategoryInfo b) { return a.order.CompareTo(b.order); }
            categories.categories.Sort(Compare);
        }
    }
}
