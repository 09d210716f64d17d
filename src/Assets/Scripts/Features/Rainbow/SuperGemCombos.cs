/*
 * Resolves what happens when two special gems are swapped into each other. CreateSwapResult pairs
 * the triggered entity with its swap partner, and GetCombo ORs one flag per gem into a single
 * ComboGemType key. OnCheckForValidTriggerBySwapping uses that key to report whether a swap forms
 * a combo. OnTrigger uses the same key to dispatch to one Handle method. Each handler adjusts gem
 * components on the entities, runs the matching injected gem feature, and increments one counter
 * in round.tracking.combos.
 */
using UnityEngine;

namespace PuzzleCore
{
    public class SuperGemCombos : Feature
    {
        /// <summary>
        /// Pairs the swap originator with its partner and the combo key computed from both gem
        /// types.
        /// </summary>
        private struct SwapResult
        {
            public Entity triggered;
            public Entity swapped;
            public ComboGemType combo;

            /// <summary>
            /// Produces text such as "Line LineGem+LineGem", listing the combo key and then the
            /// triggered and swapped types.
            /// </summary>
            public override string ToString()
            {
                return $"{combo} {triggered.type}+{swapped.type}";
            }
        }

        /// <summary>
        /// Each gem kind has its own bit, so ORing two kinds gives one key per unordered pair:
        /// LineGem with BombGem gives 1 | 2 = 3, which is Bomb | Line, whichever side was swapped.
        /// A pair of the same kind collapses to its single bit, so Line | Line is just Line.
        /// </summary>
        private enum ComboGemType
        {
            Line = 1 << 0,
            Bomb = 1 << 1,
            SwappableObjectiveRemover = 1 << 2,
            XBombGem = 1 << 3,

            /// <summary>
            /// All 31 low bits are set, so ORing None with any other member still gives None. A
            /// pair with even one unrecognised gem therefore never matches a combo case.
            /// </summary>
            None = int.MaxValue
        }

        [Inject] private Grid grid = null;
        [Inject] private HitEntity hitEntity = null;
        [Inject] private Explosions explosion = null;
        [Inject] private ViewFactory viewFactory = null;
        [Inject] private Sounds sounds = null;
        [Inject] private DelayedActionSystem delayedActionSystem = null;
        [Inject] private MoveSystem moveSystem = null;
        [Inject] private LineGem lineGemFeature = null;
        [Inject] private BombGem bombGemFeature = null;
        [Inject] private Configuration configuration = null;
        [Inject] private SwappableObjectiveRemover swappableObjectiveRemover = null;
        [Inject] private XBombGem xBombGemFeature = null;
        [Inject] private Round round;
        [Inject] private Pool pool = null;
        [Inject] private Events events = null;

        /// <summary>
        /// Combo settings are read from the live configuration on every access rather than cached.
        /// </summary>
        private Configuration.SuperGemCombosConfig Config
        {
            get { return configuration.core.superGemCombos; }
        }

        #region Visitor

        /// <summary>
        /// True only when both the entity and its swap partner map to a known gem kind.
        /// </summary>
        public bool OnCheckForValidTriggerBySwapping(Entity triggered)
        {
            return CreateSwapResult(triggered).combo != ComboGemType.None;
        }

        #endregion

        /// <summary>
        /// Argument order does not matter, because OR is symmetric.
        /// </summary>
        private static ComboGemType GetCombo(Entity a, Entity b)
        {
            return GetGemType(a) | GetGemType(b);
        }

        /// <summary>
        /// Matches on the entity's type string, so a type not listed here produces None.
        /// </summary>
        private static ComboGemType GetGemType(Entity a)
        {
            switch (a.type)
            {
                case "LineGem":
                    return ComboGemType.Line;
                case "BombGem":
                    return ComboGemType.Bomb;
                case "SwappableObjectiveRemover":
                    return ComboGemType.SwappableObjectiveRemover;
                case "XBombGem":
                    return ComboGemType.XBombGem;
                default:
                    return ComboGemType.None;
            }
        }

        #region Visitor

