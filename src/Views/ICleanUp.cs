/*
 * Internal contract with one method, CleanUp, which takes no arguments and returns nothing.
 */
namespace MelleZo.Views
{
    internal interface ICleanUp
    {
        void CleanUp();
    }
}
