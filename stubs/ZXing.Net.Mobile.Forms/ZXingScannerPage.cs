// Stand-in for ZXing.Net.Mobile.Forms (not the real library): the scanner page, with no camera. The platform head
// (here the console host's "scan <code>") hands it the code read, through RaiseScanResult.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        public ZXingScannerPage() { Title = "Scanner"; }

        public event ScanResultDelegate OnScanResult;

        /// <summary>True until the app stops it: a code read while it is false is ignored.</summary>
        public bool IsScanning { get; set; } = true;

        /// <summary>A code was read.</summary>
        public void RaiseScanResult(Result result)
        {
            if (IsScanning) OnScanResult?.Invoke(result);
        }
    }
}
