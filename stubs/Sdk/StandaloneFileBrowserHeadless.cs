// Stand-in for the platform wrappers of the StandaloneFileBrowser library (SFB), whose front end is in
// src/StandaloneFileBrowser: a file dialog with no screen. It answers with the folder or file a host or a test
// has set; with none set, it answers as a dialog the user cancelled.
namespace SFB
{
    public interface IStandaloneFileBrowser
    {
        string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect);
        string[] OpenFolderPanel(string title, string directory, bool multiselect);
        string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions);
    }

    public class StandaloneFileBrowserHeadless : IStandaloneFileBrowser
    {
        /// <summary>The folder the user picks in a folder dialog; null: the user cancels.</summary>
        public static string folder;

        /// <summary>The file the user picks or saves to in a file dialog; null: the user cancels.</summary>
        public static string file;

        public string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect) =>
            file == null ? new string[0] : new[] { file };

        public string[] OpenFolderPanel(string title, string directory, bool multiselect) =>
            folder == null ? new string[0] : new[] { folder };

        public string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions) =>
            file ?? string.Empty;
    }
}
