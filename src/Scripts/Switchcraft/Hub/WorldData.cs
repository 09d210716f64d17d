/*
 * Plain serializable data classes for story chapters and gameplay tutorials, read through
 * Newtonsoft JSON. A chapter holds quests. Each quest has prerequisite lists and one conversation,
 * which is a graph of dialogue steps linked by integer ids in their prev and next lists. A step
 * can carry lines, options, an action name or any of several typed payloads. The tutorial classes
 * hold per-level title text and image-and-text steps.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace alsanor.switchcraft.application
{
#region Chapter
    [Serializable]
    public class ChapterConfig {
        public List<QuestConfig> quests = new List<QuestConfig>();
    }

    [Serializable]
    public class QuestConfig {
        public string id;
        public string title;
        public string group;
        public int price;
        public bool autoStart;
        public List<String> prevQuests = new List<string>();
        public List<String> prevChoices = new List<string>();
        public bool isOnlyOnePrevQuestRequired = false;
        public List<String> featureUnlocks = new List<string>();

        /// <summary>
        /// Starts as an empty conversation, so a quest with no conversation in its JSON still has
        /// an empty step list rather than null.
        /// </summary>
        public ConversationConfig conversation = new ConversationConfig();
    }

    [Serializable]
    public class ConversationConfig {
        public List<DialogueStepConfig> dialogueSteps = new List<DialogueStepConfig>();
    }

    [Serializable]
    public class DialogueStepConfig
    {
        /// <summary>
        /// The JsonIgnore properties are computed from the stored fields and are never written to
        /// or read from JSON.
        /// </summary>
        [JsonIgnore] 
        public bool IsStart => prev.Count == 0;

        [JsonIgnore] 
        public bool IsEnd => next.Count == 0;

        /// <summary>
        /// True when the action string parses to an enum value other than NONE.
        /// </summary>
        [JsonIgnore] 
        public bool IsAction => GetAction() != StoryConstants.Action.NONE;

        public StoryConstants.Action GetAction() {
            // The success flag is discarded, so the result is whatever TryParseEnum leaves in
            // result for a missing or unknown action.
            EnumUtils.TryParseEnum(action, out StoryConstants.Action result);
            return result;
        }


        [JsonIgnore]
        public bool HasOptions
        {
            // The null check covers JSON that sets options to null explicitly, which replaces the
            // empty list from the initialiser.
            get { return options != null && options.Count > 0; }
        }
        
        [JsonIgnore]
        public bool IsGate
        {
            // A gate counts only when a discussAllGate object is present and its isSetup flag is
            // true; a present object with isSetup false is not a gate.
            get { return discussAllGate != null && discussAllGate.isSetup; }
        }
        
        /// <summary>
        /// This id is the number that other steps list in their prev and next lists.
        /// </summary>
        public int id;
        public List<int> prev = new List<int>();
        public List<int> next = new List<int>();
        /// <summary>
        /// Defaults to true, so a step whose JSON omits isVisible stays visible.
        /// </summary>
        public bool isVisible = true;

        public string location;
        public string character;
        public string expression;
        public bool isThought;
        public List<string> lines = new List<string>();
        public List<DialogueOption> options = new List<DialogueOption>();
        public string action;
        /// <summary>
        /// None of the typed payload fields has an initialiser, so each stays null unless the
        /// step's JSON supplies it.
        /// </summary>
        public ShowItemConfig showItem;
        public FindObjectConfig findObject;
        public UnlockDecorationConfig unlockDecoration;
        public DiscussAllGateConfig discussAllGate;
        public ConsequenceConfig consequence;
        public DrawSymbolConfig drawSymbol;
        public AudioConfig audio;
        public string condition;

        public override string ToString() {
            // Example: id 4 with prev [2,3] and next [5] prints "id=4, prev=[2,3], next=[5]".
            return string.Format("id={0}, prev=[{1}], next=[{2}]", id, string.Join(",",prev.ConvertAll((i) => i.ToString()).ToArray()), string.Join(",",next.ConvertAll((i) => i.ToString()).ToArray()));
        }
    }

    [Serializable]
    public class ShowItemConfig
    {
        public string item;
        public string speaker;
        public string trivia;
    }

    [Serializable]
    public class FindObjectConfig {
        [Serializable]
        public class ItemConfig
        {
            public bool isRequired;
            public bool isVisible;
            public string item;
            public string trivia;
        }

        public string speaker;
        public List<ItemConfig> items = new List<ItemConfig>();
    }

    [Serializable]
    public class UnlockDecorationConfig
    {
        public string decoration;
    }

    [Serializable]
    public class DiscussAllGateConfig
    {
        public bool isSetup;
        public int choiceNodeId;
    }

    [Serializable]
    public class ConsequenceConfig
    {
        public string popup;
        public string id;
    }

    [Serializable]
    public class DialogueOption
    {
        public string line;
    }
    [Serializable]
    public class DrawSymbolConfig {
        public string titleText;
        public string startingDialog;
        public string retryDialog;
        public string successDialog;
        public string drawSymbolAssetPath;
    }

    [Serializable]
    public class AudioConfig {
        public string soundReference;
        public string musicReference;
        public float delay;
    }
#endregion
    
#region Gameplay Tutorials
[Serializable]
    public class GameplayTutorialsConfig {

        /// <summary>
        /// No initialiser, so this is null when the JSON omits tutorials.
        /// </summary>
        public List<GameplayTutorial> tutorials;
    }
    [Serializable]
    public class GameplayTutorial {
        public string levelId;
        public string titleText;

        /// <summary>
        /// An array without an initialiser, null when the JSON omits it.
        /// </summary>
        public GameplayTutorialStep[] tutorialSteps;
    }

    [Serializable]
    public class GameplayTutorialStep {
        public string imagePath;
        public bool usePreviousText;
        public string tutorialText;


    }
#endregion
}
