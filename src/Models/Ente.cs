/*
 * Ente adds no members to Contatto, so it shares Contatto's computed Text, Description and JSON
 * shape.
 */
namespace MelleZo.Models
{
    public class Ente : Contatto
    {
    }
}
