// Stand-in for Syncfusion.SfSchedule.XForms (a paid UI control, not used here): the appointment data MelleZo stores.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    public class ScheduleAppointment
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Subject { get; set; }
        public string Notes { get; set; }
        public string Location { get; set; }
        public bool IsAllDay { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>The appointments a schedule shows (its DataSource).</summary>
    public class ScheduleAppointmentCollection : ObservableCollection<ScheduleAppointment>
    {
    }
}
