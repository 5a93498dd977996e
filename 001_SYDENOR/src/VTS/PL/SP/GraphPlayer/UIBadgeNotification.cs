/*
 * Shows one badge toast. Init binds the image and name, sizes the layout to fit the content and
 * slides the content up into view. It then pops the image a moment later and schedules Close after
 * four seconds. Close slides the toast further up while hiding it, and destroys the object when
 * that tween ends. The details button opens the details popup and closes the toast early.
 */
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Badges;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
  public class UIBadgeNotification : MonoBehaviour
  {
    const float ANIM_DURATION = .25f;
    const float ANIM_DELTA_Y = 12f;

    [SerializeField]
    GameObject _content = null;

    [SerializeField]
    UIBadgeImage _image = null;

    [SerializeField]
    GameObject _imagePopWave = null;

    [SerializeField]
    TMPro.TMP_Text _nameLabel = null;

    [SerializeField]
    Button _showDetailsButton = null;

    Badge _badge;
    /// <summary>
    /// Guards Close, which both the timed Invoke and the details button can call.
    /// </summary>
    bool _closed;

    public void Init(Badge badge)
    {
      _badge = badge;

      // image
      _image.SetBadge(_badge);

      // name
      _nameLabel.LocalizedContentBind(_badge.Name);

      _showDetailsButton.AddListener(OpenBadgeDescription);

      // force window to be of desired height
      var rectTrans = (RectTransform)_content.transform;
      rectTrans.ForceRebuildLayout();
      rectTrans.ForceUpdateRectTransforms(); // HACK: doesn't trigger rebuild otherwise
      // Copies the rebuilt content height into the LayoutElement so the parent layout reserves
      // that much space.
      this.GetComponent<LayoutElement>().preferredHeight = rectTrans.rect.height;

      // position anim
      var notifPosY = _content.transform.localPosition.y;
      _imagePopWave.SetTransparent();
      _content.SetTransparent();
      // Content starts 12 units low and transparent, then tweens back to its recorded Y while
      // becoming visible.
      _content.transform.localPosition -= new Vector3(0, ANIM_DELTA_Y);
      Tweener.Begin(_content, ANIM_DURATION, false).PositionY(notifPosY, false).Smooth(false, true, 2f).Visible();

      // Starts at 70% of the slide-in, which is 0.175 seconds.
      Invoke(nameof(DoImagePopAnim), ANIM_DURATION * .7f);
      Invoke(nameof(Close), 4f);
    }

    void DoImagePopAnim()
    {
      // The image scales to 1.28 and the wave to 1.56 over 0.26 seconds; the wave's visibility
      // tween runs half as long.
      Tweener.Begin(_image.gameObject, .26f, false).Scale(1.28f, false).Smooth(true, true, 2f).Loop(false, true);
      Tweener.Begin(_imagePopWave, .26f, false).Scale(1.56f, false);
      Tweener.Begin(_imagePopWave, .13f, false).Visible().Loop(false, true);
    }

    void OpenBadgeDescription()
    {
      Prefabs.Instantiate<UIBadgeNotificationDetails>().Init(_badge);
      Close();
    }

    void Close()
    {
      if (_closed)
        return;
      // Clicks stop reaching the toast before its exit animation starts.
      gameObject.DeactivateRaycast();
      _closed = true;

      // position anim
      var newPosY = _content.transform.localPosition.y + ANIM_DELTA_Y;
      Tweener.Begin(_content, ANIM_DURATION, false).PositionY(newPosY, false).Smooth(true, true, 2f).Hidden().SetCallback(() =>
      {
        Destroy(gameObject);
      });
    }
  }
}