        /// <summary>
        /// Handles only swaps, and only on the entity marked as swap originator. The partner
        /// reaching this method would fail the originator check.
        /// </summary>
        [Priority(1000)]
        public bool OnTrigger(Entity triggered, TriggerType type, ref HitContext context)
        {
            if (type != TriggerType.Swapping || !triggered.swap.originator)
                return false;

            SwapResult swapResult = CreateSwapResult(triggered);

            // Both entities are flagged as triggered before any handler runs, so the effects a
            // handler starts see them as already used.
            swapResult.triggered.triggered = swapResult.swapped.triggered = true;

            switch (swapResult.combo)
            {
                case ComboGemType.Line:
                    HandleLineLineCombo(swapResult.triggered, swapResult.swapped, context);
                    break;
                case ComboGemType.Bomb:
                    HandleBombBombCombo(swapResult.triggered, swapResult.swapped, context);
                    break;
                case ComboGemType.SwappableObjectiveRemover:
                    HandleSwappableObjectiveRemoverCombo(swapResult.triggered, swapResult.swapped, context);
                    break;
                case ComboGemType.Bomb | ComboGemType.Line:
                    HandleLineBombCombo(swapResult.triggered, swapResult.swapped, context);
                    break;
                case ComboGemType.Line | ComboGemType.SwappableObjectiveRemover:
                    HandleLineSwappableObjectiveRemoverCombo(swapResult.triggered, swapResult.swapped, context);
                    break;
                case ComboGemType.Bomb | ComboGemType.SwappableObjectiveRemover:
                    HandleBombSwappableObjectiveRemoverCombo(swapResult.triggered, swapResult.swapped, context);
                    break;
                case ComboGemType.XBombGem:
                    HandleXBombXBombCombo(swapResult.triggered, swapResult.swapped, context);
                    break;
                case ComboGemType.XBombGem | ComboGemType.Bomb:
                    HandleXBombBombCombo(swapResult.triggered, swapResult.swapped, context);
                    break;
                case ComboGemType.XBombGem | ComboGemType.Line:
                    HandleXBombLineCombo(swapResult.triggered, swapResult.swapped, context);
                    break;
                case ComboGemType.XBombGem | ComboGemType.SwappableObjectiveRemover:
                    HandleXBombSwappableObjectiveRemoverCombo(swapResult.triggered, swapResult.swapped, context);
                    break;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Turns the triggered line gem into a cross by enabling both directions before executing
        /// it.
        /// </summary>
        private void HandleLineLineCombo(Entity triggered, Entity swapped, HitContext context)
        {
            triggered.lineGem.horizontal = true;
            triggered.lineGem.vertical = true;
            lineGemFeature.Execute(triggered, context);

            // The extra objective removal happens only when the combo config enables it.
            if (Config.removeAdditionalObjective)
            {
                hitEntity.FulfillObjectiveIfNecessary(triggered, 2, true);
            }

            round.tracking.combos.lineGemLineGem++;
        }

        private void HandleBombBombCombo(Entity triggered, Entity swapped, HitContext context)
        {
            // A radius of 2 is set on the triggered bomb before ExplodeBomb receives both bombs.
            triggered.bombGem.radius = 2;
            bombGemFeature.ExplodeBomb(triggered, swapped, context);

            if (Config.removeAdditionalObjective)
            {
                hitEntity.FulfillObjectiveIfNecessary(triggered, 2, true);
            }

            round.tracking.combos.bombGemBombGem++;
        }

        private void HandleSwappableObjectiveRemoverCombo(Entity triggered, Entity swapped, HitContext context)
        {
            triggered.triggered = swapped.triggered = true;
            hitEntity.HitPosition(triggered, context: context);
            hitEntity.HitPosition(swapped, context: context);

            // The argument true is passed here, while the combos with a line gem or bomb gem pass
            // false.
            var extraOrganeCount = events.GetExtraSwappableObjectiveRemoversToSpawn(true);

            // Worked example: with no extra removers, totalCount is 3 and halfCount is
            // CeilToInt(1.5) = 2. Indices 0 and 1 originate from triggered and index 2 from
            // swapped. The last argument is true only for i = 1. With 2 extra removers, totalCount
            // is 5 and halfCount is 3.
            var totalCount = 3 + extraOrganeCount;
            var halfCount = Mathf.CeilToInt(totalCount / 2f);

            for (int i = 0; i < totalCount; ++i)
            {
                var origin = i < halfCount ? triggered : swapped;

                swappableObjectiveRemover.RemoveObjective(origin, context, false, null, i % 2 == 1);
            }

            if (Config.removeAdditionalObjective)
            {
                hitEntity.FulfillObjectiveIfNecessary(triggered, 1);
            }

            round.tracking.combos.orgOrg++;
        }

        /// <summary>
        /// Fires both directions plus one additional line to each side from the triggered gem,
        /// whichever of the pair was the bomb.
        /// </summary>
        private void HandleLineBombCombo(Entity triggered, Entity swapped, HitContext context)
        {
            triggered.lineGem.horizontal = triggered.lineGem.vertical = true;
            triggered.lineGem.additionalLinesToEachSide = 1;
            lineGemFeature.Execute(triggered, context);

            if (Config.removeAdditionalObjective)
            {
                hitEntity.FulfillObjectiveIfNecessary(triggered, 2, true);
                // The swapped entity is passed 3 while the triggered one is passed 2.
                hitEntity.FulfillObjectiveIfNecessary(swapped, 3, true);
            }

            round.tracking.combos.lineGemBombGem++;
        }

        private void HandleLineSwappableObjectiveRemoverCombo(Entity triggered, Entity swapped, HitContext context)
        {
            // Either side of the pair can be the remover, so both roles are picked by type rather
            // than by swap order.
            var organeEntity = triggered.IsSwappableObjectiveRemover() ? triggered : swapped;
            var normalGem = triggered.IsSwappableObjectiveRemover() ? swapped : triggered;

            // The line gem's component is copied onto the remover, so the callback's
            // lineGemFeature.Execute(org) fires with the partner's line directions.
            organeEntity.lineGem = normalGem.lineGem;

            HitOrgAndPartner(organeEntity, normalGem, context);

            // Only this first removal carries the line gem callback. The extra removals below pass
            // null and false.
            swappableObjectiveRemover.RemoveObjective(organeEntity, context, true, (target, org) =>
                {
                    lineGemFeature.Execute(org, context);
                }, false);

            var extraOrganeCount = events.GetExtraSwappableObjectiveRemoversToSpawn(false);

            for (int i = 0; i < extraOrganeCount; ++i)
            {
                swappableObjectiveRemover.RemoveObjective(organeEntity, context, false, null, false);
            }

            round.tracking.combos.orgLineGem++;
        }

        private void HandleBombSwappableObjectiveRemoverCombo(Entity triggered, Entity swapped, HitContext context)
        {
            var organeEntity = triggered.IsSwappableObjectiveRemover() ? triggered : swapped;
            var normalGem = triggered.IsSwappableObjectiveRemover() ? swapped : triggered;

            // Same pattern as the line combo: the remover takes on the bomb component so the
            // callback can execute it as a bomb.
            organeEntity.bombGem = normalGem.bombGem;

            HitOrgAndPartner(organeEntity, normalGem, context);

            swappableObjectiveRemover.RemoveObjective(organeEntity, context, true, (target, org) =>
                {
                    bombGemFeature.Execute(org, context);
                }, false);

            var extraOrganeCount = events.GetExtraSwappableObjectiveRemoversToSpawn(false);

            for (int i = 0; i < extraOrganeCount; ++i)
            {
                swappableObjectiveRemover.RemoveObjective(organeEntity, context, false, null, false);
            }

            round.tracking.combos.orgBombGem++;
        }

        /// <summary>
        /// Whether the neighbours of both cells are also hit depends on the org config's
        /// comboHitsNeighbours flag.
        /// </summary>
        void HitOrgAndPartner(Entity sor, Entity other, HitContext context)
        {
            if (configuration.core.org.comboHitsNeighbours)
            {
                hitEntity.HitPositionAndNeighbors(sor, context: context);
                hitEntity.HitPositionAndNeighbors(other, context: context);
            }
            else
            {
                hitEntity.HitPosition(sor, context: context);
                hitEntity.HitPosition(other, context: context);
            }
        }

        /// <summary>
        /// Unlike the line and bomb combos, the X bomb combos call FulfillObjectiveIfNecessary
        /// without checking removeAdditionalObjective.
        /// </summary>
        private void HandleXBombXBombCombo(Entity triggered, Entity swapped, HitContext context)
        {
            triggered.xBombGem.addVertical = true;
            triggered.xBombGem.addHorizontal = true;
            xBombGemFeature.Execute(triggered, context);

            hitEntity.FulfillObjectiveIfNecessary(triggered, 2, true);

            round.tracking.combos.xBombGemXBombGem++;
        }

        private void HandleXBombBombCombo(Entity triggered, Entity swapped, HitContext context)
        {
            // Reads the component from whichever entity is the X bomb and assigns it to triggered.
            // Execute always runs on triggered, so it gets the X bomb settings even when triggered
            // was the bomb.
            var xBomb = triggered.IsXBombGem() ? triggered : swapped;
            var xBombComponent = xBomb.xBombGem;
            xBombComponent.addLinesToEachSide = true;
            triggered.xBombGem = xBombComponent;
            xBombGemFeature.Execute(triggered, context);

            hitEntity.FulfillObjectiveIfNecessary(triggered, 2, true);

            round.tracking.combos.bombGemXBombGem++;
        }

        private void HandleXBombLineCombo(Entity triggered, Entity swapped, HitContext context)
        {
            var xBomb = triggered.IsXBombGem() ? triggered : swapped;
            var lineGem = triggered.IsLineGem() ? triggered : swapped;

            var xBombComponent = xBomb.xBombGem;
            // The X bomb gains exactly the line directions the line gem had set.
            xBombComponent.addVertical = lineGem.lineGem.vertical;
            xBombComponent.addHorizontal = lineGem.lineGem.horizontal;
            triggered.xBombGem = xBombComponent;

            xBombGemFeature.Execute(triggered, context);
            // Both entities are hit after the execute call unless willBeDestroyed is already set
            // on them.
            EnsureHit(triggered, context);
            EnsureHit(swapped, context);

            hitEntity.FulfillObjectiveIfNecessary(triggered, 2, true);

            round.tracking.combos.lineGemXBombGem++;
        }

        private void EnsureHit(Entity e, HitContext context)
        {
            // Uses a hit count of 1 and the X bomb animation's hitDuration.
            if (e.willBeDestroyed == false)
                hitEntity.HitPosition(e, 1, xBombGemFeature.AnimationConfig.hitDuration, context);
        }

        private void HandleXBombSwappableObjectiveRemoverCombo(Entity triggered, Entity swapped, HitContext context)
        {
            var organeEntity = triggered.IsSwappableObjectiveRemover() ? triggered : swapped;
            var normalGem = triggered.IsSwappableObjectiveRemover() ? swapped : triggered;

            // Unlike the line and bomb remover combos, this one spawns no extra removers.
            organeEntity.xBombGem = normalGem.xBombGem;

            HitOrgAndPartner(organeEntity, normalGem, context);

            swappableObjectiveRemover.RemoveObjective(organeEntity, context, true, (target, org) =>
                                                                                      {
                                                                                          xBombGemFeature.Execute(org,
                                                                                              context);
                                                                                      }, false);

            round.tracking.combos.orgXBombGem++;
        }


        /// <summary>
        /// The partner is read from triggered.swap.partner. The combo field starts as None and is
        /// then overwritten by GetCombo.
        /// </summary>
        SwapResult CreateSwapResult(Entity triggered)
        {
            var swapResult = new SwapResult
                                 {
                                     combo = ComboGemType.None,
                                     triggered = triggered,
                                     swapped = triggered.swap.partner
                                 };

            swapResult.combo = GetCombo(swapResult.triggered, swapResult.swapped);
            return swapResult;
        }
    }
}
