/*
 * An Item subclass whose only addition is a GruppoIVA reference.
 */
namespace MelleZo.Util
{
    public class ItemGruppo : Item
    {
        public GruppoIVA GruppoIVA { get; set; }
    }
}
