/*
 * Awards a badge when this graph block runs, then always continues through output 0. A static set
 * records the badge IDs already won in the current game, so a badge is not announced again on each
 * pass; Clear empties that set. When a badge counts as newly won, the side notification and the
 * marker on the menu button are shown, depending on the project settings. Outside the editor the
 * badge is also added to the current game's data, which is then committed. Reset marks the block
 * so that its next run announces the badge again, even if the set already holds it.
 */
using System.Collections.Generic;
using UnityEngine;
using SYDENOR;
using SYDENOR.VTS;
using SYDENOR.VTS.Graphs;
  
namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
  public class PlayerBadgeBlock : GenericPlayerBlock<BadgeBlock>
  {
    /// <summary>
    /// Shared by all instances, so a second block with the same ID in the same game finds the ID
    /// already present.
    /// </summary>
    public static HashSet<string> AlreadyWonInThisGame { get; private set; } = new HashSet<string>();

    /// <summary>
    /// Set by Reset and cleared after each announcement; it lets a reset block report its badge as
    /// won again.
    /// </summary>
    private bool _resetEarnBadge;

    public override void OnExecute()
    {
      // No badge ID, or badges turned off, means nothing is awarded, but output 0 still fires
      // below.
      if (Model.BadgeID.HasValue && PersistentSingleton<VTSPlayer>.Instance.InGameExperienceUsesBadges)
      {
        var badge = Model.Project.GetBadge(Model.BadgeID.Value);
        if (badge != null)
        {
          bool wonNow = WinBadgeForFirstTime();
          if (wonNow)
          {
            ShowBadgeNotification(badge);
            _resetEarnBadge = false;
            // Data is committed only outside the editor, and only when AddBadgeIfNew returns true.
            if (!VTSInfos.Editor && _sim.CurrentGame.AddBadgeIfNew(Model.BadgeID))
            {
              _sim.CommitGameData();
            }
          }
        }
      }

      TriggerOutput(0);
    }

    /// <summary>
    /// The first run in a game adds the ID to the set and returns true in the editor, or otherwise
    /// whatever the persistent data's AddBadgeIfNew returns. Later runs find the ID already in the
    /// set and return the reset flag instead.
    /// </summary>
    private bool WinBadgeForFirstTime()
    {
      if (AlreadyWonInThisGame.Add(Model.BadgeID.Value))
      {
        return VTSInfos.Editor
            || PersistentSingleton<VTSPlayer>.Instance.GetCurrentProjectPersistantData().AddBadgeIfNew(Model.BadgeID);
      }
      return _resetEarnBadge;
    }

    private void ShowBadgeNotification(Badge badge)
    {
      if (_sim.Project.ShowBadgeNotification.Value)
      {
        ShowNotifOnScreenSide(badge);
      }

      if (_sim.Project.ShowBadgeInGameButton.Value)
      {
        ShowNotifOnMenuBadgesButton(true);
      }
    }

    private void ShowNotifOnScreenSide(Badge badge)
    {
      UIBadgeNotificationsManager notifManager;
      if (Singleton<UIBadgeNotificationsManager>.Exists)
      {
        notifManager = Singleton<UIBadgeNotificationsManager>.Instance;
      }
      else
      {
        // Created on first use and shown over the blocks UI; later badges reuse this same
        // instance.
        notifManager = Prefabs.Instantiate<UIBadgeNotificationsManager>();
        _sim.DisplayOverBlocksUI(notifManager.transform, true);

        if (ManualXRControl.IsVRActif)
        {
          // keep this canvas always up right
          notifManager.transform.rotation = Quaternion.identity;
        }
      }

      notifManager.AddNotification(badge);
    }

    /// <summary>
    /// Does nothing when no ScenarioMain exists or when the in-game menu has no badges button.
    /// </summary>
    public static void ShowNotifOnMenuBadgesButton(bool value)
    {
      if (!Singleton<ScenarioMain>.Exists)
        return;

      var uiBadgeButton = Singleton<ScenarioMain>.Instance.InGameMenu.GameObject.GetComponentInChildren<UIPlayerShowBadgesButton>();

      if (uiBadgeButton != null)
      {
        uiBadgeButton.ShowBadgeNotif(value);
      }
    }

    public static void Clear()
    {
      AlreadyWonInThisGame?.Clear();
    }

    public override void Reset()
    {
      _resetEarnBadge = true;
      base.Reset();
    }
  }
}
