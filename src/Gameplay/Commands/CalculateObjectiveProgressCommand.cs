/*
 * Combines all of the round's objectives into one percentage, truncated and capped at 100; a zero
 * total target, as with no objectives at all, logs an error and returns 0.
 */
using PuzzleCore;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;


namespace alsanor.switchcraft.gameplay
{
    public class CalculateObjectiveProgressCommand : BaseCommand
    {
        public float Execute()
        {
            int currentAmount = 0;
            int targetAmount = 0;

            Round round = Injector.Get<Round>();
	        foreach (Objective objective in round.objectiveProgress)
			{
				currentAmount += objective.currentAmount;
				targetAmount += objective.targetAmount;
			}

			if (targetAmount == 0)
			{
				SBDebug.LogError("Potential division by zero");
				return 0.0f;
			}
		    // Compares totals rather than per-objective ratios. For example, 3 of 5 plus 7 of 10
		    // gives 10/15, which is 66.67 and truncates to 66; 12/10 caps at 100.
		    int ratio = (int) (100 * ((float)currentAmount) / targetAmount);
            if (ratio > 100)
            {
                ratio = 100;
            }
            return ratio;
        }
    }
}
