/*
 * Drives the application's form-based UI: it loads form instances, shows and layers them, closes
 * and destroys them, and connects each form's callbacks to document, account, team and settings
 * operations. ShowForm adds the forms it creates to currentlyInstantiatedForms, and CloseForm
 * moves a form into currentlyClosingForms while it hides. HideForm and HideAllForms run their
 * continuation only after that closing list is empty and unused assets are unloaded, and this is
 * how one screen hands over to the next. Forms that register themselves are kept in a second list
 * sorted by UI layer, and the form lookups search both lists. Document work goes through
 * StateController and the on* delegates that the owning code assigns, while Update autosaves the
 * open document on a timer. ApplyStateController must run before initialization can proceed.
 */
using IxvoNo.API.Enums;
using UnityExtensions.NodeSystem;
using UnityEngine;
using System.Collections.Generic;
using System;
using IxvoNo.Common;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Utility;
using IxvoNo.Common.Promises;
using IxvoNo.Data;
using IxvoNo.DTS.Localization;
using IxvoNo.DTS.Exceptions;
using IxvoNo.API;
using IxvoNo.Common.Serialization;
using IxvoNo.uGUIForms;
using IxvoNo.Configuration;
using IxvoNo.Data.Enums;
using IxvoNo.Helpers;
using IxvoNo.Network;
using IxvoNo.SceneControllers;
using IxvoNo.UI.Common;
using IxvoNo.UI.Forms;
using UnityEngine.Rendering.HighDefinition;
using IxvoNo.Interfaces;
using IxvoNo.RootInterfaces;
using Document = IxvoNo.uGUIForms.Document;
using ProductsList = IxvoNo.uGUIForms.ProductsList;

namespace IxvoNo.NodeSystem.Nodes
{
    public class UI : NodeBase, IUIRoot
    {
        #region Variables

        /// <summary>
        /// Document state node set by ApplyStateController. Most document paths below read
        /// CurrentDocument or call SetNewCurrentDocument on it without a null check, so it must be
        /// set before any form opens.
        /// </summary>
        private StateNode StateController;
        /// <summary>
        /// Cached in Initialize so that OnDestroy unsubscribes from the same connector instance it
        /// subscribed to.
        /// </summary>
        private IxvoNo.Interfaces.IServerConnector serverConnector;
        /// <summary>
        /// Last position reported by the options menu through its position callback. It is passed
        /// back into each new OptionsMenu so the quick menu reopens where it was left. It stays
        /// null until the first report.
        /// </summary>
        private Vector2? quickMenuPosition;

        #region Filters

        /// <summary>
        /// Category and name filters of the products list, written by the ProductsList callbacks
        /// and fed into the next ProductsList, so a reopened list keeps the previous filtering.
        /// </summary>
        private string productListCategoryFilter;
        private string productListNameFilter;
        #endregion

        /// <summary>
        /// Forms created by ShowForm that are not closing, in the order they were added. The last
        /// element is the newest form and is the only one that receives input commands.
        /// </summary>
        private List<uGUIForms.Base> currentlyInstantiatedForms = new List<uGUIForms.Base>();
        /// <summary>
        /// Forms whose Hide transition is still running. WaitForClosingFormsAndRun_Coroutine waits
        /// until this list is empty before it runs any continuation.
        /// </summary>
        private List<uGUIForms.Base> currentlyClosingForms = new List<uGUIForms.Base>();

        /// <summary>
        /// Last product selection pushed in through SelectedProductsChanged or an options-menu
        /// override. It is replayed into Document, OptionsMenu and Artboard forms created later,
        /// and reset to null when a document is opened or closed.
        /// </summary>
        private ProductsSelectionPack productsSelectedCache;

        /// <summary>
        /// Mode the MainMenu is initialized with. The list, document, PDF-settings and team screens
        /// update it so the main menu reopens on the last section visited.
        /// </summary>
        private MainMenu.Mode currentMenuMode = MainMenu.Mode.Document;

        /// <summary>
        /// Time of the last save request or document load. Update autosaves once
        /// Defaults.DocumentAutosavePeriodInSeconds have passed since this moment. Starting at
        /// UtcNow makes the first autosave wait a full period.
        /// </summary>
        private DateTime lastDocumentSaveTimeUTC = DateTime.UtcNow;

        /// <summary>
        /// Read from the TestTools entry of the local cache in Initialize, and off unless that
        /// entry enables it.
        /// </summary>
        private bool debugUI = false;

        private bool _isPdfBusy;

        /// <summary>
        /// Created lazily by GetRootTransformForUIForms and then reused.
        /// </summary>
        private IxvoNo.UI.Common.RootForForms rootForForms;

