/*
 * Opens the file at the given path in the system's default app for its type, and shows any failure
 * in a message dialog instead of throwing.
 */
using MelleZo.Services;
using MelleZo.UWP;
using System;

using System.Threading.Tasks;
using Windows.Storage;
using Windows.System;
using Windows.UI.Popups;


namespace MelleZo.UWP
{
    public partial class StampaPage : IStampa 
    {
        public async Task Print(string file)
        {
            try
            {
                var storageFile = await StorageFile.GetFileFromPathAsync(file);
                await Launcher.LaunchFileAsync(storageFile);                
            }
            catch (Exception ex)
            {
                // A bad path or a failed launch is shown to the user as the exception's own
                // message.
                var messageDialog = new MessageDialog(ex.Message);
                await messageDialog.ShowAsync();
            }
        }
    }
}
