/*
 * Change state of a persisted unit: unspecified, unmodified, new, updated or deleted.
 */
namespace MelleZo.Persist
{
    public enum PersistUnitStatus
    {
        Unspecified=0,
        Unmodified,
        New,
        Updated,
        Deleted
    }
}
