/*
 * Composition root for the data layer. Init stores the server connector and products provider,
 * then builds one module per data area. Each module receives this object and the shared local
 * cache, so it reaches the server through ServerAPI and persists through the cache. The public
 * interface properties expose those module instances, so they are null until Init has run.
 * MailSender is the one module built without the cache.
 */
using IxvoNo.Common.Promises;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Legacy;
using ILocalization = IxvoNo.Interfaces.ILocalization;
using UnityEngine;

namespace IxvoNo.Data
{
    public class Data : MonoBehaviour, IData
    {
        #region Properties

        /// <summary>
        /// This is resolved on every access through the connector rather than stored, so it follows
        /// whatever API the connector currently exposes. Before Init, ServerConnector is null and
        /// reading this throws NullReferenceException.
        /// </summary>
        internal IServerAPI ServerAPI => ServerConnector.API;

        internal IServerConnector ServerConnector { get; private set; }
        internal IProductsProvider ProductsProvider { get; private set; }

        public ICategories Categories => CategoriesInt;
        public IClients Clients => ClientsInt;
        public IDocuments Documents => DocumentsInt;
        public IFiles Files => FilesInt;
        public IImages Images => ImagesInt;
        public ILocalization Localization => LocalizationInt;
        public IMailSender MailSender => MailSenderInt;
        public IMessages Messages => MessagesInt;
        public IProducts Products => ProductsInt;
        public ISettings Settings => SettingsInt;
        public ITeams Teams => TeamsInt;
        public IUsers Users => UsersInt;

        internal Modules.Categories CategoriesInt { get; private set; }
        internal Modules.Clients ClientsInt { get; private set; }
        internal Modules.Documents DocumentsInt { get; private set; }
        internal Modules.Files FilesInt { get; private set; }
        internal Modules.Images ImagesInt { get; private set; }
        internal Modules.Localization LocalizationInt { get; private set; }
        internal Modules.MailSender MailSenderInt { get; private set; }
        internal Modules.Messages MessagesInt { get; private set; }
        internal Modules.Products ProductsInt { get; private set; }
        internal Modules.Settings SettingsInt { get; private set; }
        internal Modules.Teams TeamsInt { get; private set; }
        internal Modules.Users UsersInt { get; private set; }

        #endregion

        /// <summary>
        /// Must run before any module or ServerAPI is used. Calling it again replaces every module
        /// reference with a fresh instance, so state held by the previous modules is no longer
        /// reachable through this object.
        /// </summary>
        public void Init(IServerConnector serverConnector, ILocalCache localCache, IProductsProvider productsProvider)
        {
            ServerConnector = serverConnector;
            ProductsProvider = productsProvider;

            CategoriesInt = new Modules.Categories(this, localCache);
            ClientsInt = new Modules.Clients(this, localCache);
            DocumentsInt = new Modules.Documents(this, localCache);
            FilesInt = new Modules.Files(this, localCache);
            ImagesInt = new Modules.Images(this, localCache);
            LocalizationInt = new Modules.Localization(this, localCache);
            MailSenderInt = new Modules.MailSender(this);
            MessagesInt = new Modules.Messages(this, localCache);
            ProductsInt = new Modules.Products(this, localCache);
            SettingsInt = new Modules.Settings(this, localCache);
            TeamsInt = new Modules.Teams(this, localCache);
            UsersInt = new Modules.Users(this, localCache);
        }

        /// <summary>
        /// Forwards to the images module alone; the in-memory caches of the other modules are left
        /// as they are.
        /// </summary>
        public void ClearMemoryCache()
        {

            ImagesInt.ClearMemoryCache();
        }
    }
}
