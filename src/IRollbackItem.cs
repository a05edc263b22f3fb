/*
 * Three operations that each take one Item: reload, remove and add.
 */
namespace MelleZo
{
    public interface IRollbackItem
    {
        // reload
        void ReloadItem(Item item);
        void RemoveItem(Item item);
        void AddItem(Item item);
    }
}
