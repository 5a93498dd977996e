/*
 * List row for one inventory element. After the base initialisation, it picks its icon sprite from
 * the media type of the element's reference, and uses the text sprite for any other type. It
 * exposes its Toggle so the popup can add it to the toggle group and listen for selection.
 */
using UnityEngine;
using SYDENOR.UIStyle;
using UnityEngine.UI;
using SYDENOR.VTS.Medias;
  
namespace SYDENOR.VTS.PL.SP.Inventory
{
  
  public class UIPlayerInventoryElement : UINamedItem<InventoryElement>
  {
    [SerializeField]
    private Toggle _toggle = null;

    [SerializeField]
    private Image _icon = null;

    [SerializeField]
    private Sprite _spriteImage = null;

    [SerializeField]
    private Sprite _spriteMovie = null;

    [SerializeField]
    private Sprite _spriteSound = null;

    [SerializeField]
    private Sprite _spritePDF = null;

    [SerializeField]
    private Sprite _spriteText = null;

    public Toggle Toggle { get { return _toggle; } }

    public override void Init(InventoryElement item, int index)
    {
      base.Init(item, index);

      // The type is read from the reference string directly, while the popup first looks up the
      // media by path.
      switch (MediaManager.GetMediaType(Item.MediaReference.Value))
      {
        case EMediaType.Image:
          _icon.sprite = _spriteImage;
          break;
        case EMediaType.Movie:
          _icon.sprite = _spriteMovie;
          break;
        case EMediaType.Sound:
          _icon.sprite = _spriteSound;
          break;
        case EMediaType.PDF:
          _icon.sprite = _spritePDF;
          break;
        default:
          _icon.sprite = _spriteText;
          break;
      }
    }
  }
}
