/*
 * Keeps the yearly adjustment records and answers queries about the latest year before the current
 * one for a given code. Loading an item whose Text is "COMPLETED" also raises StartAnnoRegolati.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class AnnoManagerViewModel : ItemsViewModel<Models.RegolazioneAnno>
    {
        public AnnoManagerViewModel()
        {
            Title = "Anno Manager";
            SubscribeString = "RegolazioneAnno";
            DataStoreName = "UWP_Anno_Manager";
        }

        protected override void Caricamento(Item item)
        {
            base.Caricamento(item);

            // The event is raised only after the base handling returns, and only for an item whose
            // Text is exactly "COMPLETED".
            if (item.Text == "COMPLETED")
            {
                StartAnnoRegolati?.Invoke(this, new EventArgs());
            }
        }

        public event EventHandler StartAnnoRegolati;

        internal int GetCurrentMinNumCode(string name)
        {
            var anno = DateTime.Today.Year;
            // Only years strictly before today's year count. With records for Y-2 (NumCodeFinale
            // 41) and Y-1 (57) for this code, the result is 58.
            var years = Items.Where(o => o.Anno < anno && o.Codice == name);

            if (years.Count() == 0)
                return 0;
            else
            {
                var list = years.OrderByDescending(o => o.Anno).ToList();
                return list[0].NumCodeFinale + 1;
            }
        }

        internal List<string> GetListUidOpened(string dataStoreName)
        {
            List<string> oo = new List<string>();
            var anno = DateTime.Today.Year;
            var years = Items.Where(o => o.Anno < anno && o.Codice == dataStoreName);

            if (years.Count() > 0)
            {
                var list = years.OrderByDescending(o => o.Anno).ToList();
                // The Aperti entries of the latest earlier year are added to a new list, so the
                // caller gets an empty list when no such year exists.
                oo.AddRange(list[0].Aperti);
            }

            return oo;
        }
    }
}
