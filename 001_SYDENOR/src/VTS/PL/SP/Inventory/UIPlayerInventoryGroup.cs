/*
 * List header for an inventory group; all its behaviour comes from UINamedItem.
 */
using SYDENOR.VTS.Badges;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.UIStyle;
  
namespace SYDENOR.VTS.PL.SP.Inventory
{
  
  public class UIPlayerInventoryGroup : UINamedItem<InventoryGroup>
  {
  }
}
