/*
 * A collaborator subtype with no members of its own.
 */
namespace MelleZo.Models
{
    public class Partner : Collaboratore
    {
    }
}
