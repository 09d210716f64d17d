/*
 * Edits a dialogue graph in which each step links forward through next and back through prev. A
 * step with several successors holds one option label per successor, at the same index. Every
 * editing method rewires links and then calls Cleanup, which matches options to next, prunes
 * redundant branches and reorders steps along a depth-first topological order from the single
 * start step. BuildStepsAndLanes uses that same order to give each reachable step a layout lane.
 */
using System.Collections.Generic;
using PuzzleCore;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub {
    public class ConversationConfigAccessor {
        /// <summary>
        /// Step list read from the config at construction; every operation edits it in place, and
        /// GetStep looks steps up in it by id.
        /// </summary>
        private readonly List<DialogueStepConfig> _steps;
        private const string PLACEHOLDER_LINE = "<NEW STEP>";
        private const string PLACEHOLDER_OPTION_FORMAT = "<Option {0}>";

        public ConversationConfigAccessor(ConversationConfig conversationConfig) {
            _steps = conversationConfig.dialogueSteps;
        }

        public DialogueStepConfig GetStep(int id) {
            return _steps.Find(s => s.id == id);
        }

        /// <summary>
        /// Exactly one step must be marked as start; zero or several throw, and because the
        /// topological order begins here, every Cleanup call throws in those cases too.
        /// </summary>
        public DialogueStepConfig GetFirstStep() {
            List<DialogueStepConfig> startSteps = _steps.FindAll(step => step.IsStart);

            if (startSteps.Count == 0) {
                throw new UnityException("Start step missing!");
            }

            if (startSteps.Count > 1) {
                throw new UnityException("Multiple start steps found!");
            }

            return startSteps[0];
        }

        public void DeleteStep(int stepId) {
            DialogueStepConfig stepToRemove = GetStep(stepId);
            // Only the first successor takes over the removed step's incoming links; for A -> B ->
            // C, deleting B turns A.next into [C] and C.prev into [A].
            DialogueStepConfig stepToConnectWithPrevSteps = stepToRemove.next.Count > 0 ? GetStep(stepToRemove.next[0]) : null;
            var prevSteps = stepToRemove.prev.ConvertAll(GetStep);
            foreach (var prevStep in prevSteps) {
                if (stepToConnectWithPrevSteps != null) {
                    // Swapping the id at the same index keeps the predecessor's option label tied
                    // to the branch it belonged to.
                    int indexOfStepToRemove = prevStep.next.IndexOf(stepToRemove.id);
                    prevStep.next.RemoveAt(indexOfStepToRemove);
                    prevStep.next.Insert(indexOfStepToRemove, stepToConnectWithPrevSteps.id);
                } else {
                    // With no successor the link is dropped along with the option at the same
                    // index; one or fewer remaining options means the step is no longer a choice.
                    int indexOfStepToRemove = prevStep.next.IndexOf(stepToRemove.id);
                    prevStep.next.Remove(stepToRemove.id);
                    if (prevStep.options != null) {
                        prevStep.options.RemoveAt(indexOfStepToRemove);
                        if (prevStep.options.Count <= 1) {
                            prevStep.options = null;
                        }
                    }
                }
            }

            if (stepToConnectWithPrevSteps != null) {
                // The removed step's predecessors are spliced in where it stood in the successor's
                // prev list.
                int indexOfStepToRemove = stepToConnectWithPrevSteps.prev.IndexOf(stepToRemove.id);
                stepToConnectWithPrevSteps.prev.RemoveAt(indexOfStepToRemove);
                stepToConnectWithPrevSteps.prev.InsertRange(indexOfStepToRemove, stepToRemove.prev);
            }

            _steps.Remove(stepToRemove);
            // The graph is never left empty: a placeholder player speech step with id 0 takes the
            // place of the last deleted step.
            if (_steps.Count == 0) {
                DialogueStepConfig newStep = new DialogueStepConfig();
                DialogueStepUtils.SetupForType(newStep, DialogueStepType.Speech);
                newStep.character = StoryConstants.Character.Player.ToString();
                newStep.lines = new List<string> {PLACEHOLDER_LINE};
                newStep.id = 0;
                _steps.Add(newStep);
            }

            Cleanup();
        }

        public void DuplicateStep(int stepId) {
            DialogueStepConfig stepToDuplicate = GetStep(stepId);
            // The copy keeps the original's content and outgoing links and is placed directly
            // after it, so A -> [X, Y] becomes A -> A' -> [X, Y].
            DialogueStepConfig stepCopy = stepToDuplicate.WithJson();
            var nextSteps = stepToDuplicate.next.Count > 0 ? stepToDuplicate.next.ConvertAll(GetStep) : null;
            stepCopy.id = DialogueStepUtils.GetMaxId(_steps) + 1;
            stepCopy.next = new List<int>(stepToDuplicate.next);
            stepCopy.prev = new List<int>{stepToDuplicate.id};
            // The original now has a single successor, so Cleanup nulls its option list whenever
            // that list's length is not one.
            stepToDuplicate.next = new List<int> {stepCopy.id};

            if (nextSteps != null) {
                foreach (var nextStep in nextSteps) {
                    int indexOfStepToDuplicate = nextStep.prev.IndexOf(stepToDuplicate.id);
                    nextStep.prev.RemoveAt(indexOfStepToDuplicate);
                    nextStep.prev.Insert(indexOfStepToDuplicate, stepCopy.id);
                }
            }

            _steps.Add(stepCopy);
            Cleanup();
        }

        /// <summary>
        /// Adds a placeholder player speech step as a new successor and returns its id, which is
        /// one above the current highest id.
        /// </summary>
        public int BranchFromStep(int stepId) {
            DialogueStepConfig stepToBranchFrom = GetStep(stepId);
            DialogueStepConfig newStep = new DialogueStepConfig();
            DialogueStepUtils.SetupForType(newStep, DialogueStepType.Speech);
            newStep.character = StoryConstants.Character.Player.ToString();
            newStep.lines = new List<string> {PLACEHOLDER_LINE};
            newStep.id = DialogueStepUtils.GetMaxId(_steps) + 1;
            newStep.prev = new List<int>{stepToBranchFrom.id};

            // A non-choice step gets two fresh labels, <Option 1> and <Option 2>, in place of any
            // existing ones; a choice step gains one label numbered after its current count, e.g.
            // <Option 3> for a third.
            if (DialogueStepUtils.GetStepType(stepToBranchFrom) != DialogueStepType.Choice) {
                stepToBranchFrom.options = new List<DialogueOption> {
                    new DialogueOption {line = string.Format(PLACEHOLDER_OPTION_FORMAT, 1)},
                    new DialogueOption {line = string.Format(PLACEHOLDER_OPTION_FORMAT, 2)}
                };
            } else {
                stepToBranchFrom.options.Add(new DialogueOption { line = string.Format(PLACEHOLDER_OPTION_FORMAT, stepToBranchFrom.options.Count + 1) });
            }

            // If the step had no successor before, next ends with one entry and Cleanup drops the
            // two labels, leaving a plain link.
            stepToBranchFrom.next.Add(newStep.id);
            _steps.Add(newStep);
            Cleanup();
            return newStep.id;
        }

        /// <summary>
        /// Replaces all outgoing links with a single link to nextId and records the back-link;
        /// Cleanup then nulls any option list whose length is not one.
        /// </summary>
        public void SetNext(int stepId, int nextId) {
            DialogueStepConfig stepToUpdate = GetStep(stepId);
            stepToUpdate.next = new List<int>{nextId};

            DialogueStepConfig nextStepToUpdate = GetStep(nextId);
            nextStepToUpdate.prev.Add(stepToUpdate.id);

            Cleanup();
        }

        public void CopyFrom(int stepId, int copyFromId) {
            DialogueStepConfig stepToReplace = GetStep(stepId);
            DialogueStepConfig copyFrom = GetStep(copyFromId);
            // The replacement takes copyFrom's content but keeps this step's id and copies of its
            // links, so no other step needs rewiring; Cleanup reconciles any option list with the
            // kept next list.
            DialogueStepConfig copiedStep = copyFrom.WithJson();
            copiedStep.id = stepToReplace.id;
            copiedStep.prev = new List<int>(stepToReplace.prev);
            copiedStep.next = new List<int>(stepToReplace.next);

            _steps.Remove(stepToReplace);
            // Appending puts the step at the end of the list; the topological sort in Cleanup
            // moves it back into place.
            _steps.Add(copiedStep);

            Cleanup();
        }

        public void ReplaceStep(DialogueStepConfig step, DialogueStepConfig newStep) {
            // step must be found in the list by IndexOf; otherwise the index of -1 makes the
            // indexer throw.
            var index= _steps.IndexOf(step);
            _steps[index] = newStep;
            Cleanup();
        }

        public void Cleanup() {
            // Options are aligned with next first because branch pruning removes entries from both
            // lists at the same index; sorting comes last so it sees the final links.
            CleanupOptions();
            CleanupEmptyBranches();
            SortStepsTopologically();
        }

        private void CleanupOptions() {
            // update options and next steps to be the same amount
            foreach (var step in _steps) {
                // Steps without options are left alone. On a mismatch, zero or one successor
                // clears the options, missing labels are padded with numbered placeholders (3
                // successors and 1 label add <Option 2> and <Option 3>), and extra labels are cut
                // from the end.
                if (step.options != null && step.options.Count != step.next.Count) {
                    if (step.next.Count <= 1) {
                        step.options = null;
                    } else {
                        if (step.options.Count < step.next.Count) {
                            for (int i = step.options.Count; i < step.next.Count; i++) {
                                step.options.Add(new DialogueOption { line = string.Format(PLACEHOLDER_OPTION_FORMAT, i + 1) });
                            }
                        } else if(step.options.Count > step.next.Count) {
                            // shouldn't happen, but can't hurt
                            step.options.RemoveRange(step.next.Count, step.options.Count - step.next.Count);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A successor that another successor of the same step can already reach is redundant; for
        /// A.next [B, C] with B -&gt; C, the link A -&gt; C is removed with its option and A's
        /// entry in C.prev.
        /// </summary>
        private void CleanupEmptyBranches() {
            // remove empty branches
            foreach (var step in _steps) {
                bool removedBranch;
                // Removing an entry shifts the indices, so the scan restarts for the same step
                // until a pass removes nothing.
                do {
                    removedBranch = false;
                    for (int stepNextIndex = 0; stepNextIndex < step.next.Count; stepNextIndex++) {
                        var stepNext = GetStep(step.next[stepNextIndex]);
                        for (int otherStepNextIndex = 0; otherStepNextIndex < step.next.Count; otherStepNextIndex++) {
                            if (stepNextIndex == otherStepNextIndex) {
                                continue;
                            }
                            var otherStepNext = GetStep(step.next[otherStepNextIndex]);
                            // CanReachFromTo returns true when both are the same step, so a
                            // duplicate entry in next is removed too and the first one is kept.
                            if (CanReachFromTo(stepNext, otherStepNext)) {
                                step.next.RemoveAt(otherStepNextIndex);
                                step.options.RemoveAt(otherStepNextIndex);
                                if (step.options.Count <= 1) {
                                    step.options = null;
                                }
                                otherStepNext.prev.Remove(step.id);
                                removedBranch = true;
                                break;
                            }
                        }
                        if (removedBranch) {
                            break;
                        }
                    }
                } while (removedBranch);
            }
        }

        /// <summary>
        /// Searches level by level from origin's successors; each id is expanded once, so cycles
        /// end the search, and the target is checked before the visited test.
        /// </summary>
        private bool CanReachFromTo(DialogueStepConfig origin, DialogueStepConfig target) {
            // breadth first search as we expect that the target is close enough to the origin for this being more efficient
            if (origin == target) {
                return true;
            }
            var visitedStepIds = new HashSet<int>();
            var stepNextStepIds = new List<int>(origin.next);
            while (stepNextStepIds.Count > 0) {
                var newStepNextStepIds = new List<int>();
                foreach (var nextStepId in stepNextStepIds) {
                    if (nextStepId == target.id) {
                        return true;
                    }
                    if (!visitedStepIds.Add(nextStepId)) {
                        continue;
                    }
                    var nextStep = GetStep(nextStepId);
                    newStepNextStepIds.AddRange(nextStep.next);
                }
                stepNextStepIds = newStepNextStepIds;
            }
            return false;
        }

        private void SortStepsTopologically() {
            List<DialogueStepConfig> topologicalOrder = GetTopologicalOrder();
            // Steps not reachable from the start step are not in the order, get index -1 and sort
            // ahead of all reachable steps; List.Sort is not stable, so their relative order can
            // change.
            _steps.Sort((s1, s2) => {
                int index1 = topologicalOrder.IndexOf(s1);
                int index2 = topologicalOrder.IndexOf(s2);
                return index1.CompareTo(index2);
            });
        }

        /// <summary>
        /// builds a list of steps and assigns a "lane" to each step using a topological
        /// traversal and recursively assigning lanes so branches don't overlap AND are
        /// near the most probable "center lane"
        /// </summary>
        public List<StepAndLane> BuildStepsAndLanes() {
            List<DialogueStepConfig> topologicalOrder = GetTopologicalOrder();
            return CalculateLanesForSteps(topologicalOrder);
        }

        /// <summary>
        /// Pairs a step with its layout lane; lane 0 is the start step's lane, and later options
        /// take higher lanes.
        /// </summary>
        public class StepAndLane {
            public DialogueStepConfig step;
            public int lane;
        }

        private List<DialogueStepConfig> GetTopologicalOrder() {
            // see also: https://www.geeksforgeeks.org/topological-sorting/

            // we don't assume that the first step is actually the root step...see `GetFirstStep()`
            List<DialogueStepConfig> topologicalOrder = null;
            DialogueStepConfig rootStep = GetFirstStep();
            if (rootStep != null) {
                List<DialogueStepConfig> postOrder = new List<DialogueStepConfig>();
                var visited = new HashSet<DialogueStepConfig>();
                TraverseDepthFirstRecursively(rootStep,ref postOrder, ref visited);
                // The reversed post-order puts every step before its successors, as long as the
                // graph has no cycle.
                postOrder.Reverse();
                topologicalOrder = postOrder;
            }
            return topologicalOrder;
        }

        private void TraverseDepthFirstRecursively(DialogueStepConfig step, ref List<DialogueStepConfig> postOrder, ref HashSet<DialogueStepConfig> visited) {
            // note: this method should only be called with the first step in the chunk :)
            // otherwise, it may (and probably will) crash!
            visited.Add(step);
            // Children are visited last to first, so after reversal an earlier option's subtree
            // comes before a later one's: A.next [B, C] gives post-order [C, B, A] and order [A,
            // B, C].
            for (int i = step.next.Count - 1; i >= 0; i--) {
                var nextStepId = step.next[i];
                var nextStep = GetStep(nextStepId);
                // A dangling id stops this step's traversal before the step is added to the
                // post-order, so the step and any children not yet visited drop out of the order.
                if (nextStep == null) {
                    SBDebug.LogError($"No step with id {nextStepId} in graph!");
                    return;
                }
                if (!visited.Contains(nextStep)) {
                    TraverseDepthFirstRecursively(nextStep, ref postOrder, ref visited);
                }
            }
            postOrder.Add(step);
        }

        private List<StepAndLane> CalculateLanesForSteps(List<DialogueStepConfig> topologicalOrder) {
            List<StepAndLane> stepsAndLanes = new List<StepAndLane>(topologicalOrder.Count) {
                new StepAndLane {step = topologicalOrder[0], lane = 0},
            };
            for (int i = 1; i < topologicalOrder.Count; i++) {
                var step = topologicalOrder[i];
                int lane;
                if (step.prev.Count > 1) {
                    // there is more than one previous step. this means this step is the "join" step
                    // these steps will always be placed on the lowest lane, so get that lane of all prev steps
                    int minLaneOfParents = int.MaxValue;
                    step.prev.ForEach(prevStepId => {
                        var parentStep = stepsAndLanes.Find(s => s.step.id == prevStepId);
                        minLaneOfParents = Mathf.Min(parentStep.lane, minLaneOfParents);
                    });
                    lane = minLaneOfParents;
                } else {
                    // there is exactly one parent step
                    var parentStep = stepsAndLanes.Find(s => s.step.id == step.prev[0]);
                    // now we know that the parent step has been handled, we want to figure out, which lane in which each step of this branch is supposed to be
                    int parentStepNextIndex = parentStep.step.next.IndexOf(step.id);
                    // first option is always in same lane as parent, because it is the "more likely" option
                    if (parentStepNextIndex == 0) {
                        lane = parentStep.lane;
                    } else {
                        // any other option should go a lane above the highest lane of steps that come before this step in the sort order and that are also children of our parent step
                        var laneBelow = parentStep.lane;
                        var indexOfParentStep = stepsAndLanes.IndexOf(parentStep);
                        // Scans every entry placed after the parent and before this step, which
                        // are the subtrees of the parent's earlier options. E.g. A (lane 0) with
                        // next [B, C], B -> D, C -> E orders as A, B, D, C, E: B and D stay on
                        // lane 0, C goes to lane 1, and E follows C on lane 1.
                        for (int previousStepsInSortOrderIndex = indexOfParentStep + 1; previousStepsInSortOrderIndex < i; previousStepsInSortOrderIndex++) {
                            laneBelow = Mathf.Max(stepsAndLanes[previousStepsInSortOrderIndex].lane, laneBelow);
                        }
                        lane = laneBelow + 1;
                    }
                }
                stepsAndLanes.Add(new StepAndLane {step = step, lane = lane});
            }

            return stepsAndLanes;
        }
    }
}
