/*
 * Single-method service contract for closing the running application.
 */
namespace MelleZo.Services
{
    public interface IExitApp
    {
        void ExitApp();
    }
}
