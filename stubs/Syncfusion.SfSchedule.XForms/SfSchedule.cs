// Stand-in for Syncfusion.SfSchedule.XForms (a paid UI control, not used here): the calendar view, with no rendering.
// Appointments go in through DataSource; the platform head (the console host) or a test taps a day or an appointment
// with SendCellTapped / SendCellLongPressed / SendMonthInlineAppointmentTapped / TapAppointment, which raise the
// control's events as a touch would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    public enum ScheduleView { DayView, WeekView, WorkWeekView, MonthView, TimelineView }

    public enum AppointmentDisplayMode { None, Indicator, Appointment }

    public class MonthViewSettings
    {
        public AppointmentDisplayMode AppointmentDisplayMode { get; set; } = AppointmentDisplayMode.Indicator;
        public bool ShowAgendaView { get; set; }
    }

    public class CellTappedEventArgs : EventArgs
    {
        public DateTime Datetime { get; set; }
        /// <summary>The tapped appointment, or null for an empty spot of the cell.</summary>
        public object Appointment { get; set; }
        /// <summary>The appointments of the tapped cell.</summary>
        public IList Appointments { get; set; }
    }

    public class MonthInlineAppointmentTappedEventArgs : EventArgs
    {
        public object Appointment { get; set; }
        public DateTime selectedDate { get; set; }
    }

    public class MonthCellLoadedEventArgs : EventArgs
    {
        public DateTime date { get; set; }
        public IList appointments { get; set; }
        public View view { get; set; }
    }

    public class AppointmentStyle
    {
        public double FontSize { get; set; }
    }

    public class AppointmentLoadedEventArgs : EventArgs
    {
        public object appointment { get; set; }
        public AppointmentStyle appointmentStyle { get; set; } = new AppointmentStyle();
    }

    public class SfSchedule : View
    {
        /// <summary>
        /// Only ScheduleAppointment items are read from it here, while the real control can also
        /// show custom objects through AppointmentMapping.
        /// </summary>
        public IEnumerable DataSource { get; set; }
        public ScheduleView ScheduleView { get; set; }
        public int FirstDayOfWeek { get; set; } = 1;
        public MonthViewSettings MonthViewSettings { get; set; } = new MonthViewSettings();

        public event EventHandler<CellTappedEventArgs> CellTapped;
        public event EventHandler<CellTappedEventArgs> CellLongPressed;
        public event EventHandler<MonthInlineAppointmentTappedEventArgs> MonthInlineAppointmentTapped;
        /// <summary>Raised by the real control while it draws an appointment; never raised here (nothing is drawn).</summary>
        public event EventHandler<AppointmentLoadedEventArgs> OnAppointmentLoadedEvent;

        /// <summary>The appointments of DataSource, by start time.</summary>
        public IList<ScheduleAppointment> Appointments =>
            (DataSource?.OfType<ScheduleAppointment>() ?? Enumerable.Empty<ScheduleAppointment>()).OrderBy(a => a.StartTime).ToList();

        /// <summary>The appointments that touch the given day.</summary>
        public IList<ScheduleAppointment> AppointmentsOn(DateTime day) =>
            Appointments.Where(a => a.StartTime.Date <= day.Date && a.EndTime.Date >= day.Date).ToList();

        CellTappedEventArgs Cell(DateTime date, ScheduleAppointment appointment) =>
            new CellTappedEventArgs { Datetime = date, Appointment = appointment, Appointments = AppointmentsOn(date).ToList() };

        /// <summary>A touch on the cell of the given date (on the given appointment, if any).</summary>
        public void SendCellTapped(DateTime date, ScheduleAppointment appointment = null) => CellTapped?.Invoke(this, Cell(date, appointment));

        /// <summary>A long press on the cell of the given date (on the given appointment, if any).</summary>
        public void SendCellLongPressed(DateTime date, ScheduleAppointment appointment = null) => CellLongPressed?.Invoke(this, Cell(date, appointment));

        /// <summary>A touch on an appointment in the month's inline list of a day.</summary>
        public void SendMonthInlineAppointmentTapped(ScheduleAppointment appointment) =>
            MonthInlineAppointmentTapped?.Invoke(this, new MonthInlineAppointmentTappedEventArgs { Appointment = appointment, selectedDate = appointment.StartTime.Date });

        /// <summary>What a user does to open an appointment: taps its day (on it), then taps it in the day's inline list.</summary>
        public void TapAppointment(ScheduleAppointment appointment)
        {
            SendCellTapped(appointment.StartTime.Date, appointment);
            SendMonthInlineAppointmentTapped(appointment);
        }
    }
}
