/*
 * Modal popup showing a badge's image, title and description. The game is paused when it opens and
 * resumed in OnClose.
 */
using UnityEngine;
using SYDENOR.VTS.Badges;
using UnityEngine.UI;
using TMPro;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
  public class UIBadgeNotificationDetails : UIPopup
  {
    [SerializeField]
    UIBadgeImage _image = null;

    [SerializeField]
    TMP_Text _title = null;

    [SerializeField]
    TMP_Text _description = null;

    public void Init(Badge badge)
    {
      Singleton<ScenarioMain>.Instance.PauseGame(true);

      // image
      _image.SetBadge(badge);

      // title
      _title.LocalizedContentBind(badge.Name);

      // description
      _description.LocalizedContentBind(badge.Description);

      // The base popup initialisation runs only after the badge content is bound.
      Init();

      // resets rotation of this canvas
      transform.rotation = Quaternion.identity;
    }

    protected override void OnClose()
    {
      Singleton<ScenarioMain>.Instance.PauseGame(false);
    }
  }
}
