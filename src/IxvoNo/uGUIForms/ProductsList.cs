/*
 * Builds a two-panel product browser: a left column with a search field and one toggle per
 * category, and a right scroll area listing products. Initialize loads the cached list of recently
 * opened products, puts a synthetic recent category in front of the supplied categories, stores
 * the caller's callbacks, builds the toggles and runs the first filter pass. FilterProducts runs
 * again on every search edit and every category toggle. It destroys the current product elements
 * and requests each product asynchronously, and a pass counter drops replies that belong to older
 * passes. Opening or dragging a product moves its id to the front of the cached recent list.
 */
using System;
using IxvoNo.Data.Enums;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Overrides;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using static IxvoNo.DTS.ProductsList;
using IxvoNo.Root;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityTools.UnityRuntime.Cache;

namespace IxvoNo.uGUIForms
{
    [ResourcesPath("UI/Forms/ProductsList")]
    public class ProductsList : Base
    {
        public RectTransform leftPanel;

        public InputField searchInput;
        public Text searchInputPlaceholder;

        public Button backButton;

        public LayoutGroup leftGroup;
        public LayoutGroup rightGroup;
        public ScrollRect rightScrollRect;

        public override UILayers myUILayer => UILayers.Windows;

        [SerializeField]
        private string recentCategoryName;

        /// <summary>
        /// Persisted ids of recently opened products, newest first and capped at eight by
        /// AddToRecentList.
        /// </summary>
        private ICacheStorage<Products> recentProducts;

        /// <summary>
        /// Pairs a category with its toggle; Button stays null until CreateGraphics instantiates
        /// it.
        /// </summary>
        private class CategoryWithButton
        {
            public CategoriesList.CategoryInfo Category;
            public ProductsListCategory Button;
        }

        [System.Serializable]
        private struct Products
        {
            public System.Collections.Generic.List<GuidSerializable> products;
        }


        private Action onBackButton;
        private Action<Guid> onOpenProductButton;
        private Action<Guid> onOpenProductWithDragButton;
        private Action<PointerEventTypes, PointerEventData> onDragProductButton;
        private Action<string> onCategoryFilterChanged;
        private Action<string> onNameFilterChanged;

        /// <summary>
        /// Index 0 is the recent category inserted in Initialize; from index 1 on come the supplied
        /// categories in their given order.
        /// </summary>
        private System.Collections.Generic.List<CategoryWithButton> allCategories;
        private System.Collections.Generic.List<ProductsListElement> productElements =
            new System.Collections.Generic.List<ProductsListElement>();

        private string categoryFilter;
        private string nameFilter;
        /// <summary>
        /// Incremented at the start of each FilterProducts call; product lookups started by an
        /// earlier call compare their captured value against it and discard their result.
        /// </summary>
        private int filterPassCounter;

        #region Layout

        /// <summary>
        /// Returns null while no product element exists, which includes the time before any
        /// asynchronous product lookup has completed.
        /// </summary>
        public ButtonDraggable GetFirstAvailableProductButton()
        {
            if (productElements != null && productElements.Count > 0)
                return productElements[0].ButtonOpen;
            else
                return null;
        }

        public IPromise Initialize
        (
            CategoriesList categoriesList,
            string defaultCategoryFilter,
            string defaultNameFilter,
            Action onBackButton,
            Action<Guid> onOpenProductButton,
            Action<Guid> onOpenProductWithDragButton,
            Action<PointerEventTypes, PointerEventData> onDragProductButton,
            Action<string> onCategoryFilterChanged,
            Action<string> onNameFilterChanged)
        {
            Deferred def = new Deferred();

            recentProducts = Root.Root.CacheManager.GetCacheStorage<Products>(true);
            // A missing cache entry or a null list is replaced with an empty list, so later code
            // can read products.Count without checking for null.
            if (recentProducts.HasValue == false || recentProducts.Value.products == null)
                recentProducts.Value = new Products() { products = new System.Collections.Generic.List<GuidSerializable>() };

            allCategories = categoriesList.categories.ConvertAll(x => new CategoryWithButton { Category = x });
            // The recent category has no products of its own; FilterProducts reads the cached list
            // for index 0 instead.
            allCategories.Insert(0, new CategoryWithButton { Category = new CategoriesList.CategoryInfo { name = recentCategoryName } });

            this.onBackButton = onBackButton;
            this.onOpenProductButton = onOpenProductButton;
            this.onOpenProductWithDragButton = onOpenProductWithDragButton;
            this.onDragProductButton = onDragProductButton;
            this.onCategoryFilterChanged = onCategoryFilterChanged;
            this.onNameFilterChanged = onNameFilterChanged;

            // CREATE GRAPHICS
            this.CreateGraphics(defaultNameFilter);

            // Show all products by default
            this.FilterProducts(defaultCategoryFilter, defaultNameFilter);

            return def.Resolve();
        }

