/*
 * Lays out one contract as a horizontal bar across a single calendar year, with up to six visit
 * markers on it. HoldOn turns Init, Expires and each visit date into fractions of the year and
 * stores them as Rectangles. The indexed Visible, Testo, Retto and Colore properties then read
 * those stored rectangles for the first six visits. HoldOn must therefore run after Visite is
 * filled, and again whenever the year or the visits change, or the indexed properties report stale
 * or empty layouts.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MelleZo.Models
{
    public class TimeLineContract
    {
        public TimeLineContract()
        {
            Visite = new ObservableCollection<TimelineVisit>();
        }
        public string ContractId { get; set; }
        public string ContractName { get; set; }
        public DateTime Init { get; set; }
        public DateTime Expires { get; set; }
        public ObservableCollection<TimelineVisit> Visite { get; set; }
        public Rectangle Retto { get; set; }
        public Rectangle RettoScaduto { get; set; }
        /// <summary>
        /// start is the share of the year before the contract begins: 0 if it began in an earlier
        /// year, 1 if it begins later. end is the share after it expires: 0 if it expires later, 1
        /// if it expired earlier. Inside the year, DayOfYear/365.25 gives the share.
        /// </summary>
        public void HoldOn(int year)
        {
            double start;
            if (Init.Year < year)
                start = 0;
            else
                if (Init.Year > year)
                start = 1.0;
            else
                start = Init.DayOfYear / 365.25;
            double end;
            if (Expires.Year > year)
                end = 0;
            else
                if (Expires.Year < year)
                end = 1.0;
            else
                end = 1 - Expires.DayOfYear / 365.25;
            // For year 2024 with Init on day 92 and Expires on day 275, start = 92/365.25 rounds
            // to 0.25 and end = 1 - 275/365.25 rounds to 0.25. margin is 0.5, and Retto becomes
            // (0.5, 0, 0.5, 2) because x is start/(start+end).
            end = Math.Round(end, 2);
            start = Math.Round(start, 2);
            double margin = 1 - end - start;
            // When the contract runs past the year, end is 0 and start/(start+end) would be 0/0 if
            // start were also 0. In that case x is fixed at 1 and the width stays 1 - start.
            if (end > 0)
                Retto = new Rectangle(start / (start + end), 0, margin, 2);
            else
                Retto = new Rectangle(1, 0, margin, 2);
            // A visit in the year gets a marker at its day fraction plus 0.02, with a fixed 60 by
            // 36 size. Other visits get an empty rectangle, whose zero width makes the matching
            // Visible property false.
            foreach (var visita in Visite)
            {
                if (visita.Data.Year == year)
                {
                    var giorno = visita.Data.DayOfYear / 365.25;
                    visita.Retto = new Rectangle(giorno + 0.02, 0, 60, 36);
                    
                }
                else
                    visita.Retto = new Rectangle();
            }
        }
        /// <summary>
        /// Each VisibleN checks both that index N exists and that HoldOn gave that visit a nonzero
        /// width. Visits past the sixth are never shown, and visits outside the year stay hidden.
        /// </summary>
        public bool Visible0
        {
            get
            {
                return Visite.Count > 0 && Visite[0].Retto.Width > 0;
            }
        }
        public bool Visible1
        {
            get
            {
                return Visite.Count > 1 && Visite[1].Retto.Width > 0;
            }
        }
        public bool Visible2
        {
            get
            {
                return Visite.Count > 2 && Visite[2].Retto.Width > 0;
            }
        }
        public bool Visible3
        {
            get
            {
                return Visite.Count > 3 && Visite[3].Retto.Width > 0;
            }
        }

        public bool Visible4
        {
            get
            {
                return Visite.Count > 4 && Visite[4].Retto.Width > 0;
            }
        }
        public bool Visible5
        {
            get
            {
                return Visite.Count > 5 && Visite[5].Retto.Width > 0;
            }
        }
        /// <summary>
        /// For hidden slots, Testo and Retto fall back to an empty string and an empty rectangle,
        /// so reads never index past the end of Visite.
        /// </summary>
        public string Testo0
        {
            get
            {
                return Visible0 ? Visite[0].Text: "";
            }
        }
        public string Testo1
        {
            get
            {
                return Visible1 ? Visite[1].Text : "";
            }
        }
        public string Testo2
        {
            get
            {
                return Visible2 ? Visite[2].Text : "";
            }
        }
        public string Testo3
        {
            get
            {
                return Visible3 ? Visite[3].Text : "";
            }
        }
        public string Testo4
        {
            get
            {
                return Visible4 ? Visite[4].Text : "";
            }
        }
        public string Testo5
        {
            get
            {
                return Visible5 ? Visite[5].Text : "";
            }
        }
        public Rectangle Retto0
        {
            get
            {
                return Visible0 ? Visite[0].Retto : new Rectangle();
            }
        }
        public Rectangle Retto1
        {
            get
            {
                return Visible1 ? Visite[1].Retto : new Rectangle();
            }
        }
        public Rectangle Retto2
        {
            get
            {
                return Visible2 ? Visite[2].Retto : new Rectangle();
            }
        }
        public Rectangle Retto3
        {
            get
            {
                return Visible3 ? Visite[3].Retto : new Rectangle();
            }
        }
        public Rectangle Retto4
        {
            get
            {
                return Visible4 ? Visite[4].Retto : new Rectangle();
            }
        }
        public Rectangle Retto5
        {
            get
            {
                return Visible5? Visite[5].Retto : new Rectangle();
            }
        }
        public Color ColoreRiga { get; set; }
        public Color ColoreRigaScaduta { get; set; }
        /// <summary>
        /// Only an Effettuata visit is ForestGreen. Every other case gives Red, including hidden
        /// slots and Calendarizza visits.
        /// </summary>
        public Color Colore0
        {
            get
            {
                if (Visible0)
                    if (Visite[0].Effettuata)
                        return Color.ForestGreen;
                    else if (Visite[0].Calendarizza)
                        return Color.Red;
                    else
                        return Color.Red;
                else
                    return Color.Red;
            }
        }
        public Color Colore1
        {
            get
            {
                if (Visible1)
                    if (Visite[1].Effettuata)
                        return Color.ForestGreen;
                    else if (Visite[1].Calendarizza)
                        return Color.Red;
                    else
                        return Color.Red;
                else
                    return Color.Red;
            }
        }
        public Color Colore2
        {
            get
            {
                if (Visible2)
                    if (Visite[2].Effettuata)
                        return Color.ForestGreen;
                    else if (Visite[2].Calendarizza)
                        return Color.Red;
                    else
                        return Color.Red;
                else
                    return Color.Red;
            }
        }
        public Color Colore3
        {
            get
            {
                if (Visible3)
                    if (Visite[3].Effettuata)
                        return Color.ForestGreen;
                    else if (Visite[3].Calendarizza)
                        return Color.Red;
                    else
                        return Color.Red;
                else
                    return Color.Red;
            }
        }
        public Color Colore4
        {
            get
            {
                if (Visible4)
                    if (Visite[4].Effettuata)
                        return Color.ForestGreen;
                    else if (Visite[4].Calendarizza)
                        return Color.Red;
                    else
                        return Color.Red;
                else
                    return Color.Red;
            }
        }
        public Color Colore5
        {
            get
            {
                if (Visible5)
                    if (Visite[5].Effettuata)
                        return Color.ForestGreen;
                    else if (Visite[5].Calendarizza)
                        return Color.Red;
                    else
                        return Color.Red;
                else
                    return Color.Red;
            }
        }
    }
}
