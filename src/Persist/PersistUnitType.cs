/*
 * Three unit types numbered zero to two, with Type1 as the default.
 */
namespace MelleZo.Persist
{
    public enum PersistUnitType
    {
        Type1=0,
        Type2,
        Type3
    }
}