        private void CreateGraphics(string defaultNameFilter)
        {
            // Left panel
            this.backButton.onClick.AddListener(() => this.onBackButton());

            this.Localize(this.searchInputPlaceholder, LocalizationKey.ProductsListSearchFilter);
            // A null default becomes an empty field.
            this.searchInput.text = defaultNameFilter ?? "";
            // Each edit filters again, keeping the current category and using the new text.
            this.searchInput.onValueChanged.AddListener((string filter) =>
            {
                this.FilterProducts(this.categoryFilter, filter);
            });

            ProductsListCategory categoryTemplate = this.GetControlPrefab<ProductsListCategory>();
            for (int i = 0; i < this.allCategories.Count; i++)
            {
                // Clear
                if (this.allCategories[i].Button)
                    UnityEngine.Object.Destroy(this.allCategories[i].Button.gameObject);

                // Create
                string categoryName = this.allCategories[i].Category.name;

                this.allCategories[i].Button = UnityEngine.Object.Instantiate(categoryTemplate);
                this.allCategories[i].Button.Initialize(false,
                  (bool isOn) =>
                  {
                      // Only a toggle switching on triggers filtering; switching off is ignored.
                      if (isOn)
                          this.FilterProducts(categoryName, this.nameFilter);
                  });

                this.allCategories[i].Button.SetLabel(categoryName);
                this.allCategories[i].Button.transform.SetParent(this.leftGroup.transform);
                this.allCategories[i].Button.transform.localScale = categoryTemplate.transform.localScale;
            }
        }

