/*
 * Fills ChapterModel from text assets: the list from "_chapterlist", the current chapter's config
 * through LoadChapterConfigCommand, and sounds from the chapter id plus "_sounds". Whenever
 * parsing yields null an empty config takes its place, so the model's three fields are non-null
 * afterwards.
 */
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    /// <summary>
    /// Loads the chapter list, and the config and sounds of the player's current chapter.
    /// </summary>
    public class InitChapterModelCommand : BaseCommand
    {
        public const string CHAPTER_LIST = "_chapterlist";
        public const string SOUNDS_SUFFIX = "_sounds";

        [Inject] protected ChapterModel _chapterModel;
        [Inject] protected UserDataModel _userDataModel;

        public void Execute()
        {
            _chapterModel.chapterList = LoadChapterConfigCommand.FromJson<ChapterListConfig>(LoadChapterConfigCommand.LoadText(CHAPTER_LIST)) ?? new ChapterListConfig();

            // If GetChapter returns null, the chapter gets an empty config and default sounds
            // without loading anything.
            ChapterListElementConfig chapter = _chapterModel.chapterList.GetChapter(_userDataModel.progress.storyProgress.currentChapter);
            _chapterModel.currentChapterConfig = chapter != null ? _commandFactory.Get<LoadChapterConfigCommand>().Execute(chapter.id) : new ChapterConfig();

            ChapterSoundsConfig sounds = chapter != null ? LoadChapterConfigCommand.FromJson<ChapterSoundsConfig>(LoadChapterConfigCommand.LoadText(chapter.id + SOUNDS_SUFFIX)) : null;
            sounds = sounds ?? new ChapterSoundsConfig();
            // Ensures both sound lists exist so later code can iterate them without null checks.
            sounds.itemSounds = sounds.itemSounds ?? new List<SoundReferenceConfig>();
            sounds.locationSounds = sounds.locationSounds ?? new List<SoundReferenceConfig>();
            _chapterModel.currentChapterSoundsConfig = sounds;
        }
    }
}
