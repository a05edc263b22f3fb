/*
 * Callback type that takes one Item; the data-store loading methods hand their results to it.
 */
namespace MelleZo
{
    public delegate void Carica(Item item);
}
