namespace SFB
{
	public struct ExtensionFilter
	{
		public string Name;
		public string[] Extensions;
		public ExtensionFilter(string filterName, params string[] filterExtensions)
		{
			Name = filterName;
			Extensions = filterExtensions;
		}
	}

	public class StandaloneFileBrowser
	{
		static IStandaloneFileBrowser _platformWrapper = null;

		static StandaloneFileBrowser()
		{
			_platformWrapper = new StandaloneFileBrowserHeadless();
		}

		public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
		{
			var extensions = string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter(string.Empty, extension) };
			return OpenFilePanel(title, directory, extensions, multiselect);
		}

		public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
		{
#if !UNITY_WEBGL
			return _platformWrapper.OpenFilePanel(title, directory, extensions, multiselect);
#else
			return null;
#endif
		}

		public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
		{
#if !UNITY_WEBGL
			return _platformWrapper.OpenFolderPanel(title, directory, multiselect);
#else
			return null;
#endif
		}

		public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
		{
			var extensions = string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter(string.Empty, extension) };
			return SaveFilePanel(title, directory, defaultName, extensions);
		}

		public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
		{
#if !UNITY_WEBGL
			return _platformWrapper.SaveFilePanel(title, directory, defaultName, extensions);
#else
			return null;
#endif
		}
	}
}