        private void FilterProducts(string newCategoryFilter, string newNameFilter)
        {
            // _____________ LEFT

            if (string.IsNullOrEmpty(newCategoryFilter))
            {
                if (recentProducts.Value.products.Count > 0)
                    newCategoryFilter = this.recentCategoryName;
                else
                    newCategoryFilter = this.allCategories.Count > 1 ? this.allCategories[1].Category.name : null;
            }

            this.categoryFilter = newCategoryFilter;
            this.nameFilter = newNameFilter;

            // Both callbacks fire on every pass, including passes started by typing, and they
            // receive the resolved category rather than the requested one.
            this.onCategoryFilterChanged(this.categoryFilter);
            this.onNameFilterChanged(this.nameFilter);

            // _____________ RIGHT

            ProductsListElement productTemplate = this.GetControlPrefab<ProductsListElement>();
            // Captured by every lookup callback below to recognise replies from this pass.
            int filterPass = ++this.filterPassCounter;

            // Clear
            if (this.productElements == null)
                this.productElements = new System.Collections.Generic.List<ProductsListElement>();
            else
            {
                // Old elements are destroyed before new lookups start, so each pass rebuilds the
                // right panel from empty.
                for (int i = 0; i < this.productElements.Count; i++)
                    UnityEngine.Object.Destroy(this.productElements[i].gameObject);

                this.productElements.Clear();
            }

            // Create
            for (var categoryIndex = 0; categoryIndex < this.allCategories.Count; categoryIndex++)
            {
                // Focus category button
                CategoriesList.CategoryInfo categoryInfo = this.allCategories[categoryIndex].Category;
                ProductsListCategory categoryBtn = this.allCategories[categoryIndex].Button;

                System.Collections.Generic.IEnumerable<GuidSerializable> products;
                bool allowSearch;

                // The recent category stays visible whenever it has entries, even during a name
                // search. Real categories are visible only while the search text is empty.
                if (categoryIndex == 0)
                {
                    products = this.recentProducts.Value.products;
                    allowSearch = this.recentProducts.Value.products.Count > 0;
                }
                else
                {
                    products = categoryInfo.products;
                    allowSearch = string.IsNullOrEmpty(this.nameFilter);
                }


                // Hidden toggles keep their previous isOn state, because it is updated only for
                // visible ones.
                categoryBtn.gameObject.SetActive(allowSearch);

                if (allowSearch)
                    categoryBtn.isOn = categoryInfo.name == this.categoryFilter;

                // Lazy
                if (allowSearch
                    && string.IsNullOrEmpty(this.categoryFilter) == false && categoryInfo.name != this.categoryFilter)
                    continue;

                // Add products
                foreach (GuidSerializable productId in products)
                {
                    Guid productIdGuid = productId;
                    Root.Root.Data.Products.GetById(productIdGuid)
                        .Done((ProductInfo productInfo) =>
                        {
                            // check 'this' alive and the result belongs to the current filter pass
                            if (this == false || filterPass != this.filterPassCounter)
                                return;

                            // exclude products by 'name' filter
                            if (string.IsNullOrEmpty(this.nameFilter) == false)
                                if (productInfo.name.ToLower().Contains(this.nameFilter.ToLower()) == false)
                                    return;

                            ProductsListElement productElement = UnityEngine.Object.Instantiate(productTemplate);

                            productElement.SetDataFromProduct(
                                productInfo,
                                onOpenProductCommand: () =>
                                {
                                    this.AddToRecentList(productInfo.id);
                                    this.onOpenProductButton(productInfo.id);
                                },
                                onOpenProductWithDragCommand: () =>
                                {
                                    this.AddToRecentList(productInfo.id);
                                    // The form hides itself before passing the id on for the
                                    // drag-open.
                                    this.Hide(instant: false);
                                    this.onOpenProductWithDragButton(productInfo.id);
                                },
                                onDragProductButton: (PointerEventTypes eType, PointerEventData eData) =>
                                {
                                    this.AddToRecentList(productInfo.id);
                                    this.onDragProductButton(eType, eData);
                                },
                                onDragFinishedCommand: () => this.onBackButton(),
                                scrollRect: this.rightScrollRect);

                            productElement.transform.SetParent(this.rightGroup.transform);
                            productElement.transform.localScale = productTemplate.transform.localScale;

                            Core_old.GetProductsBank().GetProductThumbnail(productInfo.id)
                                .Done((Texture2D texture) => productElement.SetProductImage(texture));

                            // Elements are appended as each lookup completes, so their order
                            // follows completion order.
                            this.productElements.Add(productElement);
                        });



                }
            }
        }

        #endregion Layout

        #region Service methods

        public override void Show(System.Action onComplete = null)
        {
            base.Show(onComplete);

            // The left panel is shown along with the form, and Hide below hides it with the same
            // instant flag.
            this.ShowLeftPanel(this.leftPanel);
        }

        public override void Hide(System.Action onComplete = null, bool instant = false)
        {
            base.Hide(onComplete, instant);

            this.HideLeftPanel(this.leftPanel, instant);
        }

        private void AddToRecentList(GuidSerializable productId)
        {
            Products current = this.recentProducts.Value;

            System.Collections.Generic.List<GuidSerializable> updated = current.products;
            // Removing the id first keeps entries unique before it goes to the front. Example:
            // [A,B,C] and opening C gives [C,A,B]; adding a ninth distinct id drops the last
            // entry, so at most eight remain.
            updated.Remove(productId);
            updated.Insert(0, productId);
            while (updated.Count > 8)
                updated.RemoveAt(8);

            current.products = updated;
            // Writing the struct back through Value hands the updated list to the cache storage.
            this.recentProducts.Value = current;
        }

        #endregion Service methods
    }
}
