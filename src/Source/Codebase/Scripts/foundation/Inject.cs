using System;

namespace alsanor.spiritbubbles
{
    /// <summary>Marks a field the framework's Injector fills. BaseCommand, BaseController and SceneRoot each
    /// nest a subclass of the same name, so that [Inject] in their subclasses means this one even where
    /// PuzzleCore (and its own Inject) is imported too.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class Inject : Attribute
    {
    }
}
