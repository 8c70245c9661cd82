/*
 * Category create, read, update and delete in two scopes: global, and per team keyed by team id.
 * Every operation returns a promise, and GetActive takes only a team id.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces {

	public interface ICategories {

		IPromise<CategoriesList> GetGlobal ();
		IPromise AddGlobal (CategoriesList.CategoryInfo category);
		IPromise EditGlobal (CategoriesList.CategoryInfo category);
		IPromise DeleteGlobal (Guid categoryId);

		IPromise<CategoriesList> GetTeam (Guid teamId);
		IPromise AddTeam (Guid teamId, CategoriesList.CategoryInfo category);
		IPromise EditTeam (Guid teamId, CategoriesList.CategoryInfo category);
		IPromise DeleteTeam (Guid teamId, Guid categoryId);

		IPromise<CategoriesList> GetActive (Guid teamId);

	}

}
