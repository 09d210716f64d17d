/*
 * Debug modal whose buttons and toggles edit the local user's progress, change persisted debug
 * flags, and launch test content. OnPostConstruct wires every control once. Star, coin and ad-cap
 * edits change UserDataModel and then run SaveUserDataCommand. Each toggle is first set from
 * DebugOptions.Instance and then writes its value back and calls DebugOptions.Save. Other buttons
 * reset the user, change lives, open further debug modals, start a chosen level through the
 * loadGameplay signal, or build and show a sandbox conversation. Raising stars goes through
 * AddStoryCurrencyCappedByLevels, which limits stars by the number of levels.
 */
using Alsanor.Signals;
using alsanor.spiritbubbles.application;
using System;
using alsanor.switchcraft.application;
using Alsanor.Services.SBS;
using alsanor.spiritbubbles;
using System.Linq;
using System.Collections.Generic;
using alsanor.spiritbubbles.foundation;
using UnityEngine;
using UnityEngine.UI;
using alsanor.switchcraft.gameplay;
using UnityEngine.SceneManagement;

using PuzzleCore;

namespace alsanor.switchcraft.hub
{
  public class DebugOptionsRoot : AnimatedModalSceneRoot
  {
    public Button closeButton;

    public Button resetButton;

    public Button starsMinusButton;

    public Button starsPlusSmallButton;

    public Button starsPlusBigButton;

    public Button coinsAddSmallAmountButton;

    public Button coinsAddBigAmountButton;

    public Button coinsRemoveButton;

    public Button livesDownButton;

    public Button livesUpButton;

    public Button questsToSkipButton;

    public Button consequencesToForceButton;

    public Button questConversationEditorButton;

    public Button screenshotLevelsButton;

    public Toggle presentationModeToggle;

    public Toggle forceBundledConfigsToggle;
    
    public Toggle isSpeedingUpNotificationsToggle;

    public InputField launchLevelInputField;

    public Button launchLevelButton;

    public Button startSandboxQuestButton;

    public Button resetVideoAdCapsButton;

    /// <summary>
    /// Injected services and models shared by the click handlers below.
    /// </summary>
    [Inject]
    protected CommandFactory _commandFactory;

    [Inject]
    protected ApplicationSignals _applicationSignals;

    [Inject]
    protected UserDataModel _userDataModel;

    [Inject]
    protected ILocalUserDataService _localUserDataService;

    [Inject]
    protected LevelModel _levelModel;

    [Inject]
    protected QuestConversationTrackingModel _questConversationTrackingModel;

