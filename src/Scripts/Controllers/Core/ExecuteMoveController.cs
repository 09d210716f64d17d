namespace PuzzleCore
{
	/// <summary>Carries out a player's move: swaps two items (or an item with an empty cell, through a placeholder
	/// partner). Whether the swap was valid is decided when the items arrive (Swapper), which then confirms it.</summary>
	public class ExecuteMoveController : Controller
	{
		[Inject] private Grid grid;
		[Inject] private Pool pool;
		[Inject] private Events events;
		[Inject] private Round round;

		public bool awaitingConfirmation { get; private set; }

		/// <summary>Swaps the move's entities; a move without a target is a super gem triggered by a double tap.</summary>
		public void Execute(PossibleMove move)
		{
			if (move.target != null)
			{
				ExecuteSwap(move.origin, move.target, move.origin.gridPosition, move.target.gridPosition);
			}
			else if (move.origin.triggerByDoubleTapping && !move.origin.triggered)
			{
				Tap(move.origin);
			}
		}

		void Tap(Entity e)
		{
			round.movesMade++;
			round.turn++;
			events.MoveMade();
			e.triggered = true;
			var context = new HitContext { match = new Match { type = Match.Type.TriggerByTap, activeEntity = e } };
			events.Trigger(e, TriggerType.Tap, ref context);
		}

		public void ExecuteSwap(Entity a, Entity b, IntVector2 from, IntVector2 to)
		{
			if (b == null)
			{
				b = CreatePlaceholder(to);
			}

			a.swap = new SwapComponent { active = true, partner = b, from = from, originator = true };
			b.swap = new SwapComponent { active = true, partner = a, from = to, originator = false };
			a.Move(from, to);
			b.Move(to, from);
			grid.SetItem(to, a);
			grid.SetItem(from, b);
			awaitingConfirmation = true;

			events.Swap(a, b);
		}

		public void ConfirmValidMove()
		{
			awaitingConfirmation = false;
		}

		Entity CreatePlaceholder(IntVector2 position)
		{
			var placeholder = pool.CreateEntity();
			placeholder.type = EntityType.Placeholder;
			placeholder.layer = Layer.Item;
			placeholder.position = position;
			placeholder.move.target = position;
			return placeholder;
		}
	}
}
