using System.Collections;
using System.Linq;
using alsanor.switchcraft.gameplay;
using PuzzleCore;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Switchcraft.Tests
{
    /// <summary>A round of the puzzle core joined as GameplayStartupCommand joins it: the Engine from Resources, a new
    /// event stream, the level, the flow's InitLevel and StartLevel, then frames on the player loop. The scene holds
    /// no board view, so the core runs headless and a swap goes to ExecuteMoveController as Swapper passes it on.</summary>
    public abstract class Board : Player
    {
        protected const float Frame = 1f / 60f;
        protected Engine engine;
        protected static Round round => Injector.Get<Round>();
        protected static Grid grid => Injector.Get<Grid>();
        protected static GameplayPuzzleCoreFlow flow => Injector.Get<GameplayPuzzleCoreFlow>();
        protected static Objective objective => round.objectiveProgress[0];

        protected Board() => Open();

        /// <summary>The gameplay scene is loaded (the level label is all of it that the headless core needs).</summary>
        protected static void Open()
        {
            Prefabs.Register("Engine").Root(typeof(Engine));
            Scenes.Register("Gameplay").Root("Injectable", typeof(LevelLabelView));
            SceneManager.LoadScene("Gameplay");
            PlayerLoop.Frame(Frame);
        }

        protected static Level LoadLevel(string id) =>
            JsonUtility.FromJson<Level>(Resources.Load<TextAsset>("Levels/levels/" + id).text);

        /// <summary>The first shipped level with its board replaced by the given rows of cell codes (top row first,
        /// under a row of spawners), its moves and its target of red gems.</summary>
        protected static Level Design(int moves, int redGems, params string[] rows)
        {
            var level = LoadLevel("level1");
            int width = rows[0].Split('|').Length;
            level.width = width;
            level.height = rows.Length + 1;
            level.fields = new[] { string.Join("|", Enumerable.Repeat("s0", width)) }.Concat(rows.Select(r => "")).ToArray();
            level.items = new[] { "" }.Concat(rows).ToArray();
            level.moves = moves;
            level.objectives[0].targetAmount = redGems;
            return level;
        }

        /// <summary>Starts the level and returns once its round has started.</summary>
        protected void Start(Level level, bool saveStream = false)
        {
            engine = Object.FindObjectOfType<Engine>() ?? Object.Instantiate(Resources.Load<Engine>("Engine"));
            Injector.Get<User>().state.currentLevelNumber = engine.CreateNewStream(1, saveStream);
            if (engine.writer != null) engine.writer.Write(false);
            else if (engine.reader != null && engine.reader.ReadBoolean()) JsonUtility.FromJsonOverwrite(engine.reader.ReadString(), level);
            bool loaded = false;
            IEnumerator Load()
            {
                yield return flow.InitLevel(level);
                loaded = true;
            }
            engine.StartCoroutine(Load());
            for (int i = 0; i < 600 && !loaded; i++) PlayerLoop.Frame(Frame);
            flow.StartLevel();
        }

        /// <summary>The player drags the item at (x, y) to (toX, toY): what Swapper does with a drag on the board
        /// while the round is playing and moves are left.</summary>
        protected static void Swap(int x, int y, int toX, int toY)
        {
            IntVector2 from = new IntVector2(x, y), to = new IntVector2(toX, toY);
            Entity a = grid.GetItemIfValid(from), b = grid.GetItemIfValid(to);
            if (round.playing && round.movesLeft > 0 && Injector.Get<Swapper>().IsSwappable(a, b, grid.GetField(to)))
                Injector.Get<ExecuteMoveController>().ExecuteSwap(a, b, from, to);
            PlayerLoop.Frame(Frame);
        }

        /// <summary>The board as text: each cell's item type and colour, row by row.</summary>
        protected static string Cells() =>
            string.Join(",", grid.items.Cast<Entity>().Select(e => e == null ? "-" : e.type + (int)e.color));

        /// <summary>Runs frames until the board has settled (nothing moving, falling or pending).</summary>
        protected static void Settle()
        {
            var core = Injector.Get<Core>();
            for (int i = 0; i < 1200 && !core.EntitiesSettled; i++) PlayerLoop.Frame(Frame);
        }
    }
}
