/*
 * Holds serializable switches for the trickling mode and exposes them as a single Trickling enum.
 * It also provides a dynamic feature group that reads and writes that enum through an integer
 * index.
 */
using System;
using UnityEngine;

namespace PuzzleCore
{
    [Serializable]
    public class Features
    {
        public enum Trickling
        {
            TricklingSystem,
            FluidTrickling
        }

        /// <summary>
        /// The two flags hold the choice. After a set through trickling, at most one of them is
        /// true.
        /// </summary>
        public bool tricklingSystem = true;
        public bool fluidTrickling = false;

        /// <summary>
        /// Built in the constructor and left out of serialization. setValue casts an option index
        /// back to Trickling, so the options array must stay in enum order.
        /// </summary>
        [NonSerialized]
        public readonly DynamicFeatureGroup[] dynamicFeatures;

        public Features()
        {
            dynamicFeatures = new[]
            {
                new DynamicFeatureGroup
                {
                    name = "Trickling",
                    options = new[] {Trickling.TricklingSystem.ToString(), Trickling.FluidTrickling.ToString()},
                    setValue = (x) => trickling = (Trickling) x,
                    getValue = () => (int) trickling
                },
            };
        }

        public Trickling trickling
        {
            get
            {
                // If both flags are true, TricklingSystem wins. If neither is, an error is logged
                // and TricklingSystem is returned as a fallback.
                if (tricklingSystem)
                {
                    return Trickling.TricklingSystem;
                }

                if (fluidTrickling)
                {
                    return Trickling.FluidTrickling;
                }

                Log.Error("Trickling - all features are turned off (still available: TricklingSystem, FluidTrickling)!\nMaybe the previously configured dynamic feature got deselected in the Feature Window?");
                return Trickling.TricklingSystem;
            }
            set
            {
                tricklingSystem = (value == Trickling.TricklingSystem);
                fluidTrickling = (value == Trickling.FluidTrickling);
            }
        }
    }
}
