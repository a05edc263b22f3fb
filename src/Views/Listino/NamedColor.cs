using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace MelleZo.Views.Listino
{
    //Colore con il suo nome, per scegliere i colori delle categorie
    public class NamedColor
    {
        /// <summary>
        /// Named colour entry used to pick category colours.
        /// </summary>
        public static Color Black => Color.Black;
        public static Color White => Color.White;

        //I colori con nome di Xamarin.Forms
        public static List<NamedColor> FullList { get; } = typeof(Color)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(o => o.FieldType == typeof(Color))
            .Select(o => new NamedColor { Color = (Color)o.GetValue(null), _name = o.Name })
            .ToList();

        string _name;

        public Color Color { get; set; }

        /// <summary>
        /// Uses the stored name if there is one. Otherwise it takes the first named colour with the
        /// same value, and falls back to the hex string. FullList entries always carry a name, so
        /// the lookup never recurses.
        /// </summary>
        public string Name => _name ?? FullList.FirstOrDefault(o => o.Color == Color)?.Name ?? Color.ToHex();
    }
}
