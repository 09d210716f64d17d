/*
 * Holds the chapter list and the current chapter's config and sounds; each starts non-null and
 * InitChapterModelCommand replaces them.
 */
using alsanor.spiritbubbles;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    public class ChapterModel : IInjectable
    {
        public ChapterListConfig chapterList = new ChapterListConfig();
        public ChapterConfig currentChapterConfig = new ChapterConfig();
        public ChapterSoundsConfig currentChapterSoundsConfig = new ChapterSoundsConfig();
    }
}
