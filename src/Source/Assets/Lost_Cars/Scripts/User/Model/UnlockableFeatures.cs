/*
 * Fixed string keys, compared by value, naming features and one-time flags such as a checked popup
 * or a pressed button; as readonly statics rather than constants they are read at run time.
 */
namespace alsanor.switchcraft.application
{
	public static class UnlockableFeatures
	{
		public static readonly string JOURNAL = "JOURNAL";
		public static readonly string FIND_OBJECT_NO_HINT = "FIND_OBJECT_NO_HINT";

        public static readonly string BETA_INFO_CHECKED = "BETA_INFO_CHECKED";
        public static readonly string END_OF_CONTENT_POPUP_CHECKED = "END_OF_CONTENT_POPUP_CHECKED";

        public static readonly string JOURNAL_PRESSED = "JOURNAL_PRESSED";
        public static readonly string START_LEVEL_PRESSED = "START_LEVEL_PRESSED";
	}
}
