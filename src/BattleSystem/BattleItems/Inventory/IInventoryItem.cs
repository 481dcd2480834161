/*
 * Minimal inventory item contract: a name and an Activate call.
 */
namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
  public interface IInventoryItem
  {
    void Activate();
    string Name { get; }
  }

}