    public override void OnPostConstruct()
    {
      base.OnPostConstruct();
      closeButton.AddClickListener(Dismiss);
      resetButton.AddClickListener(delegate
      {
        _commandFactory.Get<ResetUserCommand>().CI_Execute();
      });
      starsMinusButton.AddClickListener(delegate
      {
        // Decrements, then clamps at zero, so clicking with 0 stars leaves 0 (0 → -1 → 0).
        _userDataModel.progress.storyProgress.currency--;
        if (_userDataModel.progress.storyProgress.currency < 0)
        {
          _userDataModel.progress.storyProgress.currency = 0;
        }
        _commandFactory.Get<SaveUserDataCommand>().Execute();
      });
      starsPlusSmallButton.AddClickListener(delegate
      {
        // Adds stars through the level cap, so near the cap the gain can be smaller than 1 or 10.
        AddStoryCurrencyCappedByLevels(1);
      });
      starsPlusBigButton.AddClickListener(delegate
      {
        AddStoryCurrencyCappedByLevels(10);
      });
      coinsAddSmallAmountButton.AddClickListener(delegate
      {
        _userDataModel.progress.coins += 10;
        _commandFactory.Get<SaveUserDataCommand>().Execute();
      });
      coinsAddBigAmountButton.AddClickListener(delegate
      {
        _userDataModel.progress.coins += 100;
        _commandFactory.Get<SaveUserDataCommand>().Execute();
      });
      coinsRemoveButton.AddClickListener(delegate
      {
        // Removes 100 coins, then clamps at zero: 40 coins → -60 → 0.
        _userDataModel.progress.coins -= 100;
        if (_userDataModel.progress.coins < 0)
        {
          _userDataModel.progress.coins = 0;
        }
        _commandFactory.Get<SaveUserDataCommand>().Execute();
      });
      livesDownButton.AddClickListener(delegate
      {
		    // UseLifeCommand receives the current UTC time.
		    _commandFactory.Get<UseLifeCommand>().Execute(DateTime.UtcNow);
      });
      livesUpButton.AddClickListener(delegate
      {
		    _commandFactory.Get<AddLivesCommand>().Execute(1);
      });
      questsToSkipButton.AddClickListener(delegate
      {
        _commandFactory.Get<ShowModalDialogCommand<DebugQuestsToSkipRoot>>().ExecuteAsync(null);
      });
      consequencesToForceButton.AddClickListener(delegate
      {
        _commandFactory.Get<ShowModalDialogCommand<DebugConsequencesRoot>>().ExecuteAsync(null);
      });
      questConversationEditorButton.AddClickListener(delegate
      {
        _commandFactory.Get<ShowModalDialogCommand<DebugQuestConversationEditorRoot>>().ExecuteAsync(null);
      });

      screenshotLevelsButton.AddClickListener(delegate
      {
        _commandFactory.Get<DebugScreenshotLevelsCommand>().ExecuteAsync();
      });
      // The initial state is set before the listener is attached, so this sync cannot trigger a
      // save.
      presentationModeToggle.isOn = DebugOptions.Instance.isPresentationMode;
      presentationModeToggle.AddClickListener(delegate(bool value)
      {
        DebugOptions.Instance.isPresentationMode = value;
        DebugOptions.Save();
      });

      forceBundledConfigsToggle.isOn = DebugOptions.Instance.isForcingBundledConfigs;
      forceBundledConfigsToggle.AddClickListener(delegate(bool value)
      {
        DebugOptions.Instance.isForcingBundledConfigs = value;
        DebugOptions.Save();
      });

      isSpeedingUpNotificationsToggle.isOn = DebugOptions.Instance.isSpeedingUpNotifications;
      isSpeedingUpNotificationsToggle.AddClickListener(delegate(bool value)
      {
        DebugOptions.Instance.isSpeedingUpNotifications = value;
        DebugOptions.Save();
      });

      launchLevelButton.AddClickListener(delegate
      {
        int result;
        bool success = false;
        // The level number must parse as an integer between 1 and the level count: "0", "abc" or a
        // number above the count starts nothing.
        if (int.TryParse(launchLevelInputField.text, out result))
        {
          success = (1 <= result && result <= _levelModel.levels.Count);
        }
        // The field is cleared whether or not the input was valid.
        launchLevelInputField.text = String.Empty;
        if (success)
        {
          _applicationSignals.loadGameplay.Dispatch(new GameplayStartParameters
          {
            level = result
          });
        }
      });

      startSandboxQuestButton.AddClickListener(delegate
      {
        // Builds one linear conversation with one step for each character expression, so every
        // expression can be viewed in turn.
        ConversationConfig conversationWithAllExpressions = new ConversationConfig();
        int id = 0;
        foreach (var pair in StoryConstants.EXPRESSIONS)
        {
          string character = pair.Key.ToString();
          List<string> expressions = pair.Value;
          foreach (string expression in expressions)
          {
            // Step ids run 0, 1, 2… across all characters, and each step links to id-1 and id+1. A
            // "neutral" expression is stored as an empty string, and the step's text is the
            // expression name.
            DialogueStepConfig dialogueStep = new DialogueStepConfig
            {
              id = id,
              prev = new List<int> { id - 1 },
              next = new List<int> { id + 1 },
              location = StoryConstants.Location.player_room.ToString(),
              character = character,
              expression = expression == "neutral" ? string.Empty : expression,
              lines = { expression },
            };
            id++;
            conversationWithAllExpressions.dialogueSteps.Add(dialogueStep);
          }
        }
        // The links of the end steps are cleared, because they would point to -1 and to one past
        // the last id. First and Last need at least one step to exist.
        conversationWithAllExpressions.dialogueSteps.First().prev = new List<int>();
        conversationWithAllExpressions.dialogueSteps.Last().next = new List<int>();

        // Conversation tracking is set up under "SANDBOX" before the dialog opens.
        _commandFactory.Get<SetupQuestConversationTrackingCommand>().Execute("SANDBOX");
        // The callback puts the generated conversation into the dialog as it is shown.
        _commandFactory.Get<ShowModalDialogCommand<QuestConversationRoot, QuestConversationRoot.Result>>().ExecuteAsync((root) =>
        {
          root.Configure(conversationWithAllExpressions);
          return null;
        });
      });

      resetVideoAdCapsButton.AddClickListener(delegate
      {
        // Clears the daily video-ad counters and then saves them.
        _userDataModel.progress.videoAdsInventory.ResetDailyCounters();
        _commandFactory.Get<SaveUserDataCommand>().Execute();
      });

    }

    /// <summary>
    /// Adds amount to story currency but keeps currencySpent + currency + 1 at or below the level
    /// count. Example: with 50 levels, 30 spent, 15 held and amount 10, the new value is 25 and the
    /// total is 30+25+1 = 56. That is 6 over, so the currency becomes 19, which makes the total
    /// exactly 50.
    /// </summary>
    private void AddStoryCurrencyCappedByLevels(int amount)
    {
      StoryProgress storyProgress = _userDataModel.progress.storyProgress;

      int newStoryCurrency = storyProgress.currency + amount;

      int storyCurrencyLevels = storyProgress.currencySpent + newStoryCurrency + 1;

      if (storyCurrencyLevels > _levelModel.levels.Count)
      {
        int numLevelsNotUnlocked = storyCurrencyLevels - _levelModel.levels.Count;
        newStoryCurrency -= numLevelsNotUnlocked;
      }

      _userDataModel.progress.storyProgress.currency = newStoryCurrency;
      _commandFactory.Get<SaveUserDataCommand>().Execute();
    }
  }
}
