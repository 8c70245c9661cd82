using IxvoNo.Attributes;
using IxvoNo.DTS.Enums;
using System.Collections.Generic;
using UnityEngine;
using IxvoNo.Common.Promises;
using System;
using System.Linq;
using IxvoNo.Interfaces.Legacy;
using IxvoNo.Data;
using System.IO;
using IxvoNo.Data.Enums;
using IxvoNo.Common;
using Timers = IxvoNo.Common.Timers;
using IxvoNo.Interfaces;
using IxvoNo.Root;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.RootInterfaces;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.ProductsBank {
    public class ProductsBankServer : ProductsBankBase, IProductsBank, IProductsProvider {
        public IStatefulEvent<float> DownloadProgress => downloadProgress;
        
        private readonly StatefulEventInt<float> downloadProgress = StatefulEventInt.Create(0f);
        private ThumbnailsAssetBundleKeeper thumbnailsAssetBundleKeeper = new();
        private LocalBundlesIndex localBundlesIndex;
        private IServerConnector serverConnector;
        private IProfile profile;
        private StateNode documentState;
        private IUIRoot uiRoot;
        private Dictionary<string,IPromise<AssetBundle>> cachedAssetBundles = new();
        private const string BundlesUnityCompatibilityFolderName = "Unity_6000_3_15F1";

        private bool splashScreenIsHidden = false;
        
        private void Start() {
            serverConnector = Root.Root.ServerConnector;
            serverConnector.State.OnValueChanged += ConnectionState_OnValueChanged;
            profile = Root.Root.Profile;
            profile.UserExists.OnValueChanged += UserExists_OnValueChanged;
            documentState = Core_old.GetDocumentState();
            documentState.OnNewDocumentOpened += OnNewDocumentOpened;
            uiRoot = Core_old.GetUIRoot();
            uiRoot.OnSplashScreenHide += OnSplashScreenHide;
        }
        
        private void OnDestroy() {
            serverConnector.State.OnValueChanged -= ConnectionState_OnValueChanged;
            profile.UserExists.OnValueChanged -= UserExists_OnValueChanged;
            documentState.OnNewDocumentOpened -= OnNewDocumentOpened;
            uiRoot.OnSplashScreenHide -= OnSplashScreenHide;
        }
        
        private void ConnectionState_OnValueChanged(ConnectionState state) {
            if (state == ConnectionState.ConnectedWithAuth && splashScreenIsHidden)  {
                UpdateProducts();
            }
        }

        private void OnNewDocumentOpened(Guid? documentId) {
            ClearCachedProducts();
        }

        private void UserExists_OnValueChanged(bool userExists) {
            if (userExists && splashScreenIsHidden) {
                UpdateProducts();
            }
        }

        private void OnSplashScreenHide() {
            splashScreenIsHidden = true;
            UpdateProducts();
        }

        protected override IPromise<GameObject> LoadProductFromBundle(Guid productId) {
            var result = new Deferred<GameObject>();
            
            var bundleFileName = BundleFileNameForProductId(productId);
            LoadBundle(bundleFileName, false).Done(assetBundle => {
            
                var assets = assetBundle.GetAllAssetNames();
                if(assets.Length != 1) {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.ProductsBanks_ProductsBankLoadProductError, $"asset bundle {bundleFileName} has {assets.Length} assets inside, but only one main asset expected");
                    result.Reject();
                    return;
                }
        
                GameObject asset = assetBundle.LoadAsset<GameObject>(assets[0]);
                if(asset == null) {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.ProductsBanks_ProductsBankLoadProductError, $"asset bundle {bundleFileName} don't contains any game object to load");
                    result.Reject();
                    return;
                }
                
                result.Resolve(asset);
            }).Fail(() => {
                Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.ProductsBanks_ProductsBankLoadProductError, $"asset bundle for product ID {productId} can't be found (expected file: {bundleFileName}). is it exists on server and available for client?");
                result.Reject();
            });
            return result;
        }

        protected override IPromise<Texture2D> LoadProductThumbnail(Guid productId) {
            Deferred<Texture2D> promise = new();
            if (localBundlesIndex == null) {
                Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.ProductsBanks_ProductsBankLoadProductError, $"bundles update in progress - can't resolve thumbnail right now");
                promise.Reject();
            }
            else {
                LocalBundlesIndex.BundleInfo info = localBundlesIndex.GetBundleInfo(NormalizeProductId(productId));
                if(info != null) {
                    string thumbnailAssetPath = info.ThumbnailPath;
                    if(!string.IsNullOrEmpty(thumbnailAssetPath)) {
                            var thumbnail = thumbnailsAssetBundleKeeper.GetTexture(thumbnailAssetPath);
                            if(thumbnail != null) {
                                promise.Resolve(thumbnail);
                            }
                            else {
                                Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.ProductsBanks_ProductsBankLoadProductError, $"thumbnail {thumbnailAssetPath} for product with Id {productId} not found in bundle");
                                promise.Reject();
                            }
                    }
                    else {
                        Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.ProductsBanks_ProductsBankLoadProductError, $"thumbnail path is empty for product with Id {productId} not found in bundle");
                        promise.Reject();
                    }
                }
                else {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.ProductsBanks_ProductsBankLoadProductError, $"product with Id {productId} not found for get thumbnail request");
                    promise.Reject();
                }
            }
            
            return promise;
        }

        private IPromise<AssetBundle> LoadThumbnailsBundle() {
            var result = new Deferred<AssetBundle>();
            LoadBundle("thumbnails", true).Done(bundle => {
                result.Resolve(bundle);
            }).Fail(() => {
                Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.ProductsBanks_ProductsBankLoadProductError, $"asset bundle for thumbnails can't be found. is it exists on server and available for client?");
                result.Reject();
            });
            return result;
        }

        public IPromise<List<string>> GetAllAvailableBundleIds() {
            Deferred<List<string>> deferred = new Deferred<List<string>>();
            LoadBundlePackMetaData().Done(packData => {
                deferred.Resolve(packData.GetAllBundleIds());
            }).Fail(() => {
                deferred.Reject();
            });
            return deferred;
        }

        protected override IPromise<bool> CheckProductsAvailability(List<Guid> productIds,
            bool sendErrorAboutMissingProduct) {
            try {
                return Deferred<bool>.Resolved(AvailableInCache(productIds, sendErrorAboutMissingProduct));
            }
            catch (Exception e) {
                return Deferred<bool>.Rejected(e);
            }
        }

        private bool AvailableInCache(List<Guid> productIds,
            bool sendErrorAboutMissingProduct) {
            if (localBundlesIndex == null) {
                Core_old.GetLogKeeper().LogError(typeof(ProductsBankServer), LocalizationKey.ProductsBanks_ProductsBankLoadProductError,
                    $"can't check products availability - bundles aren't loaded");
                throw new Exception($"can't check products availability - bundles aren't loaded");
            }
            
            bool allAreAvailable = localBundlesIndex.ExistsAll(productIds);
            if (sendErrorAboutMissingProduct && !allAreAvailable) {
                Core_old.GetLogKeeper().LogError(typeof(ProductsBankServer), LocalizationKey.ProductsBanks_ProductsBankLoadProductError,
                    $"not all products are available");
            }

            return allAreAvailable;
        }

        public override bool AvailableInCache(HashSet<Guid> productIds) {
            return AvailableInCache(new List<Guid>(productIds), false);
        }

        protected override IPromise<BundlePackMode> UpdateProductsInternal(List<Guid> requiredProducts) {
            LogMessage("-----> starting update process, products to download: {0}", requiredProducts.Count);
            
            Deferred<BundlePackMode> resultPromise = new();
            Deferred errorBarrier = new();
            
            LocalBundlesIndex oldLocalBundlesIndex = this.localBundlesIndex;
            resultPromise.Fail((System.Exception ex) => { this.localBundlesIndex = oldLocalBundlesIndex; });
            this.localBundlesIndex = null;
            
            string bundlesURL = null;
            string bundlesPackName = null;
            bool bundlesPackIsUpdated = true;
            bool bundlesDownloadedSuccessfully = false;
            BundlePackMetaData bundlePackMetaData = null;
            LocalBundlesIndex localBundlesIndex = null;
            HashSet<string> deleteBundlesCandidates = null;
            HashSet<string> downloadCandidatesBundles = null;
            HashSet<string> downloadCandidatesGroups = null;
            HashSet<string> newlyDownloadedBundles = null;
            
            errorBarrier
                .Done(() => UpdateProgress(0f, 0f, 1f)) // 0,0
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage("creating bundles directory (if not exists)"))
                .Then(() => CreateBundlesDirectoryIfNotExists())
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.001f, 0f, 1f)) // 0.001
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage("getting bundles URL to download bundles from"))
                .Then(() => GetBundlesURL().Done(url => bundlesURL = url))
                .Done(() => LogMessage("done: {0}", bundlesURL))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.004f, 0f, 1f)) // 0.004
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage("getting bundles pack name"))
                .Then(() => GetBundlesPackName().Done(name => bundlesPackName = name))
                .Done(() => LogMessage("done: {0}", bundlesPackName))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.007f, 0f, 1f)) // 0.007
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("comparing bundles pack name with previously downloaded"))
                .Then(() => CheckBundlesPackIsUpdated(bundlesPackName).Done(packIsUpdated => bundlesPackIsUpdated = packIsUpdated))
                .Done(() => LogMessage("done, bundles pack is updated on server side: {0}", bundlesPackIsUpdated))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.01f, 0f, 1f)) // 0.010
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage("loading or downloading bundles pack meta data"))
                .Then(() => LoadOrDownloadBundlePackMetaData(bundlesURL, bundlesPackName, bundlesPackIsUpdated).Done(data => bundlePackMetaData = data))
                .Done(() => LogMessage("done, bundles count in pack meta data: {0}", bundlePackMetaData.GetAllBundleIds().Count))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.02f, 0f, 1f)) // 0.020
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("loading local bundles index file"))
                .Then(() => LoadLocalBundlesIndex().Done(index => localBundlesIndex = index))
                .Done(() => LogMessage("done, bundles count in local index file: {0}", localBundlesIndex.GetStoredBundlesCount()))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.022f, 0f, 1f)) // 0.022
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage("removing indices for missed bundles"))
                .Then(() => RemoveMissedBundles(localBundlesIndex))
                .Done(() => LogMessage("done", localBundlesIndex.GetStoredBundlesCount()))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.025f, 0f, 1f)) // 0.025
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage("saving local bundles index file"))
                .Then(() => SaveLocalBundlesIndex(localBundlesIndex))
                .Done(() => LogMessage("done, bundles count in local index file: {0}", localBundlesIndex.GetStoredBundlesCount()))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.026f, 0f, 1f)) // 0.026
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("creating list of bundles to delete (bundles that removed from server but exists here)"))
                .Then(() => GenerateListOfUnneededBundles(localBundlesIndex, bundlePackMetaData).Done(candidates => deleteBundlesCandidates = candidates))
                .Done(() => LogMessage("done, bundles count in delete list: {0}", deleteBundlesCandidates.Count))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.028f, 0f, 1f)) // 0.028
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage("deleting bundles that aren't needed anymore"))
                .Then(() => DeleteBundles(localBundlesIndex, deleteBundlesCandidates))
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.030f, 0f, 1f)) // 0.030
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("saving local bundles index file"))
                .Then(() => SaveLocalBundlesIndex(localBundlesIndex))
                .Done(() => LogMessage("done, bundles count in local index file: {0}", localBundlesIndex.GetStoredBundlesCount()))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.032f, 0f, 1f)) // 0.032
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("creating list of bundles to download from server"))
                .Then(() => CreateDownloadCandidatesList(localBundlesIndex, bundlePackMetaData, requiredProducts).Done(candidates => downloadCandidatesBundles = candidates))
                .Done(() => LogMessage("done, bundles count to download from server: {0}", downloadCandidatesBundles.Count))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.035f, 0f, 1f)) // 0.035
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("creating list of bundle groups to download from server"))
                .Then(() => CreateListOfGroupsToDownload(downloadCandidatesBundles, bundlePackMetaData).Done(candidates => downloadCandidatesGroups = candidates))
                .Done(() => LogMessage("done, bundle groups count to download from server: {0}", downloadCandidatesGroups.Count))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.037f, 0f, 1f)) // 0.037
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("downloading groups"))
                .Then(() => DownloadGroups(bundlesURL, bundlesPackName, downloadCandidatesGroups, _progress => UpdateProgress(_progress, 0.037f, 0.790f))) // 0.037 - 0.800
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.800f, 0f, 1f)) // 0.800
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage("generating list of bundles we just downloaded to check hash sum"))
                .Then(() => GenerateListOfNewlyDownloadedBundles(downloadCandidatesGroups, downloadCandidatesBundles, bundlePackMetaData).Done(bundles => newlyDownloadedBundles = bundles))
                .Done(() => LogMessage("done, total bundles to check: {0}", newlyDownloadedBundles.Count))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.802f, 0f, 1f)) // 0.802
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("removing updating bundles"))
                .Then(() => DeleteBundles(localBundlesIndex, newlyDownloadedBundles))
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.810f, 0f, 1f)) // 0.810
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("saving local bundles index file"))
                .Then(() => SaveLocalBundlesIndex(localBundlesIndex))
                .Done(() => LogMessage("done, bundles count in local index file: {0}", localBundlesIndex.GetStoredBundlesCount()))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.813f, 0f, 1f)) // 0.813
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("downloading single bundles"))
                .Then(() => DownloadSingleBundles(bundlesURL, bundlesPackName, downloadCandidatesBundles, downloadCandidatesGroups, bundlePackMetaData, _progress => UpdateProgress(_progress, 0.813f, 0.890f))) // 0.813 - 0.890
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.900f, 0f, 1f)) // 0.900
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("unloading cached thumbnails if loaded and new version available"))
                .Then(() => UnloadThumbnailsAssetBundleOnUpdate(downloadCandidatesBundles))
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.905f, 0f, 1f)) // 0.905
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("unpacking groups"))
                .Then(() => UnpackGroups(downloadCandidatesGroups))
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.950f, 0f, 1f)) // 0.950
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("calculating md5 for bundles we downloaded"))
                .Then(() => CheckMD5(newlyDownloadedBundles, bundlePackMetaData, localBundlesIndex))
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.970f, 0f, 1f)) // 0.970
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("saving local bundles index file"))
                .Then(() => SaveLocalBundlesIndex(localBundlesIndex))
                .Done(() => LogMessage("done, bundles count in local index file: {0}", localBundlesIndex.GetStoredBundlesCount()))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.972f, 0f, 1f)) // 0.972
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("remembering successfully downloaded bundles pack name to skip it next time until it updated on server again"))
                .Then(() => RememberDownloadedBundlesPackName(bundlesPackName))
                .Done(() => LogMessage("done ({0})", bundlesPackName))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.973f, 0f, 1f)) // 0.973
                .Then(WaitBetweenSteps)
                
                .Fail(() => LogMessage("fail..."))
                .Done(() => bundlesDownloadedSuccessfully = true)
                .Fail(() => bundlesDownloadedSuccessfully = false)
                .Always(() => LogMessage("finalizing update process by checking our local storage for consistency"))
                .Always(() => {
                    FinalizeBundlesUpdateProcess(requiredProducts)
                        .Done(() => {
                            if(bundlesDownloadedSuccessfully) {
                                resultPromise.Resolve(BundlePackMode.Online);
                            }
                            else {
                                resultPromise.Resolve(BundlePackMode.Offline);
                            }
                        })
                        .Fail(ex => resultPromise.Reject(ex))
                        .Always(() => UpdateProgress(null))
                        
                        // frees up memory
                        .Always(() => Resources.UnloadUnusedAssets());
                });

            resultPromise
                .Done((result) => LogMessage("update process completed, bundles are ready, mode: {0}", result))
                .Fail(() => LogMessage("update process completed with errors, can't start with bundles"));
            
            // start all bundles update process
            errorBarrier.Resolve();
            return resultPromise;
        }

        private Deferred FinalizeBundlesUpdateProcess(List<Guid> requiredProducts) {
            Deferred result = new();
            Deferred errorBarrier = new();
            
            BundlePackMetaData bundlePackMetaData = null;
            LocalBundlesIndex localBundlesIndex = null;
            HashSet<string> deleteFilesCandidates = null;
            errorBarrier
                .Done(() => UpdateProgress(0.975f, 0f, 1f)) // 0.975
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage("loading local files index and local bundles meta data"))
                .Then(() => Deferred.All(
                    LoadLocalBundlesIndex().Done(index => localBundlesIndex = index),
                    LoadBundlePackMetaData().Done(data => bundlePackMetaData = data)))
                .Done(() => LogMessage("bundles in local storage: {0}, bundles in meta data: {1}", localBundlesIndex.GetStoredBundlesCount(), bundlePackMetaData.GetAllBundleIds().Count))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.980f, 0f, 1f)) // 0.980
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage("checking bundles consistency"))
                .Then(() => CheckBundlesConsistency(bundlePackMetaData, localBundlesIndex))
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.985f, 0f, 1f)) // 0.985
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage($"checking bundles availability (expecting {requiredProducts.Count} products to be ready)"))
                .Then(() => CheckBundlesAvailability(localBundlesIndex, bundlePackMetaData, requiredProducts))
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.990f, 0f, 1f)) // 0.990
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("generating list of unneeded files"))
                .Then(() => GenerateListOfUnneededFiles(localBundlesIndex).Done(candidates => deleteFilesCandidates = candidates))
                .Done(() => LogMessage("done, files to delete: {0}", deleteFilesCandidates.Count))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.992f, 0f, 1f)) // 0.992
                .Then(WaitBetweenSteps).Done(StartMeasure)
                
                .Done(() => LogMessage("deleting unneeded files"))
                .Then(() => DeleteFiles(deleteFilesCandidates))
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.994f, 0f, 1f)) // 0.994
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("deleting all directories, we don't use any"))
                .Then(() => DeleteAllDirectories())
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.996f, 0f, 1f)) // 0.996
                .Then(WaitBetweenSteps).Done(StartMeasure)

                .Done(() => LogMessage("loading thumbnails bundle into memory for faster access"))
                .Then(() => thumbnailsAssetBundleKeeper.LoadIfNeeded(LoadThumbnailsBundle))
                .Done(() => LogMessage("done"))
                .Done(() => LogMessage("completed in " + StopMeasure()))
                .Done(() => UpdateProgress(0.998f, 0f, 1f)) // 0.998
                .Then(WaitBetweenSteps)
                
                .Done(() => this.localBundlesIndex = localBundlesIndex)
                .Fail(() => LogMessage("fail..."))
                .Done(() => result.Resolve())
                .Fail((System.Exception ex) => result.Reject(ex));
            
            // start all bundles update process
            errorBarrier.Resolve();
            return result;
        }
        
        private IPromise CreateBundlesDirectoryIfNotExists() {
            string bundlesFolder = GetLocalBundlesFolder();
            if(!Directory.Exists(bundlesFolder)) {
                Directory.CreateDirectory(bundlesFolder);
            }
            return new Deferred().Resolve();
        }

        private IPromise<string> GetBundlesURL() {
            return Root.Root.Data.Settings.Get(GetBundlesURLKey());
        }

        private IPromise<string> GetBundlesPackName() {
            return Root.Root.Data.Settings.Get(GetBundlesPackNameKey());
        }

        private IPromise<bool> CheckBundlesPackIsUpdated(string bundlesPackName) {
            if(Root.Root.LocalCache.Typed.TryLoad(out CacheData cacheData)) {
                bool differs = !string.Equals(bundlesPackName, cacheData.downloadedBundlesPackName, StringComparison.CurrentCultureIgnoreCase);
                return Deferred<bool>.Resolved(differs);
            }
            return Deferred<bool>.Resolved(true);
        }

        private IPromise RememberDownloadedBundlesPackName(string bundlesPackName) {
            Root.Root.LocalCache.Typed.Save(new CacheData {downloadedBundlesPackName = bundlesPackName});
            return new Deferred().Resolve();
        }

        private IPromise<BundlePackMetaData> LoadOrDownloadBundlePackMetaData(string bundlesUrl, string bundlesPackName, bool bundlesPackIsUpdated) {
            Deferred<BundlePackMetaData> result = new();
            
            if (bundlesPackIsUpdated) {
                DownloadBundlePackMetaData(bundlesUrl, bundlesPackName).Done(pack => result.Resolve(pack)).Fail(ex => result.Reject(ex));
            }
            else {
                LoadBundlePackMetaData()
                    .Done(pack => result.Resolve(pack))
                    .Fail(
                        () => DownloadBundlePackMetaData(bundlesUrl, bundlesPackName).Done(pack => result.Resolve(pack))
                                                                                     .Fail(ex => result.Reject(ex)));
            }
            return result;
        }
        
        private IPromise<BundlePackMetaData> DownloadBundlePackMetaData(string bundlesUrl, string bundlesPackName) {
            Deferred<BundlePackMetaData> result = new();
            
            string filePath = GetStorageFilePath(bundlesPackName, null, "BundlesPackMetaData.json");
            DownloadTextFile(bundlesUrl, filePath, "BundlesPackMetaData.json", null).Done(fileBody => {
                var pack = BundlePackMetaData.GetFromJson(fileBody);
                result.Resolve(pack);
            }).Fail(ex => result.Reject(ex));
            
            return result;
        }
        
        private IPromise<BundlePackMetaData> LoadBundlePackMetaData() {
            Deferred<BundlePackMetaData> result = new();
            OpenTextFile("BundlesPackMetaData.json")
                .Done(file => result.Resolve(BundlePackMetaData.GetFromJson(file.BodyAsText)))
                .Fail(ex => result.Reject(ex));
            return result;
        }

        private IPromise<LocalBundlesIndex> LoadLocalBundlesIndex() {
            Deferred<LocalBundlesIndex> result = new();
            OpenTextFile("LocalBundlesIndex.json")
                .Done(file => result.Resolve(LocalBundlesIndex.GetFromJson(file.BodyAsText)))
                .Fail(() => result.Resolve(new LocalBundlesIndex()));
            return result;
        }

        private IPromise SaveLocalBundlesIndex(LocalBundlesIndex localBundleIndex) {
            return SaveTextFile(localBundleIndex.GetAsJson(), "LocalBundlesIndex.json", true);
        }


        private IPromise RemoveMissedBundles(LocalBundlesIndex localBundlesIndex) {
            Deferred result = new();
            GetAllExistingFileNames().Done(allFileNames => {
                foreach (var bundleId in localBundlesIndex.GetAllStoredBundleIds()) {
                    string lowerCaseBundleId = bundleId.ToLower();
                    string lowerCaseManifesId = GetBundleManifestFileName(bundleId).ToLower();
                    if (!allFileNames.Contains(lowerCaseBundleId) || !allFileNames.Contains(lowerCaseManifesId)) {
                        localBundlesIndex.Remove(bundleId);
                    }
                }
                result.Resolve();
            });
            return result;
        }

        /// <summary>
        /// candidates were stored on server before, but removed from server - so we need to delete them here.
        /// </summary>
        private IPromise<HashSet<string>> GenerateListOfUnneededBundles(LocalBundlesIndex localBundlesIndex,
            BundlePackMetaData bundlePackMetaData) {
            Deferred<HashSet<string>> result = new();
            
            HashSet<string> deleteCandidates = localBundlesIndex.GetAllStoredBundleIds();
            bundlePackMetaData.GetAllBundleIds().ForEach(x => deleteCandidates.Remove(x));
            
            result.Resolve(deleteCandidates);
            return result;
        }

        private IPromise DeleteBundles(LocalBundlesIndex localBundlesIndex, HashSet<string> deleteCandidates) {
            Deferred deferred = new();
            IPromise chain = deferred;

            foreach (var deleteCandidate in deleteCandidates) {
                chain = chain.Then(() => DeleteFile(deleteCandidate))
                             .Then(() => DeleteFile(GetBundleManifestFileName(deleteCandidate)))
                             .Done(() => localBundlesIndex.Remove(deleteCandidate))
                             .Then(WaitBetweenSteps);
            }
            
            deferred.Resolve();
            return chain;
        }

        /// <summary>
        /// all products, local bundles
        /// three different states here:
        /// - just different not available - need to download
        /// - bundle required, but not exists on server - need to report error about missing product
        /// - bundle exists and not exists on server - need to delete bundle
        /// </summary>
        private IPromise<HashSet<string>> CreateDownloadCandidatesList(LocalBundlesIndex localBundlesIndex, BundlePackMetaData bundlePackMetaData, List<Guid> allRequiredProducts) {
            Deferred<HashSet<string>> result = new();

            HashSet<string> downloadCandidates = localBundlesIndex.GetAllStoredBundleIds(); //generates all ids with lower case
            for (var i = 0; i < allRequiredProducts.Count; i++) {
                Guid productId = allRequiredProducts[i];
                string normalizedProductId = NormalizeProductId(productId);
                downloadCandidates.Add(NormalizeProductId(normalizedProductId)); // to not break down everything just download missing file/ something wrong with server
            }
            downloadCandidates.Add(NormalizeProductId("thumbnails"));
            
            foreach (string normalizedProductId in new List<string>(downloadCandidates)) {
                if(!bundlePackMetaData.BundleExists(normalizedProductId)) {
                    LogHelper.Collector.LogError(this, "bundle " + normalizedProductId + " required by client but not found in server bundle pack");
                    downloadCandidates.Remove(normalizedProductId); // let him say it to user later
                    continue;
                }

                LocalBundlesIndex.BundleInfo existingBundleInfo = localBundlesIndex.GetBundleInfo(normalizedProductId);
                if(existingBundleInfo == null) {
                    continue; // just new file - keep it inside list
                }
                if (!ExistingBundleNeedsUpdate(existingBundleInfo, bundlePackMetaData)) {
                    downloadCandidates.Remove(normalizedProductId);
                    continue; // just original file, not changed since last update - no needs to download it
                }
            }
            
            result.Resolve(downloadCandidates);
            return result;
        }

        private IPromise<HashSet<string>> CreateListOfGroupsToDownload(HashSet<string> downloadCandidates, BundlePackMetaData bundlePackMetaData) {
            Deferred<HashSet<string>> result = new();

            Dictionary<string, int> groupCounter = new Dictionary<string, int>();
            foreach (string bundleId in downloadCandidates) {
                string groupName = bundlePackMetaData.GetGroupForBundle(bundleId);
                if(!groupCounter.ContainsKey(groupName)) {
                    groupCounter.Add(groupName, 0);
                }
                groupCounter[groupName] += 1;
            }

            foreach (string groupName in new List<string>(groupCounter.Keys)) {
                if(groupCounter[groupName] <= 1) {
                    LogMessage("group {0} referenced by only {1} product(s), skipping", groupName, groupCounter[groupName]);
                    groupCounter.Remove(groupName); // if only one bundle referenced as needed then it's not reasonable to download whole group - one file is better
                }
                else {
                    LogMessage("group {0} referenced by {1} product(s), added to queue", groupName, groupCounter[groupName]);
                }
            }

            result.Resolve(new HashSet<string>(groupCounter.Keys));
            return result;
        }

        private IPromise DownloadGroups(string bundlesUrl, string bundlesPackName, HashSet<string> groupNames, Action<float> progressCallback) {
            Deferred deferred = new();
            IPromise chain = deferred;
            
            float progress = 0;
            float progressStep = 1f / groupNames.Count;
            progressCallback?.Invoke(progress);

            Action<float> innerProgressCallback = null;
            if (progressCallback != null) {
                innerProgressCallback = (_progress) => {
                    progressCallback(progress + _progress * progressStep);
                };
            }
            
            foreach (string groupName in groupNames) {
                string groupFileName = GetGroupArchiveFileName(groupName);
                string filePath = GetStorageFilePath(bundlesPackName, null, groupFileName);
                
                chain = chain.Then(() => DownloadBinaryFile(bundlesUrl, filePath, groupFileName, innerProgressCallback)
                                   .Done(fileBody => {
                                       LogMessage("archive {0} ({1} bytes) downloaded sucessfully", groupFileName, fileBody.Length);
                                       progress += progressStep;
                                       progressCallback?.Invoke(progress);
                                   }));
            }
            
            deferred.Resolve();
            return chain;
        }

        private IPromise DownloadSingleBundles(string bundlesUrl, string bundlesPackName, HashSet<string> bundleIds, HashSet<string> groupsToSkip, BundlePackMetaData bundlePackMetaData, Action<float> progressCallback) {
            Deferred deferred = new();
            IPromise chain = deferred;
            
            {
                float progress = 0f;
                progressCallback?.Invoke(progress);
            }
            
            int totalFilesToDownload = 0;
            int totalFilesDownloaded = 0;
            Action<float> innerProgressCallback = null;
            if (progressCallback != null) {
                innerProgressCallback = (_progress) => {
                    progressCallback((totalFilesDownloaded + _progress) / totalFilesToDownload);
                };
            }
            
            foreach (string bundleId in bundleIds) {
                string groupName = bundlePackMetaData.GetGroupForBundle(bundleId);
                if (groupsToSkip.Contains(groupName)) {
                    continue;
                }
                
                string bundleFileName = bundleId;
                string manifestFileName = GetBundleManifestFileName(bundleId);

                string bundleFilePath = GetStorageFilePath(bundlesPackName, groupName, bundleFileName);
                string manifestFilePath = GetStorageFilePath(bundlesPackName, groupName, manifestFileName);

                totalFilesToDownload += 2;
                chain = chain.Then(() => DownloadBinaryFile(bundlesUrl, bundleFilePath, bundleFileName, innerProgressCallback))
                            .Done(() => {
                                innerProgressCallback?.Invoke(1f);
                                totalFilesDownloaded++;
                            })
                            .Then(() => DownloadBinaryFile(bundlesUrl, manifestFilePath, manifestFileName, innerProgressCallback))
                            .Done(() => {
                                LogMessage("bundle {0} downloaded sucessfully", bundleId);
                                innerProgressCallback?.Invoke(1f);
                                totalFilesDownloaded++;
                            });
            }
            
            deferred.Resolve();
            return chain;
        }

        private IPromise UnpackGroups(HashSet<string> groupNames) {
            Deferred deferred = new();
            IPromise chain = deferred;
            
            foreach (var groupName in groupNames) {
                string groupFileName = GetGroupArchiveFileName(groupName);
                
                string bundlesFolder = GetLocalBundlesFolder();
                string filePath = Path.Combine(bundlesFolder, groupFileName);

                chain = chain.Then(() => ZipPacker.Unpack(filePath, bundlesFolder))
                             .Then(() => DeleteFile(groupFileName))
                             .Done(() => LogMessage("{0} unpacked", groupFileName));;
            }
            
            deferred.Resolve();
            return chain;
        }

        private IPromise<HashSet<string>> GenerateListOfNewlyDownloadedBundles(HashSet<string> groupNames, HashSet<string> bundleIds, BundlePackMetaData bundlePackMetaData) {
            Deferred<HashSet<string>> result = new();

            //DownloadSingleBundles could be executed previously, that's why here is this recalculation
            HashSet<string> bundlesToCheckMD5 = new HashSet<string>();
            foreach (string groupName in groupNames) {
                foreach (var bundleId in bundlePackMetaData.GetGroupBundles(groupName)) {
                    bundlesToCheckMD5.Add(NormalizeProductId(bundleId));
                }
            }
            foreach (string bundleId in bundleIds) {
                bundlesToCheckMD5.Add(NormalizeProductId(bundleId));
            }
            
            result.Resolve(bundlesToCheckMD5);
            return result;
        }

        private IPromise CheckMD5(HashSet<string> newlyDownloadedBundles, BundlePackMetaData bundlePackMetaData, LocalBundlesIndex localBundlesIndex) {
            Deferred deferred = new();
            IPromise chain = deferred;

            foreach (var bundleId in newlyDownloadedBundles) {
                chain = chain.Then(() => GetMD5(bundleId).Done(md5 => {
                    string thumbnailPath = bundlePackMetaData.GetThumbnailPathForBundle(bundleId);
                    localBundlesIndex.Set(bundleId, thumbnailPath, md5);
                }))
                             .Then(WaitBetweenSteps);
            }
            deferred.Done(GC.Collect);
            
            deferred.Resolve();
            return chain;
        }

        private IPromise<HashSet<string>> GenerateListOfUnneededFiles(LocalBundlesIndex localBundlesIndex) {
            Deferred<HashSet<string>> deferred = new();
            //data pack was updated and our bundles were updated - now we are going to check whats now on our storage is matching storage
            
            HashSet<string> requiredFileNames = new HashSet<string>();
            requiredFileNames.Add("BundlesPackMetaData.json".ToLower());
            requiredFileNames.Add("LocalBundlesIndex.json".ToLower());
            foreach (var bundleId in localBundlesIndex.GetAllStoredBundleIds()) {
                requiredFileNames.Add(bundleId.ToLower());
                requiredFileNames.Add(GetBundleManifestFileName(bundleId).ToLower());
            }
            
            GetAllExistingFileNames().Done(existingFileNames => {
                HashSet<string> deleteCandidates = new();
                foreach (var fileName in existingFileNames) {
                    if (!requiredFileNames.Contains(fileName.ToLower())) {
                        deleteCandidates.Add(fileName);
                    }
                }
                deferred.Resolve(deleteCandidates);
            }).Fail(() => {
                deferred.Reject();
            });
            return deferred;
        }

        private IPromise DeleteFiles(HashSet<string> deleteCandidates) {
            Deferred deferred = new();
            IPromise chain = deferred;

            foreach (var deleteCandidate in deleteCandidates) {
                chain = chain.Then(() => DeleteFile(deleteCandidate)).Then(WaitBetweenSteps);
            }
            
            deferred.Resolve();
            return chain;
        }

        private IPromise DeleteAllDirectories() {
            Deferred deferred = new();
            
            GetAllExistingDirectoryNames().Done(directoriesList => {
                IPromise chain = new Deferred().Resolve();
                foreach(var directory in directoriesList) {
                    chain = chain.Then(() => DeleteDirectory(directory));
                }
                chain.Done(() => deferred.Resolve()).Fail(ex => deferred.Reject(ex));
            });
            
            return deferred;
        }

        private IPromise CheckBundlesConsistency(BundlePackMetaData bundlePackMetaData, LocalBundlesIndex localBundlesIndex) {
            foreach (var bundleId in localBundlesIndex.GetAllStoredBundleIds()) {
                LocalBundlesIndex.BundleInfo localBundleInfo =
                    localBundlesIndex.GetBundleInfo(bundleId);
                if (bundlePackMetaData.Differs(localBundleInfo.BundleId, localBundleInfo.ThumbnailPath,
                    localBundleInfo.MD5)) {
                    return new Deferred().Reject(new Exception("CheckBundlesConsistency failed on bundle id " + localBundleInfo.BundleId));
                }
            }
            return new Deferred().Resolve();
        }



        private IPromise CheckBundlesAvailability(LocalBundlesIndex localBundlesIndex, BundlePackMetaData bundlePackMetaData, List<Guid> allRequiredProducts) {
            Deferred deferred = new();
            CreateDownloadCandidatesList(localBundlesIndex, bundlePackMetaData, allRequiredProducts)
                .Done(downloadCandidates => {
                    if(downloadCandidates.Count == 0) {
                        deferred.Resolve();
                        return;
                    }
                    foreach (var example in downloadCandidates) {
                        deferred.Reject(new Exception($"bundles count that are still missing: {downloadCandidates.Count} (example: {example})"));
                        return;
                    }
                }).Fail(ex => deferred.Reject(ex));
            return deferred;
        }
        
        private IPromise UnloadThumbnailsAssetBundleOnUpdate(HashSet<string> downloadCandidatesBundles) {
            if (downloadCandidatesBundles.Contains("thumbnails")) {
                cachedAssetBundles.Remove(NormalizeProductId("thumbnails"));
                return thumbnailsAssetBundleKeeper.Unload();
            }
            return new Deferred().Resolve();
        }

        private IPromise UpdateProgress(float? progress, float start = 0, float end = 1) {
            if (progress.HasValue) {
                progress = start + ((end - start) * progress.Value); // normalize progress to start-end range
            }
        
            downloadProgress.Set(progress ?? 1);
            return new Deferred().Resolve();
        }

        private IPromise WaitBetweenSteps() {
            return Timers.Timers.WaitOneFrame();
        }

        private SettingSharedKey GetBundlesPackNameKey() {
            if(Core_old.GetConfiguration().GetFlagForUseBundlesTesterVersion()) {
                return Application.platform == RuntimePlatform.IPhonePlayer
                    ? SettingSharedKey.BundlesPackName_Tester_WebGL
                    : SettingSharedKey.BundlesPackName_Tester_Standalone;
            }
            return Application.platform == RuntimePlatform.IPhonePlayer
                ? SettingSharedKey.BundlesPackName_Production_WebGL
                : SettingSharedKey.BundlesPackName_Production_Standalone;
        }
        
        private SettingSharedKey GetBundlesURLKey() {
            if(Core_old.GetConfiguration().GetFlagForUseBundlesTesterVersion()) {
                return Application.platform == RuntimePlatform.IPhonePlayer
                    ? SettingSharedKey.BundlesURL_Tester_WebGL
                    : SettingSharedKey.BundlesURL_Tester_Standalone;
            }
            return Application.platform == RuntimePlatform.IPhonePlayer
                ? SettingSharedKey.BundlesURL_Production_WebGL
                : SettingSharedKey.BundlesURL_Production_Standalone;
        }
        
        
        private string GetGroupArchiveFileName(string groupName) {
            return $"{groupName}.zip";
        }
        
        private string GetBundleManifestFileName(string bundleId) {
            return $"{bundleId}.manifest";
        }
        
        private string GetStorageFilePath(string bundlesPackName, string groupName, string fileName) {
            string relativePath = $"{bundlesPackName}/" +  
#if UNITY_STANDALONE_OSX
                "Standalone_OSX"
#else //UNITY_WEBGL
                "WebGL"
#endif
                ;
            if(!string.IsNullOrEmpty(groupName)) {
                relativePath += $"/{groupName}"; //archives are stored in virtual group folder, no need to create real folders for them (caching will work here)
            }
            relativePath += $"/{fileName}";
            return relativePath;
        }

        private string GetLocalBundlesFolder() {
            return Path.Combine(Application.persistentDataPath, Root.Root.GlobalConfig.appVersion, BundlesUnityCompatibilityFolderName, Defaults.FolderName_ProductBundles);
        }


        private IPromise<AssetBundle> LoadBundle(string bundleFileName, bool keepLoaded) {
            bundleFileName = NormalizeProductId(bundleFileName); // file name must be only lower case for WebGL platform
            if (!cachedAssetBundles.ContainsKey(bundleFileName)) {
                Deferred<AssetBundle> result = new();
                cachedAssetBundles.Add(bundleFileName, result);
                
                OpenBinaryFile(bundleFileName).Done(file => {
                    AssetBundle bundle = AssetBundle.LoadFromMemory(file.Body);
                    if(bundle == null) {
                        Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.ProductsBanks_ProductsBankLoadProductError, $"asset bundle {bundleFileName} can't be loaded.");
                        result.Reject();
                        return;
                    }
                    
                    if(!keepLoaded) {
                        Timers.Timers.Wait(15).Done(() => {
                            cachedAssetBundles.Remove(bundleFileName);
                            bundle.Unload(false);
                        });
                    }

                    result.Resolve(bundle);
                }).Fail(() => {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.ProductsBanks_ProductsBankLoadProductError, $"asset bundle {bundleFileName} can't be found. is it exists on server and available for client?");
                    cachedAssetBundles.Remove(bundleFileName);
                    result.Reject();
                });
                return result;
            }

            return cachedAssetBundles[bundleFileName];
        }
        
        private IPromise<string> DownloadTextFile(string bundlesURL, string filePath, string fileNameForLocalSave, Action<float> progressCallback) {
            Deferred<string> promise = new();

            string urlPath = $"{bundlesURL}/{filePath}";
            Core_old.GetWebDownloader().DownloadFileText(urlPath, progressCallback).Done(text => {
                if (!string.IsNullOrEmpty(fileNameForLocalSave)) {
                    SaveTextFile(text, fileNameForLocalSave , true);
                }
                promise.Resolve(text); 
            }).Fail(() => {
                Root.Root.Data.Files.Get(filePath)
                    .Done(file => promise.Resolve(file.BodyAsText))
                    .Fail(ex => promise.Reject(ex));
            });
            return promise;
        }

        private IPromise SaveTextFile(string fileBody, string fileName, bool allowOverwrite) {
            var filePath = Path.Combine(GetLocalBundlesFolder(), fileName);
            return Root.Root.FileSystemIO.SaveFile(fileBody, filePath, allowOverwrite);
        }

        private IPromise<FileWrapper> OpenTextFile(string fileName) {
            var filePath = Path.Combine(GetLocalBundlesFolder(), fileName);
            return Root.Root.FileSystemIO.LoadFile(filePath);
        }
        
        private IPromise<byte[]> DownloadBinaryFile(string downloadBundlesURL, string filePath, string fileNameForLocalSave, Action<float> progressCallback) {
            Deferred<byte[]> promise = new();

            string urlPath = $"{downloadBundlesURL}/{filePath}";
            Core_old.GetWebDownloader().DownloadFileBinary(urlPath, progressCallback).Done(bytes => {
                if (!string.IsNullOrEmpty(fileNameForLocalSave)) {
                    SaveBinaryFile(bytes, fileNameForLocalSave, true);
                }
                promise.Resolve(bytes);
            }).Fail(() => {
                Root.Root.Data.Files.Get(filePath)
                    .Done(file => promise.Resolve(file.Body))
                    .Fail(ex => promise.Reject(ex));
            });
            return promise;
        }
        
        private IPromise SaveBinaryFile(byte[] fileBody, string fileName, bool allowOverwrite) {
            var filePath = Path.Combine(GetLocalBundlesFolder(), fileName);
            return Root.Root.FileSystemIO.SaveFile(fileBody, filePath, allowOverwrite);
        }

        private IPromise<FileWrapper> OpenBinaryFile(string fileName) {
            var filePath = Path.Combine(GetLocalBundlesFolder(), fileName);
            return Root.Root.FileSystemIO.LoadFile(filePath);
        }

        private IPromise<byte[]> GetMD5(string fileName) {
            var filePath = Path.Combine(GetLocalBundlesFolder(), fileName);
            return Root.Root.FileSystemIO.ComputeHashMD5(filePath);
        }

        private IPromise<HashSet<string>> GetAllExistingFileNames() {
            Deferred<HashSet<string>> deferred = new();
            var fileNames = Directory.GetFiles(GetLocalBundlesFolder());
            HashSet<string> fileNamesSet = new HashSet<string>(Array.ConvertAll(fileNames, fullName => Path.GetFileName(fullName).ToLower()));
            deferred.Resolve(fileNamesSet);
            return deferred;
        }

        private IPromise DeleteFile(string fileName) {
            var filePath = Path.Combine(GetLocalBundlesFolder(), fileName);
            return Root.Root.FileSystemIO.DeleteFile(filePath);
        }
        
        private IPromise<HashSet<string>> GetAllExistingDirectoryNames() {
            Deferred<HashSet<string>> deferred = new();
            var directoryNames = Directory.GetDirectories(GetLocalBundlesFolder());
            HashSet<string> directoryNamesSet = new HashSet<string>(directoryNames);
            deferred.Resolve(directoryNamesSet);
            return deferred;
        }
        
        private IPromise DeleteDirectory(string directoryName) {
            var filePath = Path.Combine(GetLocalBundlesFolder(), directoryName);
            return Root.Root.FileSystemIO.DeleteDirectory(filePath);
        }
        
        private bool ExistingBundleNeedsUpdate(LocalBundlesIndex.BundleInfo existingBundleInfo, BundlePackMetaData bundlePackMetaData) {
            return bundlePackMetaData.Differs(existingBundleInfo.BundleId,
                existingBundleInfo.ThumbnailPath, existingBundleInfo.MD5);
        }

        private DateTime startTime;
        private void StartMeasure() {
            startTime = DateTime.UtcNow;
        }

        private string StopMeasure() {
            return (DateTime.UtcNow - startTime).TotalSeconds.ToString("#,##0.00") + " seconds";
        }

        private class ThumbnailsAssetBundleKeeper {
            AssetBundle thumbnailsAssetBundle;

            public IPromise Unload() {
                if(thumbnailsAssetBundle) {
                    thumbnailsAssetBundle.Unload(true);
                    thumbnailsAssetBundle = null;
                }
                return new Deferred().Resolve();
            }

            public IPromise LoadIfNeeded(Func<IPromise<AssetBundle>> thumbnailsBundleLoader) {
                if (thumbnailsAssetBundle) {
                    return new Deferred().Resolve();
                }
                return thumbnailsBundleLoader()
                    .Done(bundle => thumbnailsAssetBundle = bundle);
            }
            
            public Texture2D GetTexture(string thumbnailPath) {
                if(thumbnailsAssetBundle) {
                    return thumbnailsAssetBundle.LoadAsset<Texture2D>(thumbnailPath);
                }
                else {
                    Core_old.GetLogKeeper().LogError(typeof(ProductsBankServer), LocalizationKey.ProductsBanks_ProductsBankLoadProductError, $"thumbnails asset bundle not found or not loaded");
                    return null;
                }

            }
        }
    }
}
