// Stand-in for the maker's native share wrapper (Alsanor.NativeShare): the device's share sheet, which there is
// none of here: nothing is shared.

namespace Alsanor.NativeShare
{
    public class NativeShareService
    {
        public void Share(string text, string imagePath, string url, string subject) { }
    }
}
