/*
 * Returns true only for a non-null entity whose type is "ColorRemover".
 */
namespace PuzzleCore {
	public static class EntityColorRemoverExtensions {
		public static bool IsColorRemover(this Entity e) {
			return e != null && e.type == "ColorRemover";
		}
	}
}