        /// <summary>
        /// Writes to the Unity log only when debugUI was enabled through TestTools.
        /// </summary>
        private void DebugLog(string msg)
        {
            if (debugUI)
            {
                Debug.Log(msg);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// True while any form in currentlyInstantiatedForms is an OptionsMenu. It is recomputed
        /// after every show and close, and OnOptionsMenuStateChanged is raised after each
        /// recomputation. uGUI_OptionsMenu also sets it to true once the menu has initialized.
        /// </summary>
        public bool OptionsMenuOpenedState { get; private set; }

        /// <summary>
        /// These delegates have private getters and are set by the owning code. They are invoked
        /// without null checks, so each must be assigned before the UI path that calls it can run.
        /// </summary>
        public Action<Guid> onDocumentOpened { private get; set; }
        public Action onNullDocumentOpened { private get; set; }
        public Action onDocumentPropertiesChanged { private get; set; }
        public Action onCloseDocument { private get; set; }
        public Action onClearAllArtboardsCommand { private get; set; }
        /// <summary>
        /// Saves the document with the given id and reports the outcome. SaveCurrentDocument and
        /// SaveCurrentDocumentAsNew treat ServerResponseIsSuccess as success and take the Guid as
        /// the new parent revision id.
        /// </summary>
        public Action<Guid, Action<IxvoNo.API.Enums.ServerError, System.Guid?>> onSaveDocument { private get; set; }
        /// <summary>
        /// uGUI_ProductsList always passes 0 for the float. The bool is false when a product is
        /// picked and the list closes, and true when the list's other placement callback fires and
        /// the list stays open.
        /// </summary>
        public Action<Guid, float, bool> onProductPlacedOnScene { private get; set; }
        public Action<PointerEventTypes, UnityEngine.EventSystems.PointerEventData> onInputEvent { private get; set; }

        /// <summary>
        /// Initialized with empty delegates so they can be raised without a null check even when
        /// nobody subscribed.
        /// </summary>
        public event Action OnSplashScreenAnimationCompleted = delegate { };
        public event Action OnSplashScreenHide = delegate { };
        public event Action OnOptionsMenuStateChanged = delegate { };

        /// <summary>
        /// The options menu rotation callback passes its value as the first argument and always
        /// null as the second.
        /// </summary>
        public Action<float?, float?> onSelectedProductRotationChanged { private get; set; }

        public Action<UnityEngine.EventSystems.PointerEventData> onCopySelectedGroup { private get; set; }
        public Action onDeleteSelectedProducts { private get; set; }
        public Action<int> onGroupDraggableButtonTouch { private get; set; }
        public Action onGroupUngroupCommand { private get; set; }
        /// <summary>
        /// The getter is public, unlike its neighbours. uGUI_Document and uGUI_Artboard invoke it
        /// with false before leaving the current view.
        /// </summary>
        public Action<bool> onSetSelectionWidgetsState { get; set; }
        public Action onRemoveSelection { private get; set; }

        /// <summary>
        /// The callback receives the floor artboard as a nullable value. When it arrives as null,
        /// uGUI_OptionsMenu opens no artboard form.
        /// </summary>
        public Action<Action<ProductControllerOptionBannerMulti>> onSceneFloorArtboardNeeded { private get; set; }
        public Action onStartSelfTest { private get; set; }

        /// <summary>
        /// The first action receives a localization key to show when the upload cannot proceed, and
        /// the second receives the uploaded image id and texture. UploadImageRequest supplies both.
        /// </summary>
        public Action<Action<LocalizationKey>, Action<System.Guid, Texture2D>> onImageUploadRequest { private get; set; }

        /// <summary>
        /// Состояние формирования PDF в данный момент.
        /// Используется для того, чтобы в случае, когда документ сменился, а PDF свои еще не закончил генерировать, передать состояние в интерфейс
        /// После чего интерфейс в зависмости от статуса может в реальном времени реагировать выключая кнопку или включая если пользователь вернется обратно
        /// </summary>
        public bool IsPdfBusy
        {
            get => _isPdfBusy;
            set
            {
                // Setting the same value again returns early, so the Document form is not touched
                // needlessly.
                if (_isPdfBusy == value)
                {
                    return;
                }

                _isPdfBusy = value;

                
                // Only an existing Document form is updated here. A Document form created later
                // picks the value up in uGUI_Document after its initialization.
                ExecuteOnFormIfExists<IxvoNo.uGUIForms.Document>(f =>
                {
                    f.IsPdfBusy = _isPdfBusy;
                });
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Both entries become true only after ApplyStateController has set the instance field and
        /// the static field that forms read.
        /// </summary>
        protected override bool[] EverythingIsReadyForInit()
        {
            return new bool[] { StateController != null, uGUIForms.Base.stateController != null };
        }

        protected override void Initialize()
        {
            // The connector and auth event subscriptions are removed again in OnDestroy.
            serverConnector = Root.Root.ServerConnector;
            serverConnector.NewMailAvailable.OnValueChanged += NewMailAvailable_OnValueChanged;
            Root.Root.Profile.Authentication.OnAutoLoginFailed += AutoLoginFailed;

            // The busy indicator is created first, so ShowRetryButton, which waits for a
            // BusyIndicator, can find it.
            uGUI_BusyIndicator();

            // When no TestTools entry is cached, debugUI keeps its default of false.
            if (Root.Root.LocalCache.Typed.TryLoad<TestTools>(out TestTools testTools))
            {
                debugUI = testTools.debugUI;
            }

            // Commands from the input manager are routed to the newest form by HandleCommand.
            Root.Root.InputManager.OnCommand += HandleCommand;
        }

        /// <summary>
        /// Unsubscribes through the cached connector, because Root.Root.ServerConnector could
        /// return a different instance by now.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            serverConnector.NewMailAvailable.OnValueChanged -= NewMailAvailable_OnValueChanged;
            Root.Root.Profile.Authentication.OnAutoLoginFailed -= AutoLoginFailed;
        }

        /// <summary>
        /// Subscribes lambdas to profile and document events. They cannot be removed later, and
        /// calling this method again adds a second set of handlers. Team changes refresh the
        /// Document and MainMenu forms, and user changes refresh only the MainMenu.
        /// </summary>
        public void ApplyDataBankAndLocalizator()
        {
            Root.Root.Profile.CurrentTeamInfo.OnValueChanged += (teamInfo) =>
            {
                ExecuteOnFormIfExists<IxvoNo.uGUIForms.Document>(f =>
                {
                    f.UpdateCurrentTeamData();
                });
                ExecuteOnFormIfExists<IxvoNo.uGUIForms.MainMenu>(f =>
                {
                    f.UpdateCurrentTeamData();
                });
            };
            Root.Root.Profile.CurrentUserInfo.OnValueChanged += (userInfo) =>
            {
                ExecuteOnFormIfExists<IxvoNo.uGUIForms.MainMenu>(f =>
                {
                    f.UpdateCurrentUserData(userInfo);
                });
            };

            Root.Root.Data.Documents.OnDeleted += (GuidSerializable docId) =>
            {
                // A deletion only matters when it hits the document that is open. In that case the
                // UI closes it and falls back to the no-document main menu.
                if (StateController.CurrentDocument.HasValue)
                {
                    if (StateController.CurrentDocument.Value.id == docId)
                    {
                        OpenNullDocument(null);
                    }
                }
            };
        }

        /// <summary>
        /// The same node is also stored in the static uGUIForms.Base.stateController, so all forms
        /// share it, and both assignments satisfy EverythingIsReadyForInit.
        /// </summary>
        public void ApplyStateController(StateNode stateController)
        {
            StateController = stateController;
            uGUIForms.Base.stateController = stateController;
        }

        /// <summary>
        /// Chooses the first screen. A known last user gets the short login. Without one, the full
        /// login opens when sign-up is disabled in the configuration, and the sign-up/sign-in
        /// choice opens otherwise.
        /// </summary>
        public void ShowFirstForm(UserInfoLight? lastKnownUser)
        {
            if (lastKnownUser != null)
            {
                uGUI_LoginHalf(lastKnownUser.Value);
                return;
            }

            if (!Core_old.GetConfiguration().GetAllowSignUpFlag())
            {
                uGUI_LoginFull(string.Empty);
            }
            else
            {
                uGUI_SignUpSignIn();
            }
        }

        /// <summary>
        /// The exception itself is not shown. After the user confirms the message, Logout(true,
        /// null) forgets the user, so the full login form follows.
        /// </summary>
        private void AutoLoginFailed(Exception ex)
        {
            ShowAutoLoginFailedMessage(() => Logout(true, null));
        }
        /// <summary>
        /// Only the last element of currentlyInstantiatedForms, the most recently added form still
        /// open, gets the command. Registered forms in instantiatedForms are not asked, and with no
        /// tracked forms the command is dropped.
        /// </summary>
        private void HandleCommand(IxvoNo.Configuration.InputConfig.Command command)
        {
            if (currentlyInstantiatedForms.Count > 0)
            {
                currentlyInstantiatedForms[currentlyInstantiatedForms.Count - 1].HandleCommand(command);
            }
        }
        #endregion

        #region Forms control

        #region Predefined forms
        /// <summary>
        /// PopupMessage is created before Background so messages have a host early. The
        /// WelcomeScreen hook waits, frame by frame, until that screen exists and then lets it
        /// hide.
        /// </summary>
        public void PrepareFirstForm()
        {
            uGUI_PopupMessage();
            uGUI_Background();

            ExecuteOnFormWhenItAppears<IxvoNo.UI.Forms.WelcomeScreen>((form) => form.AllowToHide());
        }
        #endregion

        /// <summary>
        /// Only a change to true triggers a mail check, and nothing happens when no PopupMessage
        /// form exists.
        /// </summary>
        private void NewMailAvailable_OnValueChanged(bool newMailAvailable)
        {
            if (newMailAvailable)
            {
                ExecuteOnFormIfExists<PopupMessage>((msgFrom) => msgFrom.CheckMailAndShowMessages());
            }
        }

        /// <summary>
        /// Loads a new instance of T and runs onInitPromise on it, if given. After initialization
        /// it orders the form's canvas by UI layer, adds the form to currentlyInstantiatedForms and
        /// shows it. Earlier instances of the same type are closed only after the new form's Show
        /// completes, so a replacement covers its predecessor before that one goes away. customPath
        /// is passed to LocalResources to select a different prefab.
        /// </summary>
        public void ShowForm<T>(Func<T, IPromise> onInitPromise, string customPath = null) where T : uGUIForms.Base
        {
            DebugLog("UI window create command received: " + typeof(T).Name);

            var newForm = Root.Root.LocalResources.GetInstance<T>(null, true, customPath);

            // Forms at the banner layer or above hide all overlay windows first.
            if (newForm.myUILayer >= UILayers.Layer5Banners)
                Core.Core.WindowsManager.Overlay.HideAll();

            // Every ShowForm call hides everything under BelnoMex.Core.UIController, whatever the
            // form's layer.
            BelnoMex.Core.UIController.HideAll();

            // Moves the new form to the Unity layer named "UI".
            newForm.gameObject.layer = LayerMask.NameToLayer("UI");

            // The chain starts from an unresolved Deferred and is resolved only at the end of the
            // method, after all handlers are attached.
            Deferred showPromise = new Deferred();
            IPromise initAndShow = showPromise;
            if (onInitPromise != null)
            {
                initAndShow = initAndShow.Then(() => onInitPromise(newForm));
            }

            initAndShow.Done(() =>
            {
                if (newForm.Canvas != null)
                {
                    // Canvas sorting follows the UI layer enum shifted down by 5. For example, a
                    // layer whose underlying value is 7 gets sortingOrder 2, and higher layers
                    // draw on top.
                    newForm.Canvas.sortingOrder = (int)newForm.myUILayer - 5;
                }
                else
                {
                    Debug.LogError("Canvas is null");
                }

                newForm.Hide(null, true);
                // Same-type forms are collected before the new form is added, so the new form is
                // never in destroyList.
                var destroyList = currentlyInstantiatedForms.FindAll(f => f is T);
                currentlyInstantiatedForms.Add(newForm);
                // Each old instance goes through CloseForm, which moves it to the closing list and
                // destroys it after its Hide finishes.
                newForm.Show(() => { destroyList.ForEach(x => CloseForm(x)); });
                DebugLog("UI window created: " + typeof(T).Name);

                OptionsMenuOpenedState = currentlyInstantiatedForms.Exists(f => f is OptionsMenu);
                OnOptionsMenuStateChanged();
            });

            // Resolving here starts the chain. If onInitPromise completes synchronously, the form
            // is shown before ShowForm returns, and otherwise it is shown later.
            showPromise.Resolve();
        }

        /// <summary>
        /// Closes every tracked form that is a T, derived types included. The continuation waits
        /// for all closing forms, not only these, and runs even when no T was open. Before onDone,
        /// WindowsManager is told a legacy form was hidden.
        /// </summary>
        private void HideForm<T>(Action onDone = null) where T : uGUIForms.Base
        {
            var instancesToHide = currentlyInstantiatedForms.FindAll(f => f is T);
            foreach (var instanceToHide in instancesToHide)
            {
                CloseForm(instanceToHide);
            }
            WaitForClosingFormsAndRun(() =>
            {
                Core.Core.WindowsManager.HandleHidingLegacyGuiForm();
                onDone?.Invoke();
            });
        }

        /// <summary>
        /// Hides the WindowsManager windows first. It then iterates a copy, because CloseForm
        /// removes entries from currentlyInstantiatedForms. Forms flagged IgnoreHideAllForms stay
        /// open, and onDone runs after every closing form has finished.
        /// </summary>
        private void HideAllForms(Action onDone)
        {
            Core.Core.WindowsManager.HideAll();
            foreach (var formBase in new List<uGUIForms.Base>(currentlyInstantiatedForms))
            {
                if (!formBase.IgnoreHideAllForms)
                {
                    CloseForm(formBase);
                }
            }
            WaitForClosingFormsAndRun(onDone);
        }

        /// <summary>
        /// The form leaves currentlyInstantiatedForms at once, so it no longer counts as open or
        /// receives commands, even while its hide transition runs. When Hide completes, the form is
        /// removed from the closing list, the options-menu state is refreshed, and its GameObject
        /// is destroyed.
        /// </summary>
        private void CloseForm(uGUIForms.Base form)
        {
            currentlyInstantiatedForms.Remove(form);
            currentlyClosingForms.Add(form);
            form.Hide(() =>
            {
                currentlyClosingForms.Remove(form);

                OptionsMenuOpenedState = currentlyInstantiatedForms.Exists(f => f is OptionsMenu);

                OnOptionsMenuStateChanged();

                DebugLog("UI window destroyed: " + form.GetType().Name);

                UnityEngine.Object.Destroy(form.gameObject);
                // Unloading after each destroy releases assets that only the destroyed form
                // referenced.
                Resources.UnloadUnusedAssets();
            }, false);
        }

        private void WaitForClosingFormsAndRun(Action whatToRun)
        {
            StartCoroutine(WaitForClosingFormsAndRun_Coroutine(whatToRun));
        }
        /// <summary>
        /// Polls once per frame until no form is closing, then waits for an asset unload to finish.
        /// The continuation therefore runs on a later frame, or right away when nothing is closing
        /// and the unload is already done.
        /// </summary>
        private System.Collections.IEnumerator WaitForClosingFormsAndRun_Coroutine(Action whatToRun)
        {
            while (currentlyClosingForms.Count > 0)
            {
                yield return null;
            }
            var unloader = Resources.UnloadUnusedAssets();
            while (!unloader.isDone)
            {
                yield return null;
            }
            whatToRun();
        }

        /// <summary>
        /// Runs synchronously. It takes the first T from currentlyInstantiatedForms and then the
        /// first T from instantiatedForms, so onFound runs zero, one or two times. It runs twice if
        /// a form of that type is in both lists.
        /// </summary>
        public void ExecuteOnFormIfExists<T>(Action<T> onFound) where T : IxvoNo.UI.Forms.Base
        {
            var found = currentlyInstantiatedForms.Find(x => x is T) as T;
            if (found != null)
            {
                onFound(found);
            }
            found = instantiatedForms.Find(x => x is T) as T;
            if(found != null)
            {
                onFound(found);
            }
        }

        /// <summary>
        /// Waits for a form of type T in either list, with no timeout. If none ever appears, the
        /// coroutine keeps polling for as long as this component runs coroutines.
        /// </summary>
        public void ExecuteOnFormWhenItAppears<T>(Action<T> onAppears) where T : IxvoNo.UI.Forms.Base
        {
            StartCoroutine(ExecuteOnFormWhenItAppears_Coroutine(onAppears));
        }
        private System.Collections.IEnumerator ExecuteOnFormWhenItAppears_Coroutine<T>(Action<T> onAppears) where T : IxvoNo.UI.Forms.Base
        {
            T form = null;
            while (form == null)
            {
                form = currentlyInstantiatedForms.Find(x => x is T) as T;
                if (form == null)
                {
                    form = instantiatedForms.Find(x => x is T) as T;
                }
                // The yield comes before the loop test, so onAppears runs on a later frame even
                // when the form already exists.
                yield return null;
            }
            onAppears(form);
        }
        #endregion

        #region Messages

        public void ShowMainMenu()
        {
            uGUI_MainMenu();
        }

        /// <summary>
        /// Функция показа сообщеня на сцене, при этом допускаются аргументы
        /// </summary>
        /// <param name="textKey"></param>
        /// <param name="args"></param>
        public void ShowMessageOK(LocalizationKey textKey, params object[] args)
        {
            uGUI_MessageOK(textKey, null, args);
        }

        /// <summary>
        /// The error is logged before it is mapped to a localization key and shown in a MessageOK
        /// form.
        /// </summary>
        public void ShowMessage(ServerError error, params object[] args)
        {
            LogHelper.Collector.LogError(this, $"showing error message: {error}");
            uGUI_MessageOK(ServerErrorToLocalizableKey.ToTextString(error), null, args);
        }

        /// <summary>
        /// The exception is logged in full, and only its localized text is shown to the user.
        /// </summary>
        public void ShowMessage(Exception ex, params object[] args)
        {
            LogHelper.Collector.LogException(ex);
            uGUI_MessageOK(ExceptionsLocalizator.ExceptionToText(ex), null, args);
        }

        /// <summary>
        /// These popup variants all wait until a PopupMessage form exists, which PrepareFirstForm
        /// creates. A call made before then is delivered once the form appears.
        /// </summary>
        public void ShowNotification(LocalizationKey message)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>((msgFrom) =>
            {
                msgFrom.ShowNotification(message);
            });
        }

        public void ShowMessagePopup(LocalizationKey message, params object[] args)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>((msgFrom) =>
            {
                msgFrom.ShowNotification(message, args);
            });
        }

        public void ShowError(ServerError error)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>((msgFrom) =>
            {
                msgFrom.ShowError(error);
            });
        }
        public void ShowErrorPopup(ServerError error)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>((msgFrom) =>
            {
                msgFrom.ShowError(error);
            });
        }
        public void ShowErrorPopup(Exception ex)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>((msgFrom) =>
            {
                msgFrom.ShowError(ex);
            });
        }
        public void ShowErrorPopup(LocalizationKey error, params object[] args)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>((msgFrom) =>
            {
                msgFrom.ShowError(error, args);
            });
        }
        /// <summary>
        /// Used by AutoLoginFailed, and onOK runs only after the message form has finished closing.
        /// </summary>
        public void ShowAutoLoginFailedMessage(Action onOK)
        {
            uGUI_MessageOK(LocalizationKey.pAutologinFailedMessage, onOK);
        }

        #endregion

        #region Images

        /// <summary>
        /// Hands the upload to onImageUploadRequest. When the handler reports a message key, that
        /// message is shown, and pressing OK starts the whole request again with the same onDone.
        /// The loop repeats until the handler reports success.
        /// </summary>
        public void UploadImageRequest(Action<Guid, Texture2D> onDone)
        {
            onImageUploadRequest(
                init =>
                {
                    uGUI_MessageOK(
                        init,
                        () => UploadImageRequest(onDone)
                    );
                },
                onDone
            );
        }
        #endregion

        #region Document controll
        /// <summary>
        /// Checked every frame. Once the period has passed, a save and reload starts if a document
        /// is open. The timer is reset either way, so with no document the check does not fire
        /// every frame. For example, with a period of 60 s and the last save at t = 0 s, the first
        /// frame after t = 60 s saves, and the next save is due at about t = 120 s.
        /// </summary>
        private void Update()
        {
            if (DateTime.UtcNow > lastDocumentSaveTimeUTC.AddSeconds(Defaults.DocumentAutosavePeriodInSeconds))
            {
                // A Nullable compared to null tests HasValue, so this skips the save when no
                // document is open.
                if (StateController.CurrentDocument != null)
                {
                    SaveCurrentDocumentAndLoadNewData();
                }
                lastDocumentSaveTimeUTC = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Forwarded only when a MainMenu form is open, and otherwise ignored.
        /// </summary>
        public void SetReportBugSendingState(bool isSending)
        {
            ExecuteOnFormIfExists<MainMenu>((form) => form.SetReportBugSendingState(isSending));
        }
        #endregion

        #region uGUI execute commands

        /// <summary>
        /// The selection is cached first so forms created later start with it.
        /// isCallbackAfterOptionsChanges is forwarded only to the OptionsMenu.
        /// </summary>
        public void SelectedProductsChanged(ProductsSelectionPack productsSelected, bool isCallbackAfterOptionsChanges)
        {
            productsSelectedCache = productsSelected;
            ExecuteOnFormIfExists<Document>((f) => f.SelectedProductsChanged(productsSelected));
            ExecuteOnFormIfExists<OptionsMenu>((f) => f.DocumentAndSelectedProductsChanged(productsSelected, isCallbackAfterOptionsChanges));
        }

        #region Panels without priority

        /// <summary>
        /// The report form gets a fresh callbacks object, so finishing it reports back to no parent
        /// form.
        /// </summary>
        public void ShowReportBugForm(string reportText)
        {
            uGUI_ReportBug(new ButtonProcessResultCallbacks(), reportText);
        }

        /// <summary>
        /// Returns a promise settled by the dialog. A completed dialog tells its callbacks another
        /// form will open and resolves with the result, and a failure rejects it. In both cases the
        /// dialog is hidden afterwards. ShowForm shows the dialog after initPromise completes.
        /// </summary>
        public IPromise<DialogOKCancelResults> ShowProductsReportInfoMeasurementUnitsEditorDialog(IxvoNo.DTS.SummaryReportSettings.Coverage settingsCoverage, string uploadingFileName)
        {
            var promise = new Deferred<DialogOKCancelResults>();

            ShowForm<ProductsReportInfoMeasurementUnitsEditorDialog>((form) =>
            {
                var initPromise = form.Initialize(settingsCoverage, uploadingFileName,
                    out IPromise<DialogOKCancelResults, ButtonProcessResultCallbacks> processPromise
                );

                processPromise
                    .Done(
                        (DialogOKCancelResults result, ButtonProcessResultCallbacks callbacks) =>
                        {
                            callbacks.ProcessedAndOpenAnotherForm();

                            promise.Resolve(result);
                        }
                    )
                    .Fail(() =>
                    {
                        promise.Reject();
                    })
                    .Always(() =>
                    {
                        HideForm<ProductsReportInfoMeasurementUnitsEditorDialog>();
                    });

                return initPromise;
            });

            return promise;
        }

        /// <summary>
        /// The welcome screen is created through WelcomeScreen.Create rather than ShowForm, so it
        /// never enters currentlyInstantiatedForms. The instance events OnSplashScreenHide and
        /// OnSplashScreenAnimationCompleted are raised when its promises complete.
        /// </summary>
        public void ShowWelcomeScreen()
        {
            WelcomeScreen.Create()
                .Done(welcomeScreen =>
                {
                    var result = welcomeScreen.Initialize();
                    result.OnHide.Done(() => OnSplashScreenHide());
                    result.OnAnimationCompleted.Done(() => OnSplashScreenAnimationCompleted());
                });
        }

        #endregion

        #endregion

        #region Others

        /// <summary>
        /// Creates the RootForForms instance on first use. Unity's bool conversion treats a
        /// destroyed instance as missing, so it is recreated then. Each call returns a new promise
        /// that resolves when that instance provides its transform.
        /// </summary>
        public IPromise<Transform> GetRootTransformForUIForms()
        {            
            var promise = new Deferred<Transform>();

            if (!rootForForms)
            {
                rootForForms = Root.Root.LocalResources.GetInstance<IxvoNo.UI.Common.RootForForms>(null, false, null);
            }
            rootForForms.GetRootTransformForForms().Done(rootForFormsTransform =>
            {
                promise.Resolve(rootForFormsTransform);
            });

            return promise;
        }

        #endregion

        #region Manage forms hierarchy

        /// <summary>
        /// Forms that register themselves through RegisterForm, kept sorted by myUILayer. The form
        /// lookups search this list after currentlyInstantiatedForms.
        /// </summary>
        List<IxvoNo.UI.Forms.Base> instantiatedForms = new List<IxvoNo.UI.Forms.Base>();

        /// <summary>
        /// After each addition the list is sorted by layer, and each form is moved to the end of
        /// its siblings in that order. Forms end up drawn in layer order, with the highest layer on
        /// top. For example, layers 2, 5, 3 give the sibling order 2, 3, 5. List.Sort is not
        /// stable, so forms that share a layer may swap places.
        /// </summary>
        public void RegisterForm(IxvoNo.UI.Forms.Base formComponent)
        {
            instantiatedForms.Add(formComponent);
            instantiatedForms.Sort((a, b) => a.myUILayer.CompareTo(b.myUILayer));

            for (int i = 0; i < instantiatedForms.Count; i++)
            {
                instantiatedForms[i].GetComponent<RectTransform>().SetAsLastSibling();
            }
        }

        /// <summary>
        /// Removing keeps the remaining forms sorted, so no reordering is needed.
        /// </summary>
        public void UnregisterForm(IxvoNo.UI.Forms.Base formComponent)
        {
            instantiatedForms.Remove(formComponent);
        }

        /// <summary>
        /// Forwarded only if a WelcomeScreen is found at this moment.
        /// </summary>
        public void SetWaitingForNICStatus(bool waiting)
        {
            ExecuteOnFormIfExists<WelcomeScreen>((form) => form.SetWaitingForNICStatus(waiting));
        }
        /// <summary>
        /// Returns at once. The returned promise follows the restart dialog's outcome once a
        /// WelcomeScreen has appeared and opened the dialog.
        /// </summary>
        public IPromise ShowApplicationRestartDialog()
        {
            Deferred promise = new Deferred();
            ExecuteOnFormWhenItAppears<WelcomeScreen>((form) => 
                form.ShowApplicationRestartDialog()
                    .Done(() => promise.Resolve())
                    .Fail(() => promise.Reject())
            );
            return promise;
        }

        #endregion

        /// <summary>
        /// Turns the busy indicator into a retry button. The promise resolves when that button is
        /// used, and nothing here rejects it.
        /// </summary>
        public IPromise ShowRetryButton()
        {
            var promise = new Deferred();

            ExecuteOnFormWhenItAppears<BusyIndicator>(form => form.ConvertToRetryButton(() => promise.Resolve()));

            return promise;
        }

        #region Screens

        #region Main

        /// <summary>
        /// Closes all forms, then in viewer mode shows only the Document form. Otherwise the
        /// Document form is shown only for the quick menu, followed by the OptionsMenu in either
        /// case. With isQuickMenu true the user gets the document view plus quick menu, and with
        /// false only the full options menu.
        /// </summary>
        private void ShowDocumentForm(bool isQuickMenu, Action onCancelNewDocument=null)
        {
            HideAllForms(() => 
            {
                if (Core_old.GetConfiguration().DocViewerMode)
                {
                    uGUI_Document();
                }
                else
                {
                    if (isQuickMenu)
                    {
                        uGUI_Document();
                    }

                    uGUI_OptionsMenu(isQuickMenu, onCancelNewDocument);
                }
            });
        }

        /// <summary>
        /// The flag passed on is true only for the my-documents list mode.
        /// </summary>
        private void uGUI_DocumentsList(MainMenu.Mode documentsListMode)
        {
            currentMenuMode = documentsListMode;

            IxvoNo.Core.Core.WindowsManager.ShowDocuments(documentsListMode == MainMenu.Mode.DocumentsMyList);
        }

        /// <summary>
        /// Creates and opens a new document. If it is cancelled, the user returns to the documents
        /// list that matches showOnlyMyDocuments.
        /// </summary>
        public void CreateDocument(bool showOnlyMyDocuments)
        {
            CreateAndOpenDocument(false, () => uGUI_DocumentsList(showOnlyMyDocuments ? MainMenu.Mode.DocumentsMyList : MainMenu.Mode.DocumentsAllList));
        }

        /// <summary>
        /// The current document is saved first, and the switch happens only if the save resolves.
        /// If the save is rejected, for example on an unexpected server error, the requested
        /// document is not opened.
        /// </summary>
        public void OpenDocument(Guid documentId)
        {
            SaveCurrentDocument().Done(() => 
            {
                StateController.SetNewCurrentDocument(
                    documentId, 
                    false,
                    () => OpenNullDocument(null)
                );
            });
            
        }

        /// <summary>
        /// Initializes the Document form with positional callbacks, whose order must match
        /// Document.Initialize. They cover going back to the main menu after saving, a plain save,
        /// saving and sending images, opening the full options menu, the products list, the quick
        /// options menu for the form's own selection, and the group drag and copy handlers. After
        /// initialization the cached selection and the PDF busy state are pushed in.
        /// </summary>
        private void uGUI_Document()
        {
            currentMenuMode = MainMenu.Mode.Document;

            ShowForm<IxvoNo.uGUIForms.Document>(
                (form) => form.Initialize(() => 
                    {
                        onSetSelectionWidgetsState(false);
                        SaveCurrentDocumentAndLoadNewData();
                        uGUI_MainMenu();
                    },
                    (callbacks) =>
                    {
                        SaveCurrentDocumentAndLoadNewData(() =>
                        {
                            callbacks.ProcessedAndReturnToThisForm();
                        });
                    },
                    (callbacks) =>
                    {
                        // The logo size is read before HideAllForms runs, because that call
                        // destroys this form before the continuation executes.
                        var teamLogoSizeCache = form.TeamLogoScreenSize;
                        HideAllForms(()=> 
                        {
                            SaveCurrentDocumentAndLoadNewData(() =>
                            {
                                // After the images are sent, the document view reopens with the
                                // quick menu. GetLatestRevisionId is read when the save finishes,
                                // so a document must still be open then.
                                BelnoMex.Core.ImagesSender.SendImages(
                                    () => ShowDocumentForm(isQuickMenu: true),
                                    teamLogoSizeCache, 
                                    StateController.CurrentDocument.Value.GetLatestRevisionId()
                                );
                            });
                        });
                        // The callbacks are told right away that another form follows, without
                        // waiting for hiding, saving or sending.
                        callbacks.ProcessedAndOpenAnotherForm();
                    },
                    () =>
                    {
                                onRemoveSelection();
                        ShowDocumentForm(isQuickMenu: false);
                    },
                    uGUI_ProductsList,
                    () => uGUI_OptionsMenu(true, null, form.CurrentProductsSelection),
                    onGroupDraggableButtonTouch,
                    onCopySelectedGroup
                )
                .Done(() => 
                {
                    form.SelectedProductsChanged(productsSelectedCache);
                })
                .Done(()=> 
                {
                    form.IsPdfBusy = IsPdfBusy;
                })
            );
        }

        /// <summary>
        /// Marks the OptionsMenu as showing the rename popup while the popup is open. Each of the
        /// popup's three choices hides the popup, signals that another form follows and clears that
        /// flag. The first choice only closes the popup. The second saves a copy as a new document
        /// with artboards, and the third saves a copy without them.
        /// </summary>
        private void uGUI_RenameOrSaveAsNew()
        {
            ExecuteOnFormIfExists<OptionsMenu>(f => f.DocumentRenamePopupIsOpened(true));
            
            ShowForm<RenameOrSaveAsNew>((form) => form.Initialize(
                (callbacks) =>
                {
                    HideForm<RenameOrSaveAsNew>();
                    callbacks.ProcessedAndOpenAnotherForm();
                    
                    ExecuteOnFormIfExists<OptionsMenu>(f => f.DocumentRenamePopupIsOpened(false));
                },
                (callbacks) =>
                {
                    HideForm<RenameOrSaveAsNew>(() => SaveCurrentDocumentAsNew(includeArtboards: true));
                    callbacks.ProcessedAndOpenAnotherForm();
                    
                    ExecuteOnFormIfExists<OptionsMenu>(f => f.DocumentRenamePopupIsOpened(false));
                },
                (callbacks) =>
                {
                    HideForm<RenameOrSaveAsNew>(() => SaveCurrentDocumentAsNew(includeArtboards: false));
                    callbacks.ProcessedAndOpenAnotherForm();
                    
                    ExecuteOnFormIfExists<OptionsMenu>(f => f.DocumentRenamePopupIsOpened(false));
                }
            ));
        }

        /// <summary>
        /// Creates a document record under the user's client id with a fresh Guid, makes it current
        /// and opens it with its forms. A cancel action is built only when the caller supplies one.
        /// It deletes the record just created, falls back to the no-document menu and then runs the
        /// caller's action.
        /// </summary>
        private void CreateAndOpenDocument(bool isQuickMenu, Action onCancelNewDocument=null)
        {
            Root.Root.Profile.UserDocuments.GetClientIdForNewDocuments().Done(
                clientId =>
                {
                    var documentId = Guid.NewGuid();

                    Root.Root.Data.Documents.Create(clientId, documentId);

                    Action deleteAndReturn = null;

                    if (onCancelNewDocument != null)
                    {
                        deleteAndReturn = () =>
                        {
                            Root.Root.Data.Documents.Delete(clientId, documentId);
                            OpenNullDocument(onCancelNewDocument);
                        };
                    }


                    StateController.SetNewCurrentDocument(
                        documentId,
                        true,
                        () => HideAllFormsAndOpenCurrentDocument(isQuickMenu, deleteAndReturn),
                        () => OpenNullDocument(null)
                    );
                }
            );
        }

        /// <summary>
        /// Refused with an error popup while the document lock is set. Otherwise a new record is
        /// created and the scene is saved under the new id, with artboards cleared first when they
        /// are excluded. On success the new revision becomes the parent and the new document opens.
        /// Any error is shown as a message, and the current document stays open.
        /// </summary>
        private void SaveCurrentDocumentAsNew(bool includeArtboards)
        {
            if (Root.Root.Profile.UserDocuments.DocumentLock.Value)
            {
                ShowError(ServerError.CantWriteReadOnlyDocument);
                return;
            }

            var documentId = Guid.NewGuid();
            Root.Root.Profile.UserDocuments.GetClientIdForNewDocuments().Done(
                clientId =>
                {

                    Root.Root.Data.Documents.Create(clientId, documentId);

                    if (includeArtboards == false)
                    {
                        onClearAllArtboardsCommand();
                    }

                    onSaveDocument(documentId, (saveRevisionError, newRevisionId) =>
                    {
                        if (saveRevisionError == ServerError.ServerResponseIsSuccess)
                        {
                            StateController.ParentRevisionId = newRevisionId;

                            StateController.SetNewCurrentDocument(
                                documentId,
                                false,
                                () => HideAllFormsAndOpenCurrentDocument(false),
                                () => OpenNullDocument(null)
                            );
                        }
                        else
                        {
                            ShowMessage(saveRevisionError);
                        }
                    });
                });
        }

        /// <summary>
        /// Closes all forms and then leaves the UI with no document. It clears the cached
        /// selection, closes the document, resets the autosave timer and notifies
        /// onNullDocumentOpened. It then shows the main menu on the my-documents list and runs
        /// onDone last.
        /// </summary>
        public void OpenNullDocument(Action onDone)
        {
            HideAllForms(() =>
            {
                productsSelectedCache = null;

                StateController.CloseDocument();

                // Resetting the timer keeps the next Update from starting a save right after the
                // document was closed.
                lastDocumentSaveTimeUTC = DateTime.UtcNow;

                onNullDocumentOpened();

                uGUI_MainMenu();
                ShowMenuMode(MainMenu.Mode.DocumentsMyList);

                onDone?.Invoke();
            });
        }

        /// <summary>
        /// Does nothing when no document is current. Otherwise it clears the selection everywhere,
        /// hides the background and records the document as last opened. It then reloads the
        /// document and, on success, tells the scene to load it before showing the document forms.
        /// </summary>
        public void HideAllFormsAndOpenCurrentDocument(bool isQuickMenu = true, Action onCancelNewDocument = null)
        {
            if (!StateController.CurrentDocument.HasValue)
            {
                return;
            }

            productsSelectedCache = null;

            HideForm<Background>();
            
            ExecuteOnFormIfExists<Document>((docForm) => docForm.SelectedProductsChanged(null));

            Root.Root.Profile.UserDocuments.SetLastOpenedDocument(StateController.CurrentDocument.Value);

            LoadAndUpdateCurrentDocument(
                StateController.CurrentDocument.Value.id,
                    () =>
                    {
                        // Load scene with documents and products

                        onDocumentOpened(StateController.CurrentDocument.Value.id);

                        // Open menu forms

                        ShowDocumentForm(isQuickMenu, onCancelNewDocument);
                    }
            );
        }

        /// <summary>
        /// Reloads the document through the state controller. On success the autosave timer
        /// restarts, since freshly loaded data has nothing unsaved. On failure the UI falls back to
        /// the no-document menu.
        /// </summary>
        private void LoadAndUpdateCurrentDocument(Guid documentID, Action onSuccess)
        {
            StateController.SetNewCurrentDocument(
                documentID,
                false,
                () =>
                {
                    lastDocumentSaveTimeUTC = DateTime.UtcNow;
                    onSuccess();
                },
                () => OpenNullDocument(null)
            );
        }

        /// <summary>
        /// Resolves at once without saving in viewer mode, while the document lock is set, or when
        /// no document is open. Otherwise the save is sent through onSaveDocument. Success stores
        /// the new parent revision and resolves. The three listed errors resolve silently, and any
        /// other error shows a message and rejects.
        /// </summary>
        private IPromise SaveCurrentDocument()
        {
            if (Core_old.GetConfiguration().DocViewerMode)
            {
                return Deferred.Resolved();
            }

            if (Root.Root.Profile.UserDocuments.DocumentLock.Value)
            {
                return Deferred.Resolved();
            }

            if (!StateController.CurrentDocument.HasValue)
            {
                return Deferred.Resolved();
            }

            var promise = Deferred.GetFromPool();
            onSaveDocument(
                StateController.CurrentDocument.Value.id,
                (saveDocumentError, newRevisionId) =>
                {
                    switch (saveDocumentError)
                    {
                        case ServerError.ServerResponseIsSuccess:
                            {
                                StateController.ParentRevisionId = newRevisionId;
                                promise.Resolve();
                            }
                            break;
                        // Avoiding repetitive error popup messages 
                        case ServerError.CloudDocumentNotFound: // Document was accidentally deleted from the Cloud 
                        case ServerError.CantWriteReadOnlyDocument: // Trying to save while it is blocked by someone else
                        case ServerError.DocumentIdNotFound: // Probably, we're not logged in to the Cloud
                            promise.Resolve();
                            break;
                        default:
                            ShowMessage(saveDocumentError);
                            promise.Reject();
                            break;
                    }
                }
            );
            // The autosave timer restarts when the save is requested, not when it completes.
            lastDocumentSaveTimeUTC = DateTime.UtcNow;

            return promise;
        }

        /// <summary>
        /// Shows a busy "Saving..." state on the Document form, saves, then reloads the current
        /// document. After the reload it clears the busy flag, shows the save time when the
        /// document has revisions and refreshes the OptionsMenu before running onDone. If the save
        /// is rejected, only the busy state and save time are restored, and onDone is not called.
        /// </summary>
        private void SaveCurrentDocumentAndLoadNewData(Action onDone=null)
        {
            ExecuteOnFormIfExists<Document>((f) =>
            {
                f.IsSaveBusy = true;
                f.UpdateInfoText("Saving...");
            });
            SaveCurrentDocument().Done(
                () => LoadAndUpdateCurrentDocument(
                    StateController.CurrentDocument.Value.id, 
                    () =>
                    {
                        ExecuteOnFormIfExists<Document>((f) =>
                        {
                            f.IsSaveBusy = false;

                            // Filling in "saved" status only when a revision exists (doc isn't just created without revisions)
                            if (StateController.CurrentDocument.Value.HasRevisions)
                            {
                                f.UpdateInfoText(StateController.SaveTimeStampUTC);
                            }
                        });
                        ExecuteOnFormIfExists<OptionsMenu>((f) => f.DocumentAndSelectedProductsChanged(productsSelectedCache, false));

                        onDone?.Invoke();
                    }
                )
            ).Fail( exception =>
                    {
                        ExecuteOnFormIfExists<Document>((f) =>
                        {
                            f.IsSaveBusy = false;

                            // Filling in "saved" status only when a revision exists (doc isn't just created without revisions)
                            if (StateController.CurrentDocument.Value.HasRevisions)
                            {
                                f.UpdateInfoText(StateController.SaveTimeStampUTC);
                            }
                        });
                        
                    }
                    );
        }

        /// <summary>
        /// Null or empty arguments leave their fields untouched. Renaming a document that already
        /// has a different non-empty name opens the rename-or-save-as-new popup, and the new name
        /// is assigned either way. For example, "A" renamed to "B" opens the popup, while a first
        /// name on an unnamed document does not. Listeners and the OptionsMenu are notified on
        /// every call.
        /// </summary>
        private void UpdateCurrentRevision(string documentName = null, string documentDescription = null, bool? FloorEnabled = null)
        {
            if (!string.IsNullOrEmpty(documentName))
            {
                if (!string.IsNullOrEmpty(StateController.Name) && StateController.Name != documentName)
                    uGUI_RenameOrSaveAsNew();
                
                StateController.Name = documentName;
            }
            if (!string.IsNullOrEmpty(documentDescription))
            {
                StateController.Description = documentDescription;
            }

            if (FloorEnabled != null)
            {
                BelnoMex.Core.FloorController.SetFloorEnabled((bool)FloorEnabled);
            }

            onDocumentPropertiesChanged();
            ExecuteOnFormIfExists<OptionsMenu>((form) => form.DocumentAndSelectedProductsChanged(productsSelectedCache, true));
        }

        /// <summary>
        /// The About form runs onClose only after it has finished hiding.
        /// </summary>
        private void uGUI_About(Action onClose)
        {
            ShowForm<About>(
                (form) => form.Initialize((callbacks) =>
                    {
                        callbacks.ProcessedAndOpenAnotherForm();
                        HideForm<About>();
                        onClose?.Invoke();
                    }
                )
            );
        }

        /// <summary>
        /// Initializes the MainMenu with positional callbacks in the order MainMenu.Initialize
        /// expects. Most of them switch sections through ShowMenuMode or open a sub-form after
        /// hiding the menu. Three of them do nothing, and the profile-edit entry reads the current
        /// user and team values, so both must be set.
        /// </summary>
        private void uGUI_MainMenu()
        {
            ShowForm<MainMenu>(
                (form) => form.Initialize(currentMenuMode,
                    () =>
                    {
                        // With either Shift key held and a document open, a share link is built
                        // from the document's shortId, copied to the clipboard and announced in a
                        // popup. Without Shift, the About page opens when the configuration
                        // enables it.
                        if (UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift))
                        {
                            if (StateController.CurrentDocument.HasValue)
                            {
                                var link = "https://share.example/" + StateController.CurrentDocument.Value.shortId;
                                GUIUtility.systemCopyBuffer = link;
                                ShowMessagePopup(LocalizationKey._7000_ARG1, link);
                            }
                        }
                        else if (Core_old.GetConfiguration().GetShowAboutPageFlag())
                        {
                            HideForm<MainMenu>(() => uGUI_About(()=> uGUI_MainMenu()));
                        }
                    },
                    () => uGUI_SignUp(SignUp.FormModes.UserEditsYourself, Root.Root.Profile.CurrentUserInfo.Value.id, Root.Root.Profile.CurrentTeamInfo.Value.id, () => { }),
                    () => ShowMenuMode(MainMenu.Mode.DocumentsAllList),
                    () => ShowMenuMode(MainMenu.Mode.DocumentsMyList),
                    () => ShowMenuMode(MainMenu.Mode.Document),
                    () => ShowMenuMode(MainMenu.Mode.TeammatesList),
                    () => ShowMenuMode(MainMenu.Mode.TeamsList),
                    () => ShowMenuMode(MainMenu.Mode.AccountsList),
                    (callbacks) => uGUI_SelectLanguage(callbacks),
                    () => ShowMenuMode(currentMenuMode),
                    (callbacks) => Logout(false, callbacks),
                    (callbacks) => uGUI_ReportBug(callbacks, null),
                    () => HideForm<MainMenu>(() => uGUI_MailBox(uGUI_MainMenu)),
                    () => { },
                    () => { },
                    () => { },
                    () => ShowMenuMode(MainMenu.Mode.PDFSettingsDatabase),
                    () => ShowMenuMode(MainMenu.Mode.PDFSettingsTeam),
                    () => HideForm<MainMenu>(() => IxvoNo.Common.NotificationRecipientsEditor.Open(uGUI_MainMenu))
                )
            );
        }

        public void GoToDocument()
        {
            ShowMenuMode(MainMenu.Mode.Document);
        }

        /// <summary>
        /// Always hides the OptionsMenu first. List modes show their list through WindowsManager,
        /// then hide the MainMenu and afterwards the report settings manager. Document mode reopens
        /// the current document, and TeammatesList shows customBaseId's team or else the current
        /// team. PDF modes hide the MainMenu only once the settings form has appeared. Modes not
        /// listed here only hide the OptionsMenu.
        /// </summary>
        private void ShowMenuMode(MainMenu.Mode mode, Guid? customBaseId=null)
        {
            HideForm<OptionsMenu>();

            switch (mode)
            {
                case MainMenu.Mode.DocumentsAllList:
                case MainMenu.Mode.DocumentsMyList:
                    {
                        uGUI_DocumentsList(mode);
                        HideForm<MainMenu>(() => 
                        {
                            HideForm<SummaryReportSettingsManager>();
                        });
                    }
                    break;
                case MainMenu.Mode.Document:
                    {
                        HideAllFormsAndOpenCurrentDocument();
                    }
                    break;
                case MainMenu.Mode.TeammatesList:
                    {
                        Guid id = Root.Root.Profile.CurrentTeamInfo.Value.id;
                        uGUI_TeammatesList(customBaseId ?? id);
                        HideForm<MainMenu>(() => 
                        {
                            HideForm<SummaryReportSettingsManager>();
                        });
                    }
                    break;
                case MainMenu.Mode.TeamsList:
                    {
                        uGUI_TeamsList();
                        HideForm<MainMenu>(() => 
                        {
                            HideForm<SummaryReportSettingsManager>();
                        });
                    }
                    break;
                case MainMenu.Mode.AccountsList:
                    {
                        uGUI_AccountsList();
                        HideForm<MainMenu>(() => 
                        {
                            HideForm<SummaryReportSettingsManager>();
                        });
                    }
                    break;
                case MainMenu.Mode.PDFSettingsTeam:
                    {
                        Core.Core.WindowsManager.HideAll();
                        uGUI_PDFSettings(IxvoNo.DTS.SummaryReportSettings.Coverage.Team);
                        ExecuteOnFormWhenItAppears<SummaryReportSettingsManager>((form) =>
                        {
                            HideForm<MainMenu>();
                        });
                    }
                    break;
                case MainMenu.Mode.PDFSettingsDatabase:
                    {
                        Core.Core.WindowsManager.HideAll();
                        uGUI_PDFSettings(IxvoNo.DTS.SummaryReportSettings.Coverage.Database);
                        ExecuteOnFormWhenItAppears<SummaryReportSettingsManager>((form) =>
                        {
                            HideForm<MainMenu>();
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps the coverage to the matching menu mode, so the main menu reopens on the same PDF
        /// page. The settings form gets uGUI_MainMenu as its way back.
        /// </summary>
        private void uGUI_PDFSettings(IxvoNo.DTS.SummaryReportSettings.Coverage settingsCoverage)
        {
            switch (settingsCoverage)
            {
                case IxvoNo.DTS.SummaryReportSettings.Coverage.Database:
                    currentMenuMode = MainMenu.Mode.PDFSettingsDatabase;
                    break;
                
                case IxvoNo.DTS.SummaryReportSettings.Coverage.Team:
                    currentMenuMode = MainMenu.Mode.PDFSettingsTeam;
                    break;
            }

            ShowForm<SummaryReportSettingsManager>((form) => form.Initialize(settingsCoverage, uGUI_MainMenu));
        }

        /// <summary>
        /// Loads the active categories for the current team before showing the list. Picking a
        /// product places it on the scene and closes the list. The other placement callback places
        /// a product and keeps the list open. Closing re-initializes the Document form after the
        /// list is gone. If the categories cannot be loaded, any open ProductsList is hidden
        /// instead.
        /// </summary>
        private void uGUI_ProductsList()
        {
            Root.Root.Data.Categories.GetActive(Root.Root.Profile.CurrentTeamInfo.Value.id).Done(
                categoriesList =>
                {
                    ShowForm<ProductsList>((form) => form.Initialize(categoriesList, productListCategoryFilter, productListNameFilter,
                        () => HideForm<ProductsList>(() => 
                        {
                            ExecuteOnFormIfExists<Document>((doc) => { doc.Reinit(); });
                        }),
                        (productID) =>
                        {
                            onProductPlacedOnScene(productID, 0, false);
                            HideForm<ProductsList>(() => 
                            {
                                ExecuteOnFormIfExists<Document>((doc) => { doc.Reinit(); });
                            });
                        },
                        (productID) => onProductPlacedOnScene(productID, 0, true),
                        onInputEvent,
                        (categoryFilter) => productListCategoryFilter = categoryFilter,
                        (nameFilter) => productListNameFilter = nameFilter
                    ));
                }
            ).Fail(() => HideForm<ProductsList>());
        }

        /// <summary>
        /// An explicit selection override wins over the cache and also replaces it. The menu's
        /// callbacks rename the document, toggle the floor, rotate or delete the selection and
        /// create a new document. They also edit product and floor artboards, open colour tools,
        /// store the menu position and switch between the quick and full menus. After
        /// initialization OptionsMenuOpenedState is set to true.
        /// </summary>
        private void uGUI_OptionsMenu(bool isQuickMenu, Action onCancelNewDocument = null, IxvoNo.Data.ProductsSelectionPack selectedProductsOverride = null)
        {
            ProductsSelectionPack selectedProductsForMenu = selectedProductsOverride ?? productsSelectedCache;

            if (selectedProductsOverride != null)
            {
                productsSelectedCache = selectedProductsOverride;
            }

            ShowForm<OptionsMenu>(
                (form) => form.Initialize(isQuickMenu, quickMenuPosition,
                    () => {},
                    (value) => UpdateCurrentRevision(documentName: value),
                    (value) => UpdateCurrentRevision(FloorEnabled: value),
                    (value) => onSelectedProductRotationChanged(value, null),
                    onDeleteSelectedProducts,
                    () =>
                    {
                        // The id is captured before saving because CreateAndOpenDocument replaces
                        // the current document. Cancelling the new document reopens this one by
                        // that id.
                        Guid currentDocumentID = StateController.CurrentDocument.Value.id;
                        SaveCurrentDocument().Done(
                            () =>
                            {
                                CreateAndOpenDocument(false, ()=> StateController.SetNewCurrentDocument(currentDocumentID, false, () => OpenNullDocument(null)));
                            }
                        );
                        
                    },
                    (banner, header) =>
                    {
                        // After the artboard closes, the document view reopens with the same menu
                        // mode, and the result is saved and reloaded.
                        uGUI_Artboard(banner, header, () =>
                        {
                            ShowDocumentForm(isQuickMenu);
                            SaveCurrentDocumentAndLoadNewData();
                        } );
                    },
                    (header) => onSceneFloorArtboardNeeded(floorArtboard =>
                    {
                        // A null floor artboard ends the action. Otherwise the edited artboard is
                        // applied to the floor when the artboard form closes, and the document
                        // view then reopens and saves.
                        if (floorArtboard != null)
                        {
                            uGUI_Artboard( floorArtboard, header, () =>
                            {
                                BelnoMex.Core.FloorController.SetFloorArtboard(floorArtboard.Value);
                                ShowDocumentForm(isQuickMenu);
                                SaveCurrentDocumentAndLoadNewData();
                            });
                           
                        }
                    }),
                    onGroupUngroupCommand,
                    uGUI_ColorSelector,
                    uGUI_ColorPicker,
                    (newPosition) => quickMenuPosition = newPosition,
                    () =>
                    {
                        ShowDocumentForm(isQuickMenu: true);
                        SaveCurrentDocumentAndLoadNewData();
                    },
                    () =>
                    {
                        ShowDocumentForm(isQuickMenu: false);
                    },
                    onSetSelectionWidgetsState,
                    selectedProductsForMenu,
                    onCancelNewDocument
                )
                .Done(() => OptionsMenuOpenedState = true)
            );
        }

        /// <summary>
        /// Sending shows a fixed notification and keeps the mailbox open. Closing runs onClose only
        /// after the mailbox has finished hiding.
        /// </summary>
        private void uGUI_MailBox(Action onClose)
        {
            ShowForm<MailBox>((form) => form.Initialize(
                (callbacks) =>
                {
                    ExecuteOnFormIfExists<PopupMessage>((msgFrom) => msgFrom.ShowNotification("your message has been sent"));
                    callbacks.ProcessedAndReturnToThisForm();
                },
                (callbacks) =>
                {
                    HideForm<MailBox>(onClose);
                    callbacks.ProcessedAndOpenAnotherForm();
                })
            );
        }

        /// <summary>
        /// The first callback only closes the selector. Picking a colour closes it and delivers the
        /// colour after it has finished hiding, and the colour picker below does the same.
        /// </summary>
        private void uGUI_ColorSelector(Color[] availableColors, Action<Color> onColorSelected)
        {
            ShowForm<ColorSelector>((form) => form.Initialize(availableColors,
                callbacks =>
                {
                    HideForm<ColorSelector>();
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                (color) => HideForm<ColorSelector>(() => onColorSelected(color))));
        }

        private void uGUI_ColorPicker(Color selectedColor, Action<Color> onColorSelected)
        {
            ShowForm<ColorPicker>((form) => form.Initialize(selectedColor, (color) => HideForm<ColorPicker>(() => onColorSelected(color))));
        }

        /// <summary>
        /// onOK may be null. It runs after the message form has fully closed, and args fill the
        /// message placeholders.
        /// </summary>
        private void uGUI_MessageOK(IxvoNo.DTS.Enums.LocalizationKey messageText, Action onOK, params object[] args)
        {
            ShowForm<MessageOK>((form) => form.Initialize(messageText,
                        (callbacks) =>
                        {
                            HideForm<MessageOK>(onOK);
                            callbacks.ProcessedAndOpenAnotherForm();
                        },
                        args
                )
            );
        }
        /// <summary>
        /// These forms are shown with no callbacks. PopupMessage and BusyIndicator are the targets
        /// of the popup helpers and ShowRetryButton.
        /// </summary>
        private void uGUI_PopupMessage()
        {
            ShowForm<PopupMessage>((form) => form.Initialize());
        }
        private void uGUI_BusyIndicator()
        {
            ShowForm<BusyIndicator>((form) => form.Initialize());
        }

        private void uGUI_Background()
        {
            ShowForm<Background>((form) => form.Initialize());
        }

        /// <summary>
        /// The configuration may supply a custom tutorial prefab path, which ShowForm passes to
        /// LocalResources.
        /// </summary>
        private void uGUI_Tutorial(Action onDone)
        {
            var tutorialPrefab = Core_old.GetConfiguration().GetTutorialCustomPath();
            ShowForm<Tutorial>((form) => form.Initialize(onDone), tutorialPrefab);
        }

        /// <summary>
        /// Closes all forms, turns off selection widgets, then initializes the artboard and sets
        /// its header and content in sequence. The content uses the cached selection, which is null
        /// when nothing was selected. The overload below differs only in taking the header as a
        /// string.
        /// </summary>
        private void uGUI_Artboard(ProductControllerOptionBannerMulti bannerMulti, LocalizationKey header, Action onClose)
        {
            HideAllForms(() =>
            {
                onSetSelectionWidgetsState(false);

                ShowForm<Artboard>((form) => form.Initialize(onClose, UploadImageRequest)
                    .Then(() => form.SetHeader(header))
                    .Then(() => form.SetContent(productsSelectedCache?.productsSelection, bannerMulti))
                );
            });
        }
        private void uGUI_Artboard(ProductControllerOptionBannerMulti bannerMulti, string header, Action onClose)
        {
            HideAllForms(() =>
            {
                onSetSelectionWidgetsState(false);

                ShowForm<Artboard>((form) => form.Initialize(onClose, UploadImageRequest)
                    .Then(() => form.SetHeader(header))
                    .Then(() => form.SetContent(productsSelectedCache?.productsSelection, bannerMulti))
                );
            });
        }

        /// <summary>
        /// A language change waits for TrySetLanguage to resolve before the selector closes and the
        /// parent form resumes. Closing goes through HideForm&lt;OptionSelector&gt;, which matches
        /// any tracked form that is an OptionSelector, because HideForm tests with is.
        /// </summary>
        private void uGUI_SelectLanguage(ButtonProcessResultCallbacks parentCallbacks)
        {
            ShowForm<LanguageSelector>(
                (form) => form.Initialize((newLanguage) =>
                    {
                        Core_old.GetLocalization().TrySetLanguage(newLanguage, true).Done(() => HideForm<OptionSelector>(() => parentCallbacks.ProcessedAndReturnToThisForm()));
                    },
                    (callbacks) =>
                    {
                        HideForm<OptionSelector>(() => parentCallbacks.ProcessedAndReturnToThisForm());
                        callbacks.ProcessedAndOpenAnotherForm();
                    }
                )
            );
        }
        /// <summary>
        /// Sending hides the form, puts the MainMenu into its sending state and submits the report.
        /// The parent is told to resume immediately, before sending finishes. When the send settles
        /// the sending state is cleared, and a failed send reopens the form with the same text.
        /// </summary>
        private void uGUI_ReportBug(ButtonProcessResultCallbacks parentCallbacks, string initReportText)
        {
            Action SetSendingOffReportData = null;
            ShowForm<ReportBug>(
                (form) => form.Initialize(initReportText, 
                    (reportText) => HideForm<ReportBug>(() =>
                    {
                        SetReportBugSendingState(true);
                        // The ?? assignment creates the reset action on first use and stores it in
                        // SetSendingOffReportData, so later sends reuse it.
                        Core_old.GetLogKeeper().SendBugReport(reportText).Always(SetSendingOffReportData ?? (SetSendingOffReportData = () => SetReportBugSendingState(false)))
                            .Fail(() => ShowReportBugForm(reportText));
                        parentCallbacks.ProcessedAndReturnToThisForm();
                    }),
                    (callbacks) =>
                    {
                        HideForm<ReportBug>(() => parentCallbacks.ProcessedAndReturnToThisForm());
                        callbacks.ProcessedAndOpenAnotherForm();
                    }
                )
            );

        }

        /// <summary>
        /// The full login form gets callbacks for the About page, switching to sign-up, password
        /// reset with the failed login name, and language selection. Successful login leads to the
        /// tutorial or the recent document, and login exceptions appear as a localized popup error.
        /// </summary>
        private void uGUI_LoginFull(string preEnteredUserLoginName)
        {
            ShowForm<LoginFull>(
                (form) => form.Initialize(preEnteredUserLoginName,
                    () =>
                    {
                        if (Core_old.GetConfiguration().GetShowAboutPageFlag())
                        {
                            HideForm<LoginFull>(()=> uGUI_About(()=> uGUI_LoginFull(preEnteredUserLoginName)));
                        }
                    },
                    Core_old.GetConfiguration().GetAllowSignUpFlag(),
                    (callbacks) =>
                    {
                        HideForm<LoginFull>(() => uGUI_SignUpSignIn());
                        callbacks.ProcessedAndOpenAnotherForm();
                    },
                    (failedLoginName) =>{ HideForm<LoginFull>(() => uGUI_ResetPassword(null, failedLoginName));},
                    (callbacks) => uGUI_SelectLanguage(callbacks),
                    () => ShowTutorialAndOpenRecentDocument(),
                    (ex) =>
                    {
                        ExecuteOnFormWhenItAppears<PopupMessage>(
                            (msgForm) =>
                            {
                                msgForm.ShowError(
                                    ExceptionsLocalizator.ExceptionToText(ex)
                                );
                            });
                    }
                )
            );
        }

        /// <summary>
        /// Choosing another account clears the remembered user and opens the full login pre-filled
        /// with that user's e-mail. The other callbacks match the full login form's.
        /// </summary>
        private void uGUI_LoginHalf(IxvoNo.DTS.UserInfoLight lastKnownUser)
        {
            ShowForm<LoginHalf>((form) => form.Initialize(lastKnownUser,
                () =>
                {
                    if (Core_old.GetConfiguration().GetShowAboutPageFlag())
                    {
                        HideForm<LoginHalf>(()=> uGUI_About(()=> uGUI_LoginHalf(lastKnownUser)));
                    }
                },
                (callbacks) =>
                {
                    Root.Root.Profile.Authentication.ClearLastLoggedUser();
                    HideForm<LoginHalf>(()=> uGUI_LoginFull(lastKnownUser.eMail));
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                (failedLoginName) => HideForm<LoginHalf>(() => uGUI_ResetPassword(lastKnownUser, failedLoginName)),
                (callbacks) => uGUI_SelectLanguage(callbacks),
                () => ShowTutorialAndOpenRecentDocument(),
                (ex) =>
                {
                    ExecuteOnFormWhenItAppears<PopupMessage>(
                            (msgForm) =>
                            {
                                msgForm.ShowError(
                                    ExceptionsLocalizator.ExceptionToText(ex)
                                );
                            });
                }
            ));
        }

        /// <summary>
        /// Continuing opens the reset-code form for the entered e-mail. Going back returns to the
        /// short login when a known user exists, and otherwise to the full login with the
        /// pre-entered name.
        /// </summary>
        private void uGUI_ResetPassword(UserInfoLight? lastKnownUser, string preEnteredUserLoginName)
        {
            ShowForm<ResetPassword>((form) => form.Initialize(
                preEnteredUserLoginName,
                (email, callbacks) =>
                {
                    HideForm<ResetPassword>(() => uGUI_ResetCode(lastKnownUser, email));
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                (callbacks) =>
                {
                    HideForm<ResetPassword>(() => 
                        { 
                            void TryToBackToPrevForm(string email)
                            {
                                if (lastKnownUser.HasValue)
                                {
                                    uGUI_LoginHalf(lastKnownUser.Value);
                                }
                                else
                                {
                                    uGUI_LoginFull(email);
                                }
                            }
                            TryToBackToPrevForm(preEnteredUserLoginName);
                        }
                    );
                    callbacks.ProcessedAndOpenAnotherForm();
                }
                )
            );
        }

        /// <summary>
        /// A correct code shows a confirmation and then continues to the tutorial or recent
        /// document. Resending asks the server again and shows a notification on success, while a
        /// failure is only logged. Going back follows the same rule as the reset form, but with
        /// this e-mail.
        /// </summary>
        private void uGUI_ResetCode(UserInfoLight? lastKnownUser, string email)
        {
            ShowForm<EnterResetCode>((form) => form.Initialize(
                    email,
                    ()=>
                    {
                        HideForm<EnterResetCode>(()=> 
                        {
                            uGUI_MessageOK(LocalizationKey._9000_ARG1, ShowTutorialAndOpenRecentDocument);    
                        });
                    },
                    (resendEmail) =>
                    {
                        ResetPasswordMail m = new ResetPasswordMail() {userEMail = resendEmail};

                        Root.Root.Data.Users.ResetPassword(m)
                            .Done(()=>
                            {
                                ExecuteOnFormWhenItAppears<PopupMessage>(
                                    (msgForm) => 
                                    {
                                        msgForm.ShowNotification(LocalizationKey._7000_ARG1, resendEmail);
                                    }
                                );
                            })
                            .Fail((ex) =>
                            {
                                LogHelper.Collector.LogException(ex);
                            });
                        
                    },
                    (callbacks) =>
                    { 
                        HideForm<EnterResetCode>(() => 
                            {
                                void TryToBackToPrevForm(string loginEmail)
                                {
                                    if (lastKnownUser.HasValue)
                                    {
                                        uGUI_LoginHalf(lastKnownUser.Value);
                                    }
                                    else
                                    {
                                        uGUI_LoginFull(loginEmail);
                                    }
                                }
                                TryToBackToPrevForm(email);
                            }
                        );
                        callbacks.ProcessedAndOpenAnotherForm();}
                ));
        }

        /// <summary>
        /// Sign-up returns to this choice screen when it finishes. The self-test callback resumes
        /// this form before starting the test.
        /// </summary>
        private void uGUI_SignUpSignIn()
        {
            ShowForm<SignUpSignIn>((form) => form.Initialize(
                () =>
                {
                    if (Core_old.GetConfiguration().GetShowAboutPageFlag())
                    {
                        HideForm<SignUpSignIn>(()=> uGUI_About(()=> uGUI_SignUpSignIn()));
                    }
                },
                (callbacks) =>
                {
                    HideForm<SignUpSignIn>(() => 
                        uGUI_SignUp(SignUp.FormModes.UserSignUp, null, null, uGUI_SignUpSignIn)
                    );
                    callbacks.ProcessedAndOpenAnotherForm();
                }, 
                () => HideForm<SignUpSignIn>(() =>
                    uGUI_LoginFull(string.Empty)
                ),
                (callbacks) => uGUI_SelectLanguage(callbacks),
                (callbacks) => { callbacks.ProcessedAndReturnToThisForm(); onStartSelfTest(); }
            ));
        }

        /// <summary>
        /// Shared by self-registration, self-editing and the admin create/edit flows, selected by
        /// mode and the optional user and team ids. On completion onDone runs right after hiding
        /// starts, while cancelling waits until the form has closed. DisconnectException is shown
        /// as a download failure, and other exceptions appear as messages.
        /// </summary>
        private void uGUI_SignUp(SignUp.FormModes mode, Guid? editedUserId, Guid? editedTeamId, Action onDone)
        {
            ShowForm<SignUp>((form) => form.Initialize(
                editedTeamId,
                editedUserId,
                    () =>
                    {
                        if (Core_old.GetConfiguration().GetShowAboutPageFlag())
                        {
                            HideForm<SignUp>(()=> uGUI_About(()=> uGUI_SignUp(mode, editedUserId, editedTeamId, onDone)));
                        }
                    },
                mode,
                UploadImageRequest,
                () =>
                {
                    HideForm<SignUp>();
                    onDone();
                },
                (exception) =>
                {
                    if (exception is DisconnectException)
                    {
                        ExecuteOnFormWhenItAppears<PopupMessage>((msgForm) => msgForm.ShowError(ServerError.FileDownloadFailed));
                    }
                    else
                    {
                        ShowMessage(exception);
                    }
                },
                (callbacks) =>
                {
                    HideForm<SignUp>(onDone);
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                (callbacks) => uGUI_SelectLanguage(callbacks),
                () => ShowTutorialAndOpenRecentDocument(),
                (error) =>
                {
                    ExecuteOnFormWhenItAppears<PopupMessage>((msgForm) => msgForm.ShowError(error));
                }
            ));
        }

        #region Quick menu workflow

        /// <summary>
        /// The tutorial appears only until its seen flag is set. In both branches products are
        /// prepared with an empty id list, and the recent document opens whether or not that
        /// preparation succeeds.
        /// </summary>
        private void ShowTutorialAndOpenRecentDocument()
        {
            if (!Tutorial.GetAlreadySeenFlag())
            {
                HideAllForms(() =>
                    uGUI_Tutorial(() =>
                    {
                        Tutorial.SetAlreadySeenFlag(true);
                        Core_old.GetProductsBank().PrepareProducts(new List<Guid>()).Always(OpenRecentDocument);
                    })
                );
            }
            else
            {
                Core_old.GetProductsBank().PrepareProducts(new List<Guid>()).Always(OpenRecentDocument);
            }
        }

        /// <summary>
        /// A TestTools entry with openSpecificDocument forces a fixed document, and Guid.Parse
        /// throws if its id is not a valid Guid. Otherwise the last opened document is restored,
        /// and if it cannot be obtained the newest own document or a new one is used.
        /// </summary>
        private void OpenRecentDocument()
        {
            if (Root.Root.LocalCache.Typed.TryLoad<TestTools>(out TestTools testTools) && testTools.openSpecificDocument)
            {
                var specificDocumentId = Guid.Parse(testTools.documentIdToOpen);

                StateController.SetNewCurrentDocument(
                    specificDocumentId,
                    true,
                    () => OpenNullDocument(null)
                );
            }
            else
            {
                Root.Root.Profile.UserDocuments.GetLastOpenedDocument()
                    .Done(
                        (documentInfo) =>
                        {
                            StateController.SetNewCurrentDocument(
                                documentInfo.id,
                                true,
                                () => OpenNullDocument(null)
                            );
                        })
                    .Fail(
                        (exception) =>
                        {
                            OpenLastCreatedDocumentOrCreateNew();
                        });
            }
        }

        /// <summary>
        /// Picks the document with the latest lastModifiedDate among those with hasMyRevisions. For
        /// example, mine at time 3, someone else's at 5 and mine at 4 selects the one at 4. If
        /// there is none, or the list cannot be loaded, a new document opens with the quick menu.
        /// </summary>
        private void OpenLastCreatedDocumentOrCreateNew()
        {
            Root.Root.Profile.UserDocuments.GetAll(false)
                .Done(
                    (docs) =>
                    {
                        ClientInfo.Document? latestDocument = null;
                        foreach (var item in docs)
                        {
                            if (item.hasMyRevisions)
                            {
                                if (latestDocument == null || latestDocument.Value.lastModifiedDate < item.lastModifiedDate)
                                {
                                    latestDocument = item;
                                }
                            }
                        }

                        if (latestDocument.HasValue)
                        {
                            StateController.SetNewCurrentDocument(
                                latestDocument.Value.id,
                                true,
                                () => OpenNullDocument(null)
                            );
                        }
                        else
                        {
                            CreateAndOpenDocument(true);
                        }
                    })
                .Fail(
                    () =>
                    {
                        CreateAndOpenDocument(true);
                    });
        }
        #endregion

        /// <summary>
        /// Requires a current user and team, and otherwise only tells the caller to stay on its
        /// form. The open document is saved first, and if that save is rejected the logout does not
        /// happen. After the server logout, whether it succeeds or fails, local document state and
        /// cached data are cleared. All forms then close and the full or short login appears,
        /// depending on forgetUser.
        /// </summary>
        public void Logout(bool forgetUser, ButtonProcessResultCallbacks? callbacks)
        {
            IxvoNo.DTS.UserInfo user = default;
            IxvoNo.DTS.TeamInfo team = default;
            if (Root.Root.Profile.TryGetCurrents(out user, out team))
            {
                SaveCurrentDocument().Done(() =>
                {
                    Root.Root.Profile.Authentication.Logout(forgetUser).Always(() =>
                    {
                        Core_old.GetDocumentState().CheckUnsavedDocumentChanges();
                        Core_old.GetDocumentState().CloseDocument();
                        Root.Root.Data.ClearMemoryCache();
                        onCloseDocument();

                        HideAllForms(()=>
                        {
                            if (forgetUser)
                            {
                                uGUI_LoginFull(string.Empty);
                            }
                            else
                            {
                                uGUI_LoginHalf(user);
                            }
                        });
                        // The caller is told another form follows right after hiding starts,
                        // without waiting for the login form.
                        callbacks?.ProcessedAndOpenAnotherForm();
                    });
                });
            }
            else
            {
                callbacks?.ProcessedAndReturnToThisForm();
            }
        }

        /// <summary>
        /// These list screens record their menu mode and delegate display to WindowsManager instead
        /// of showing a form here.
        /// </summary>
        private void uGUI_TeamsList()
        {
            currentMenuMode = MainMenu.Mode.TeamsList;

            IxvoNo.Core.Core.WindowsManager.ShowTeams();
        }

        /// <summary>
        /// A successful merge closes the form and shows the teams list. A failure shows the error
        /// and keeps the merge form open for another try.
        /// </summary>
        private void uGUI_MergeTeams(Guid team1Id, Guid team2Id)
        {
            ShowForm<MergeTeams>((form) => form.Initialize(team1Id, team2Id, (mergeResult, mergeFormCallbacks) =>
            {
                if (mergeResult == ServerError.ServerResponseIsSuccess) {
                    HideForm<MergeTeams>(() => 
                    {
                        uGUI_TeamsList();
                        mergeFormCallbacks.ProcessedAndOpenAnotherForm();
                    });
                } else {
                    ShowError(mergeResult);
                    mergeFormCallbacks.ProcessedAndReturnToThisForm();
                }

            }));
        }

        private void uGUI_TeammatesList(Guid teamId)
        {
            currentMenuMode = MainMenu.Mode.TeammatesList;

            IxvoNo.Core.Core.WindowsManager.ShowTeammates(teamId);
        }

        private void uGUI_AccountsList()
        {
            currentMenuMode = MainMenu.Mode.AccountsList;

            IxvoNo.Core.Core.WindowsManager.ShowUsers();
        }
        #endregion

        #region Hot forms calls

        /// <summary>
        /// Entry points for opening the admin forms from outside. Each passes an empty completion
        /// action, so finishing the form only closes it.
        /// </summary>
        public void ShowCreateTeamForm()
        {
            uGUI_SignUp(SignUp.FormModes.AdminCreatesTeam, null, null, () => { });
        }

        public void ShowEditTeamSettingsForm(Guid teamId)
        {
            uGUI_SignUp(SignUp.FormModes.AdminEditsTeam, null, teamId, () => { });
        }

        /// <summary>
        /// Opens the teammates list for the given team by passing it as customBaseId.
        /// </summary>
        public void ShowEditTeamForm(Guid teamId)
        {
            ShowMenuMode(MainMenu.Mode.TeammatesList, teamId);
        }

        public void ShowMergeTeamsForm(Guid teamId1, Guid teamId2)
        {
            uGUI_MergeTeams(teamId1, teamId2);
        }

        public void ShowCreateTeammateForm(Guid teamId)
        {
            uGUI_SignUp(SignUp.FormModes.AdminCreatesUserInTeam, null, teamId, () => { });
        }

        public void ShowCreateUserForm()
        {
            uGUI_SignUp(SignUp.FormModes.AdminCreatesUserInGlobal, null, null, () => { });
        }

        public void ShowEditUserForm(Guid userId)
        {
            uGUI_SignUp(SignUp.FormModes.AdminEditsUser, userId, null, () => { });
        }

        #endregion

        #endregion
    }
}
