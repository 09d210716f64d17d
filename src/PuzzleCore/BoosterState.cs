/// <summary>How a booster view shows its booster: in the game (available, active, exhausted, locked) and in the
/// level editor (selected or not).</summary>
public enum BoosterState
{
	Available,
	Active,
	Exhausted,
	Locked,
	selected,
	unselected
}
