/*
 * Pairs a Syncfusion ScheduleAppointment, created in the constructor so it starts non-null, with
 * the names of the client, supplier and partner involved.
 */
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using Syncfusion.SfSchedule.XForms;

namespace MelleZo.Models
{
    public class Appuntamento:Item
    {
        public Appuntamento()
        {
            ScheduleAppointment = new ScheduleAppointment();
        }
        public ScheduleAppointment ScheduleAppointment {get;set;}

        public string Cliente { get; set; }
        public string Fornitore { get; set; }
        public string Partner { get; set; }
    }
}
