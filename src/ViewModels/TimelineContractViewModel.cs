/*
 * Manages scheduled visits. It adds the visit year to the key fields built by the base class and
 * hides admin-only visits unless this workstation is administrative.
 */
using MelleZo.Persist;
using System.Collections.Generic;

namespace MelleZo.ViewModels
{
    public class TimelineContractViewModel : ItemsViewModel<Models.TimelineVisit>
    {
        public TimelineContractViewModel()
        {
            Title = "Visite Programmate";
            SubscribeString = "TimelineVisit";
            DataStoreName = "UWP_timeline_visit";

            // The field list names Contratto as its only entry, with type string.
            _info = new List<PersistFieldInfo>
            {
                new PersistFieldInfo
                {
                    Name = "Contratto",
                    Tipo = typeof(string)
                }
            };
        }

        protected override Hashtable FillFields(Models.TimelineVisit item, List<PersistFieldInfo> info)
        {
            Hashtable key = base.FillFields(item, info);
            // Anno is the year of the visit's Data, so two visits under the same contract in
            // different years get different keys.
            key.Add("Anno", item.Data.Year);

            return key;
        }

        protected override void Caricamento(Item item)
        {
            var tv = item as Models.TimelineVisit;
            // Items that are not TimelineVisit always go to the base. A visit marked IsAdmin
            // reaches the base only on an administrative workstation, and is otherwise skipped.
            if (tv == null)
                base.Caricamento(item);
            else if (!tv.IsAdmin || AppManager.Postazione == TipoPostazione.Amministrativa)
                base.Caricamento(item);
        }
    }
}
