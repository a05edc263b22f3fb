/*
 * Provides stock alert checks and a loading overlay for pages. AlertUtilizzoStock flags a stock
 * that is not exhausted, whose last check is more than five days old, and that appears in no
 * weighing from the last five days. AlertDeperimento flags a stock that is not exhausted and has a
 * spoilage unload. CreateAwaiter returns a layout to lay over content while work runs.
 */
using MelleZo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo
{
    public class Hashtable : Dictionary<object, object> { }

    static class Estensioni
    {
        internal static bool AlertUtilizzoStock(this Stock stock)
        {
            if (stock.IsEsaurito) return false;
            // A check on or after today's midnight minus five days suppresses the alert.
            if (stock.LastControl >= DateTime.Today.AddDays(-5)) return false;
            // The window excludes the date five days ago and includes today's midnight, so entries
            // timed later today fall outside it.
            var ordiniRecenti = AppManager.Pesate.Items.Where(a => a.Data <= DateTime.Today && a.Data > DateTime.Today.AddDays(-5));
            var ordinePiuRecente = ordiniRecenti.FirstOrDefault(o => o.Lotti.FirstOrDefault(a => a.IdLotto == stock.IdLotto) != null);
            return ordinePiuRecente == null;
        }
        internal static bool AlertDeperimento(this Stock stock) => !stock.IsEsaurito && stock.Scarichi.FirstOrDefault(o => o.Causale == CausalePesata.Deperimento) != null;

        internal static AbsoluteLayout CreateAwaiter(string testo)
        {
            var awaiter = new AbsoluteLayout();
            var loading = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true

            };
            var cover = new BoxView
            {
                BackgroundColor = Color.FromRgba(200, 200, 200, 160),
                IsVisible = true
            };
            // Proportional bounds (0, 0, 1, 1) stretch the grey cover over the whole layout.
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(cover, AbsoluteLayoutFlags.All);
            var stackLoading = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text  =testo,
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    loading
                }
            };
            // Proportional bounds centre the box horizontally, place it 45% down, and size it to
            // 40% width and 15% height.
            AbsoluteLayout.SetLayoutBounds(stackLoading, new Rectangle(0.5, 0.45, 0.4, 0.15));
            AbsoluteLayout.SetLayoutFlags(stackLoading, AbsoluteLayoutFlags.All);
            // The cover is added first so the label and spinner draw above it.
            awaiter.Children.Add(cover);
            awaiter.Children.Add(stackLoading);
            return awaiter;
        }
    }
}
