/*
 * Builds every service once in Awake and publishes it through a static property with a private
 * setter, so other code can read Root's properties only after this object has awoken. Each Init
 * call receives services created by earlier statements, so the order of statements in Awake is a
 * dependency order and must be kept when adding or moving a service. The camera controller is the
 * only service taken from a scene reference rather than created here.
 */
using System;
using IxvoNo.Configuration;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Legacy;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityTools.UnityRuntime.Cache;

namespace IxvoNo.Root
{
    /// <summary>
    /// The composition root: on Awake it creates each service on its own object, in the order their Init methods need
    /// (settings from Resources, local resources and cache, clipboard, server connector, data, profile, opened document,
    /// input, file system, camera), and hands them out statically. It sits in the first scene before anything Starts.
    /// </summary>
    public class Root : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned in the inspector, because Awake calls Init on it directly with no null
        /// check.
        /// </summary>
        [SerializeField] private IxvoNo.CameraController.CameraController cameraController;
        /// <summary>
        /// Used only as an argument to the input manager's Init.
        /// </summary>
        [SerializeField] private EventSystem eventSystem;

        public static GlobalConfig GlobalConfig { get; private set; }
        public static ClientConfig ClientConfig { get; private set; }
        public static int SessionId { get; private set; }
        public static ILocalResources LocalResources { get; private set; }
        public static ILocalCache LocalCache { get; private set; }
        public static CacheManager CacheManager { get; private set; }
        public static IClipboard Clipboard { get; private set; }
        public static IServerConnector ServerConnector { get; private set; }
        public static IData Data { get; private set; }
        public static IProfile Profile { get; private set; }
        public static IOpenedDocument OpenedDocument { get; private set; }
        public static IInputManager InputManager { get; private set; }
        public static IFileSystemIO FileSystemIO { get; private set; }
        public static ICameraController CameraController { get; private set; }

        private void Awake()
        {
            // Each asset must be named exactly like its type and sit in a Resources folder;
            // Resources.Load returns null when it is missing, and that null is then passed to
            // every Init below.
            GlobalConfig = Resources.Load<GlobalConfig>(nameof(GlobalConfig));
            ClientConfig = Resources.Load<ClientConfig>(nameof(ClientConfig));
            // Random.Next's upper bound is exclusive, so the id lies in 1..int.MaxValue-1 and is
            // never zero or negative; it changes on every launch and reaches the server connector.
            SessionId = new System.Random().Next(1, int.MaxValue);

            LocalResources = Add<IxvoNo.LocalResources.LocalResources>();
            LocalCache = Add<IxvoNo.LocalCache.LocalCache>();
            // The cache is initialised before CacheManager wraps it and before the connector, data
            // and profile receive it.
            LocalCache.Init(GlobalConfig);
            CacheManager = new CacheManager(LocalCache);
            Clipboard = Add<IxvoNo.Clipboard.Clipboard>();

            ServerConnector = Add<IxvoNo.ServerConnector.ServerConnector>();
            ServerConnector.Init(SessionId, GlobalConfig, ClientConfig, LocalCache);
            Data = Add<IxvoNo.Data.Data>();
            // An explicit cast, so it throws if the products bank does not implement
            // IProductsProvider.
            Data.Init(ServerConnector, LocalCache, (IProductsProvider)Core_old.GetProductsBank());
            Profile = Add<IxvoNo.Profile.Profile>();
            Profile.Init(Data, ServerConnector, LocalCache, ClientConfig);

            OpenedDocument = Add<IxvoNo.OpenedDocument.OpenedDocument>();
            OpenedDocument.Init(GlobalConfig, ClientConfig);
            InputManager = Add<IxvoNo.InputManager.InputManager>();
            InputManager.Init(GlobalConfig.input, Clipboard, eventSystem);
            FileSystemIO = Add<IxvoNo.FileSystemIO.StandaloneIO.FileSystemIOSimple>();
            FileSystemIO.Init(Core_old.GetLocalization());

            // Initialised last because it needs data, input and the opened document, which are all
            // created above.
            CameraController = cameraController;
            CameraController.Init(GlobalConfig, ClientConfig, Data, InputManager, OpenedDocument);
        }

        /// <summary>Each service on its own child object, named after it.</summary>
        private T Add<T>() where T : Component
        {
            // Each service becomes a child of Root, so destroying Root destroys all the services
            // it created.
            var service = new GameObject(typeof(T).Name);
            service.transform.SetParent(transform);
            return service.AddComponent<T>();
        }
    }
}
