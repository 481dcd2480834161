/*
 * Three categories of observable items: book, newspaper and booster.
 */
namespace VeldeFen.Highwater.SaversSystem
{
    public enum ObservableItemType
    {
        Book,
        Newspaper,
        Booster,
    }
}
