// Stand-in for Xamarin.Essentials (not the real library): Share with a file. Plain: no share sheet here.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; set; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        /// <summary>
        /// The request is never read and nothing is shown, so neither its title nor its file is
        /// checked.
        /// </summary>
        public static Task RequestAsync(ShareFileRequest request) => Task.CompletedTask;
    }
}
