/*
 * Sets up the warehouse list of ProdottoBW items and pairs it with a second, independent list of
 * the same type used as history. Each list has its own message key and store, and both lists are
 * started together by InitAsync.
 */
using MelleZo.Models.BW;

namespace MelleZo.ViewModels.BW
{
    //Magazzino dei prodotti BW; lo storico tiene i prodotti venduti
    public class MagazzinoBW : ItemsViewModel<ProdottoBW>
    {
        public MagazzinoBW()
        {
            Title = "Magazzino";
            SubscribeString = nameof(ProdottoBW);
            DataStoreName = "UWP_MagazzinoBW";
            // The "Storico" suffix gives the history list its own Add/Edit/Delete message names,
            // so messages meant for one list never reach the other.
            Storico = new ItemsViewModel<ProdottoBW>
            {
                Title = "Storico",
                SubscribeString = nameof(ProdottoBW) + "Storico",
                DataStoreName = "UWP_MagazzinoBWStorico"
            };
        }

        public ItemsViewModel<ProdottoBW> Storico { get; }

        public override void InitAsync(bool start_load = false)
        {
            // The history list is started first. Because InitAsync is async void, neither call is
            // awaited, and both stores may still be opening when this method returns.
            Storico.InitAsync(start_load);
            base.InitAsync(start_load);
        }
    }
}
