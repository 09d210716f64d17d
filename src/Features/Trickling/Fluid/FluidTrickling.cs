/*
 * Builds fixed fluid routes from spawners to receivers when a level starts, then trickles entities
 * along them. Initialization scans the grid, pairs spawners with receivers in scan order and grows
 * every route one cell per round from its spawner, turning whenever a perpendicular cell is free.
 * A shared position lookup keeps each cell in at most one route, and a single barrier makes routes
 * that turned wait for each other. Each trickle moves entities between consecutive route points
 * and refills, and all state is wiped when a level ends or starts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore{
    /// <summary>
    /// A route in order from its spawner cell; CurrentPosition and CurrentDirection are the growing
    /// head while routes are built, and id equals the route's index in fluidPaths.
    /// </summary>
    public class FluidPath
    {

        public int id;
        public Entity spawner;
        public Entity receiver;
        public List<IntVector2> points = new List<IntVector2>();


        public IntVector2 CurrentPosition { get; set; }
        public Direction CurrentDirection { get; set; }
        public Color Color { get; set; }
    }


    [RequiresFeatures(typeof(FluidSpawnerReceiver), typeof(TricklingSystem), typeof(DirectionalTrickling))]
    public class FluidTrickling : TricklingSystem
    {
        public const string FLUID = "fluid";



        [Inject] Grid grid;
        [Inject] Events events;
        [Inject] Pool pool;
        [Inject] Round round;

        /// <summary>
        /// At most one barrier exists at a time: the first turn creates it while none is active,
        /// and it is dropped once as many routes wait as there are spawners, or on Clear.
        /// </summary>
        private FluidTricklingBarrier barrier = null;

        private bool isPaused = false;

        /// <summary>
        /// Gizmo colours are picked by route index modulo five, so the sixth route reuses blue.
        /// </summary>
        public readonly Color[] COLORS = new Color[]
        {
            Color.blue,
            Color.cyan,
            Color.green,
            Color.red,
            Color.yellow
        };

        // quick access lookup positions
        private Dictionary<IntVector2, FluidPath> positionLookup = new Dictionary<IntVector2, FluidPath>();

        private List<FluidPath> fluidPaths = new List<FluidPath>();
        private List<FluidPath> fluidPathsAlternating = new List<FluidPath>();


        private List<Entity> spawners = new List<Entity>();
        private List<Entity> receivers = new List<Entity>();


        public List<FluidPath> FluidPaths
        {
            get { return fluidPaths; }
        }

        public override void OnLevelEnded()
        {
            Clear();
        }

        private void Clear()
        {
            positionLookup.Clear();
            fluidPaths.Clear();
            fluidPathsAlternating.Clear();
            spawners.Clear();
            receivers.Clear();
            barrier = null;
        }


        public override void OnLevelInitialized()
        {
            // Clearing first keeps a previous level's routes and claimed cells from blocking the
            // new search.
            Clear();
            FindPaths();
        }

        public override void OnTrickle(bool preventMatches = false, bool forceAssignColors = false)
        {
            // Nothing happens when no routes were found. The loop body runs at least once and
            // repeats only while some step reported a change and makePrediction is set;
            // actuallyMoveEntity is false for every pass after the first.
            if (fluidPaths.Count > 0)
            {

                PrepareEntities();
                bool dirty;

                do
                {
                    dirty = TrickleDownPath();
                    dirty |= TrickleDiagonal();
                    dirty |= Refill();
                    actuallyMoveEntity = false;
                } while (dirty && makePrediction);

                AssignAndCreateEntities(forceAssignColors, preventMatches);
            }
        }

        public void UpdateAreaDirection(IntVector2 pos, Direction dir)
        {

        }

        /// <summary>
        /// Walks every pair of neighbouring route points, so points (0,5),(0,4),(1,4) give moves
        /// (0,5)-&gt;(0,4) then (0,4)-&gt;(1,4); with |= every pair is still tried after one
        /// reports a change.
        /// </summary>
        bool TrickleDownPath()
        {
            var dirty = false;

            foreach (var path in fluidPaths)
            {
                for (int i = 0; i < path.points.Count - 1; i++)
                {
                    var from = path.points[i];
                    var to = path.points[i + 1];

                    dirty |= TrickleEntityFromTo(from.x, from.y, to.x, to.y);
                }
            }

            return dirty;
        }


        bool TrickleDiagonal()
        {
            var dirty = false;

            foreach (var path in fluidPathsAlternating)
            {
                for (int i = 0; i < path.points.Count - 1; i++)
                {
                }
            }

            return dirty;
        }

        /// <summary>
        /// Uses the same pair walk as TrickleDownPath but calls SpawnEntity; a route of one point
        /// yields no pairs.
        /// </summary>
        bool Refill()
        {
            var dirty = false;

            foreach (var path in fluidPaths)
            {
                for (int i = 0; i < path.points.Count - 1; i++)
                {
                    var from = path.points[i];
                    var to = path.points[i + 1];

                    dirty |= SpawnEntity(from.x, from.y, to.x, to.y);
                }
            }

            return dirty;
        }

        private void FindPaths()
        {
            // fields is indexed [x, y], so the scan runs column by column, and that order decides
            // which spawner pairs with which receiver.
            var gridW = grid.fields.GetLength(0);
            var gridH = grid.fields.GetLength(1);

            // find spawner and receiver positions
            //
            for (int i = 0; i < gridW; i++)
            {
                for (int j = 0; j < gridH; j++)
                {
                    var entity = grid.GetField(i, j);
                    if (entity.IsReceiving())
                    {
                        receivers.Add(entity);
                    }

                    else if (entity.IsSpawning())
                    {
                        spawners.Add(entity);
                    }
                }
            }

            // With unequal counts or no spawners the routes stay empty, so OnTrickle does nothing
            // for this level.
            if (spawners.Count != receivers.Count || spawners.Count == 0)
            {
                Log.WarningFormat("Spawners count {0} and receivers {1} does not match!", spawners.Count, receivers.Count);
                return;
            }

            // path finding
            //
            for (int i = 0; i < spawners.Count; i++)
            {
                if (i >= receivers.Count)
                {
                    break;
                }

                // The k-th spawner found is paired with the k-th receiver, and the route starts
                // heading the way its spawner points.
                var path = new FluidPath
                {
                    id = i,
                    spawner = spawners[i],
                    receiver = receivers[i],
                    points = new List<IntVector2>(),
                    CurrentDirection = spawners[i].spawning.direction
                };

                AddPosition(path, path.spawner.gridPosition);

                fluidPaths.Add(path);
            }


            // fill paths
            var wantsNext = true;

            // Each round advances every route not held by the barrier by at most one cell;
            // wantsNext turns false when a route fails to move or waits in the barrier with its
            // head on a receiver, and the rest of that round still runs before the loop stops.
            while (wantsNext)
            {
                foreach (var fluidPath in fluidPaths)
                {
                    if (CheckBarrier(fluidPath))
                    {
                        TurnIfPossible(fluidPath);

                        var didMove = MoveTowardsDirection(fluidPath);

                        var isReceiver = grid.GetField(fluidPath.CurrentPosition).IsReceiving();
                        var isWaitingInBarrier = isReceiver && barrier != null && barrier.waitingIds.Contains(fluidPath.id);

                        if (!didMove || isWaitingInBarrier)
                        {
                            wantsNext = false;
                        }
                    }
                }
            }

            for (int i = 0; i < fluidPaths.Count; i++)
            {
                var p = fluidPaths[i];

                if (p.spawner.HasView())
                {
                    var gizmo = p.spawner.view.gameObject.AddComponent<FluidPathGizmo>();
                    gizmo.ShowPath(p, COLORS[i % COLORS.Length]);
                }
            }

            Alternate(fluidPaths);
        }

        /// <summary>
        /// Claims pos for the route and moves its head there; it returns false without change when
        /// any route, this one included, already owns the cell. The first cell claimed after a
        /// barrier is created fixes its line, and a route whose cell lies on that line is marked
        /// waiting.
        /// </summary>
        private bool AddPosition(FluidPath path, IntVector2 pos)
        {
            var didAddPosition = true;
            if (!positionLookup.ContainsKey(pos))
            {
                path.points.Add(pos);
                positionLookup.Add(pos, path);
                path.CurrentPosition = pos;

                // add barrier if its the first movement after both paths turned
                if (barrier != null)
                {
                    if (barrier.isNew)
                    {
                        barrier.SetBarrierPosition(pos);
                    }

                    if (barrier.DidReached(path, pos))
                    {
                        barrier.waitingIds.Add(path.id);
                    }
                }
            }
            else
            {
                didAddPosition = false;
            }

            return didAddPosition;
        }

        // wait in barrier until other path has reached the same position
        private bool CheckBarrier(FluidPath path)
        {
            // With two routes, route 0 waits as {0} until route 1 also arrives; the count then
            // equals the spawner count, the barrier is dropped and both move on.
            if (barrier != null && barrier.waitingIds.Count == spawners.Count)
            {
                barrier = null;
            }
            return barrier == null || !barrier.waitingIds.Contains(path.id);
        }


        private void TurnIfPossible(FluidPath path)
        {
            // A route turns at most once per barrier.
            if (barrier != null && barrier.turnedIds.Contains(path.id))
            {
                return;
            }

            bool didTurn = false;
            // A free perpendicular cell wins over going straight, and the second check overrides
            // the first: heading Down at (3,5) with (2,5) and (4,5) free ends up Right; horizontal
            // routes likewise prefer Up over Down.
            if ((path.CurrentDirection == Direction.Down || path.CurrentDirection == Direction.Up))
            {
                var left = path.CurrentPosition + IntVector2.left;
                if (CanMove(left))
                {
                    path.CurrentDirection = Direction.Left;
                    didTurn = true;
                }

                var right = path.CurrentPosition + IntVector2.right;
                if (CanMove(right))
                {
                    path.CurrentDirection = Direction.Right;
                    didTurn = true;
                }
            }
            else if ((path.CurrentDirection == Direction.Right || path.CurrentDirection == Direction.Left))
            {
                var down = path.CurrentPosition + IntVector2.down;
                if (CanMove(down))
                {
                    path.CurrentDirection = Direction.Down;
                    didTurn = true;
                }

                var up = path.CurrentPosition + IntVector2.up;
                if (CanMove(up))
                {
                    path.CurrentDirection = Direction.Up;
                    didTurn = true;
                }
            }

            if (didTurn)
            {
                // The first turn decides the barrier axis: turning into a horizontal direction
                // sets waitX, a vertical one waitY.
                if (barrier == null)
                {
                    barrier = new FluidTricklingBarrier
                    {
                        isNew = true,
                        waitX = path.CurrentDirection == Direction.Left || path.CurrentDirection == Direction.Right,
                        waitY = path.CurrentDirection == Direction.Up || path.CurrentDirection == Direction.Down
                    };
                }

                barrier.turnedIds.Add(path.id);
            }
        }

        /// <summary>
        /// A cell is usable when it lies inside the item bounds, its field is not empty and no
        /// route has claimed it.
        /// </summary>
        private bool CanMove(IntVector2 pos)
        {
            return
                grid.items.InBounds(pos) &&
                !grid.GetFieldIfValid(pos).IsEmptyField() &&
                !positionLookup.ContainsKey(pos);
        }


        private bool MoveTowardsDirection(FluidPath path)
        {
            var dir = path.CurrentDirection;
            // Up is +y and Down is -y; None gives (0,0), so next is the already claimed head and
            // the move fails.
            var dirVec = new IntVector2(
                dir == Direction.Right ? 1 : dir == Direction.Left ? -1 : 0,
                dir == Direction.Up ? 1 : dir == Direction.Down ? -1 : 0
            );
            var next = path.CurrentPosition + dirVec;

            if (!CanMove(next))
            {
                return false;
            }

            return AddPosition(path, next);
        }


        /// <summary>
        /// Even indexes keep their own route and odd index i takes paths[Count - i], so four routes
        /// A,B,C,D become A,D,C,B.
        /// </summary>
        private void Alternate(List<FluidPath> paths)
        {
            fluidPathsAlternating.Clear();

            for (int i = 0; i < paths.Count; i++)
            {
                if (i % 2 == 0)
                {
                    fluidPathsAlternating.Add(paths[i]);
                }
                else
                {
                    var index = paths.Count - i;
                    fluidPathsAlternating.Add(paths[index]);
                }
            }
        }

    }

}
