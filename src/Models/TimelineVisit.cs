/*
 * A scheduled visit under a contract, with date, notes, done and calendar flags and an HACCP
 * checklist. It carries a Retto marker that TimeLineContract.HoldOn fills and JSON skips. Visits
 * sort by date.
 */
using System;
using Xamarin.Forms;

namespace MelleZo.Models
{
    public class TimelineVisit :Item
    {
        public TimelineVisit()
        {
            Haccp = new HaccpChecklist();
        }
        string _title;
        public string Title 
        { 
            get => _title; 
            set
            { 
                _title = value;
                // HccpVisible is derived from Title, so its change is raised here as well, or
                // bound views would keep a stale value.
                OnPropertyChanged("Title");
                OnPropertyChanged("HccpVisible");
            } 
        }
        public string ContractId { get; set; }
        public string Note { get; set; }
        public DateTime Data { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string DataString { get { return Data.ToShortDateString(); } }
        public Boolean Effettuata { get; set; }
        public Boolean IsAdmin { get; set; }
        public Boolean Calendarizza { get; set; }
        public HaccpChecklist Haccp { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean HccpVisible { get { return Title == "VERIFICA HACCP"; } }
        [Newtonsoft.Json.JsonIgnore]
        public Rectangle Retto { get; set; }
        /// <summary>
        /// Two visits compare by Data. Any other Item falls back to the base comparison.
        /// </summary>
        public override int CompareTo(Item item)
        {
            TimelineVisit timelineVisit = item as TimelineVisit;
            if (timelineVisit != null)
                return Data.CompareTo(timelineVisit.Data);
            else return base.CompareTo(item);
        }
    }
}
