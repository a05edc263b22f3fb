/*
 * A lot category with a name, a priority, an active flag, and background and foreground colours
 * stored as separate RGBA components. IsInUse checks the shared lot list to see if any lot carries
 * this category's name.
 */
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.Models.Listino
{
    public class Categoria:Item
    {
        public double A { get; set; }
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }
        public double ForeA { get; set; }
        public double ForeR { get; set; }
        public double ForeG { get; set; }
        public double ForeB { get; set; }
        public int Priorita { get; set; }

        public string Name { get; set; }
        /// <summary>
        /// Xamarin.Forms reads these double components on a 0–1 scale, so stored values must stay
        /// in that range.
        /// </summary>
        public Color Color { get { return Color.FromRgba(R, G, B, A); } }
        public Color ForeColor { get { return Color.FromRgba(ForeR, ForeG, ForeB, ForeA); } }
        public bool Attivo { get;set; }
        //Colore con cui la categoria si vede
        public Color VisibleColor => Color;
        //Categoria assegnata a qualche lotto
        public bool IsInUse => AppManager.Lotti.Items.Any(o => o.Categoria == Name);
    }
}
