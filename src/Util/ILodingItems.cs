/*
 * Bindable loading contract: change notifications, a loaded percentage, a title, and the Command
 * that loads the items.
 */
using Xamarin.Forms;
using System.ComponentModel;

namespace MelleZo.Util
{
    public interface ILodingItems : INotifyPropertyChanged
    {
        double PercentualeLoaded { get; }
        string Title { get; set; }
        Command LoadItemsCommand { get; set; }
    }
}
