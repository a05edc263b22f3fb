/*
 * Stores a key-value setting whose Text is an alias for its code, so reading or writing Text goes
 * straight to Codice.
 */
namespace MelleZo.Models
{
    public class Impostazione : Item
    {
        public string Valore { get; set; }
        public string Codice { get; set; }

        public override string Text
        {
            get => Codice;
            set
            {
                Codice = value;
            }
        }
    }
}
