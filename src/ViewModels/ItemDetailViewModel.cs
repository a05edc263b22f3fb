namespace MelleZo.ViewModels
{
    // Il dettaglio in sola lettura di un elemento di un archivio
    public class ItemDetailViewModel<T> where T : Item
    {
        public ItemDetailViewModel(T item)
        {
            Item = item;
            // Title stays null when the item is null.
            Title = item?.Text;
        }

        public T Item { get; set; }
        public string Title { get; set; }
    }
}
