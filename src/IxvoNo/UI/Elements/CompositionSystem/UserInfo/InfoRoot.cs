/*
 * Holds the data a user card displays and pushes each change to its extensions through CallOnInit.
 * Every Init method resets InitData, sets one case and then calls CallOnInit. InitExisting shows
 * the cached summary at once and can then fetch the full user. A reply that arrives after another
 * init is ignored. The move-to-team request from a child button is raised as an event carrying
 * this root.
 */
using System;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS;
using IxvoNo.Interfaces;
using UnityEngine;
using UnityTools.Runtime.Promises;


namespace IxvoNo.UI.Elements.CompositionSystem.UserInfo
{
    public class InfoRoot : BaseInfoRoot
    {
        public InitData InitData => initData;
        InitData initData = InitData.NotInitialized;

        public event Action<InfoRoot> OnOpen = root => { };
        public event Action<InfoRoot> OnDelete = root => { };
        public event Action<InfoRoot> OnMoveToTeam = root => { };

        protected override void Awake()
        {
            base.Awake();

            // Re-raises the base class's parameterless events with this root as the argument.
            base.OnOpen += () => OnOpen(this);
            base.OnDelete += () => OnDelete(this);
        }

        public void InitEmpty()
        {
            initData = InitData.NotInitialized;
            initData.empty = new();

            CallOnInit();
        }

        public void InitCreateNew()
        {
            initData = InitData.NotInitialized;
            initData.createNew = new();

            CallOnInit();
        }

        public void InitExisting(Guid userId, bool onlineDataRequest)
        {
            if (!Scenario.TryGetUserFromCache(
                    userId: userId,
                    user: out UserSummary userSummaryFromCache))
            {
                // With no cached summary, the error is handed to the scenario and the card falls
                // back to empty.
                Scenario.HandleException(new InvalidOperationException($"{nameof(UserSummary)} is expected to be available in cache"));
                InitEmpty();
                return;
            }

            // we have valid data in cache
            initData = InitData.NotInitialized;
            initData.existing = userSummaryFromCache;
            CallOnInit();

            if (!onlineDataRequest) return;

            // Any init during the request changes the counter, and both callbacks then return
            // without effect.
            int lastInitCounter = InitCounter; // capturing init counter before async request for values init

            Scenario.GetUser(userId)
                .Done(user =>
                {
                    if (this == null) return;
                    if (lastInitCounter != InitCounter) return;

                    // The fetched User replaces the summary. Unlike the summary, it carries the
                    // user's teamId.
                    initData = InitData.NotInitialized;
                    initData.existing = user;
                    CallOnInit();
                })
                .Fail(ex =>
                {
                    if (this == null) return;
                    if (lastInitCounter != InitCounter) return;

                    switch (ex)
                    {
                        // A FileNotFoundException empties the card. Any other error is logged and
                        // the cached summary stays.
                        case System.IO.FileNotFoundException fnfe:
                            InitEmpty();

                            break;

                        default:
                            Scenario.LogException(ex);
                            break;
                    }
                });
        }

        public void ProcessMoveToTeamCommand()
        {
            OnMoveToTeam(this);
        }
    }
}
