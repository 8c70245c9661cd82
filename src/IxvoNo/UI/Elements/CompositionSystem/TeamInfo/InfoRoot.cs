/*
 * Holds the data a team card displays and pushes each change to its extensions through CallOnInit.
 * Every Init method resets InitData, sets one case and then calls CallOnInit. InitExisting shows
 * the cached summary at once. It can then fetch the full team and re-init with it, ignoring
 * replies that arrive after another init. Child controls report settings and merge requests
 * through this root, which raises them as events carrying the root itself.
 */
using System;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS;
using IxvoNo.Interfaces;
using UnityEngine;
using UnityTools.Runtime.Promises;


namespace IxvoNo.UI.Elements.CompositionSystem.TeamInfo
{
    public class InfoRoot : BaseInfoRoot
    {
        public InitData InitData => initData;
        InitData initData = InitData.NotInitialized;

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action<InfoRoot> OnOpen = root => { };
        public event Action<InfoRoot> OnDelete = root => { };
        public event Action<InfoRoot> OnSettings = root => { };
        public event Action<InfoRoot, InfoRoot> OnMerge = (root1, root2) => { };

        protected override void Awake()
        {
            base.Awake();

            // Re-raises the base class's parameterless open and delete events as this class's
            // events, adding the sending root.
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

        public void InitExisting(Guid teamId, bool onlineDataRequest)
        {
            if(!Scenario.TryGetTeamFromCache(
                    teamId: teamId,
                    team: out TeamSummary teamSummaryFromCache))
            {
                // With no cached summary, the error is handed to the scenario and the card falls
                // back to the empty state.
                Scenario.HandleException(new InvalidOperationException($"{nameof(TeamSummary)} is expected to be available in cache"));
                InitEmpty();
                return;
            }

            // we have valid data in cache
            initData = InitData.NotInitialized;
            initData.existing = teamSummaryFromCache;
            CallOnInit();

            if (!onlineDataRequest) return;

            // If any init runs while the request is pending, the counter no longer matches and
            // both callbacks below return without effect.
            int lastInitCounter = InitCounter; // capturing init counter before async request for values init

            Scenario.GetTeam(teamId)
                .Done(team =>
                {
                    if (this == null) return;
                    if (lastInitCounter != InitCounter) return;

                    // The full team replaces the cached summary, and all extensions refresh
                    // through CallOnInit.
                    initData = InitData.NotInitialized;
                    initData.existing = team;
                    CallOnInit();
                })
                .Fail(ex =>
                {
                    if (this == null) return;
                    if (lastInitCounter != InitCounter) return;

                    switch (ex)
                    {
                        // A FileNotFoundException turns the card empty. Any other error is only
                        // logged, and the cached summary stays on screen.
                        case System.IO.FileNotFoundException fnfe:
                            InitEmpty();

                            break;

                        default:
                            Scenario.LogException(ex);
                            break;
                    }
                });
        }

        public void ProcessSettingsCommand()
        {
            OnSettings(this);
        }

        public void ProcessMergeCommand(InfoRoot otherRoot)
        {
            OnMerge(this, otherRoot);
        }
    }
}
