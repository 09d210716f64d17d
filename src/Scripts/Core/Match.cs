/*
 * Describes one match: its type, its member entities and the line or block patterns it consists
 * of, plus counts derived from those patterns. UpdateStatistic must run after the patterns change
 * for the counts to be current. Clear resets everything and recomputes the counts, leaving them at
 * zero.
 */
using System;
using System.Collections.Generic;
using PuzzleCore;
using UnityEngine;

namespace PuzzleCore {
    public class Match : IPoolable {
        /// <summary>
        /// Shared by all matches, so ids rise by one with every Match constructed and are never
        /// reused.
        /// </summary>
        static int matchCount;

        public Type type;

        public int id;
        public List<Entity> entities = new List<Entity>();
        public List<Pattern> patterns = new List<Pattern>();

        public Entity activeEntity;

        public int blockCount;
        public int lineCount;
        public int longestLine;
        public int totalLineLength;
        // = totalLineLength - number of lines + 1
        // = number of entities block by lines
        public int entitiesInLines;

        public bool showMergeAnimation;

        public Match() {
            id = matchCount++;
        }

        public void AddEntity(Entity e) {
            entities.Add(e);
        }

        public void EnsureEntity(Entity e) {
            entities.Ensure(e);
        }

        public override string ToString() {
            var t = string.Empty;
            if (entities != null)
                foreach (var entity in entities)
                    t += entity.gridPosition + " ";

            t += string.Format("lineCount:{0} blockCount:{1} longestLine:{2} totalLineLength:{3}", lineCount, blockCount, longestLine, totalLineLength);

            return t;
        }

        public string ToLogString() {
            // Needs activeEntity to be set.
            return "Match " + type + " " + entities.Count + " " + activeEntity.ToShortString();
        }

        public void Clear() {
            type = Type.Cascade;
            activeEntity = null;
            entities.Clear();
            patterns.Clear();
            UpdateStatistic();
        }

        /// <summary>
        /// Example: two crossing lines of 3 give lineCount 2, totalLineLength 6, longestLine 3 and
        /// entitiesInLines 5, since the shared cell is counted once. Block patterns add only to
        /// blockCount.
        /// </summary>
        public void UpdateStatistic() {
            blockCount = 0;
            lineCount = 0;
            longestLine = 0;
            totalLineLength = 0;
            foreach (var pattern in patterns) {
                if (pattern.type == Pattern.Type.Line) {
                    totalLineLength += pattern.count;
                    if (pattern.count > longestLine)
                        longestLine = pattern.count;
                    lineCount++;
                } else if (pattern.type == Pattern.Type.Block) {
                    blockCount++;
                }
            }
            // total - # lines + 1
            // for patterns: square -> lines=0,total=4 -> 5-1 = 4 ; line -> lines=1,total=4 -> 4-1+1=4
            entitiesInLines = lineCount > 0 ? totalLineLength - (lineCount - 1) : 0;
        }

        public enum Type {
            Cascade,
            Swap,
            TriggerBySwap,
            TriggerByTap,
            ChainReaction,
            ColorRemoval,
            SpecialItem
        }


        public struct Pattern {
            public Type type;
            public LineDirection lineDirection;
            public int count;
            public IntVector2 pos;

            public enum Type {
                Line,
                Block
            }

            public enum LineDirection {
                Up,
                Right
            }
        }
    }
}
