/*
 * Turns entity colors into cached digit strings, with None giving "-1", and treats only colors
 * whose integer value is above zero as actual colors.
 */
namespace PuzzleCore
{
	public static class EntityColors
	{
		public const int EntityColorCount = 8;
		private static string[] colorStrings;

		static EntityColors()
		{
			colorStrings = new string[EntityColorCount];
			for (int i = 0; i < colorStrings.Length; i++) colorStrings[i] = (i).ToString();
		}

		public static string IntToString(this EntityColor color)
		{
			return color == EntityColor.None ? "-1" : colorStrings[(int) color];
		}

		public static bool IsActualColor(this EntityColor color)
		{
			return (int) color > 0;
		}
	}
}
