/*
 * Injectable holder that pairs the gameplay tutorial list with the level collection.
 */
using System.Collections.Generic;
using PuzzleCore;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application
{
    public class LevelModel : IInjectable
    {
        public List<GameplayTutorial> tutorials;
        public Levels levels;
    }
}
