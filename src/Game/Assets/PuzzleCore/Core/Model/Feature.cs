/*
 * Marks a class with the feature types it needs, keeping the array as passed to the constructor.
 */
using System;

namespace PuzzleCore
{
    /// <summary>
    /// With Inherited = false, subclasses do not carry this attribute from their base class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RequiresFeatures : Attribute
    {
        public Type[] requirements;

        public RequiresFeatures(params Type[] types)
        {
            requirements = types;
        }

        public static void AssertFeaturesRequirements()
        {
        }
    }
}
