// Stand-in for Syncfusion.SfSchedule.XForms (a paid UI control, not used here): the appointment data MelleZo stores.
using System;

namespace Syncfusion.SfSchedule.XForms
{
    public class ScheduleAppointment
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Subject { get; set; }
    }
}
