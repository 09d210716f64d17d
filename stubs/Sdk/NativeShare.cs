// Stand-in for the maker's native share wrapper (Alsanor.NativeShare): the device's share sheet. What the game
// shares is recorded in NativeShareService.shared, for the host or a test to read.
using System.Collections.Generic;

namespace Alsanor.NativeShare
{
    public sealed class SharedItem
    {
        public string text, imagePath, url, subject;
    }

    public class NativeShareService
    {
        public static readonly List<SharedItem> shared = new List<SharedItem>();

        public void Share(string text, string imagePath, string url, string subject) =>
            shared.Add(new SharedItem { text = text, imagePath = imagePath, url = url, subject = subject });
    }
}
