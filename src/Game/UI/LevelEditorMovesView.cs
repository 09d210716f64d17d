/*
 * Moves display for the editor with an editable move limit. The input starts at the level's moves,
 * and ending an edit sets both the level's limit and the round's available moves. Each physics
 * step it shows moves made, and tints the panel red once no moves are left, restoring the color
 * captured in Awake otherwise.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace PuzzleCore
{
    [RegisterAs(typeof(IMovesView))]
    public class LevelEditorMovesView : MovesView
    {
        [SerializeField]
        TMP_InputField input;
        [SerializeField]
        TextMeshProUGUI movesMade;
        [SerializeField]
        Image panelImage;

        private Color originalPanelColor;

        protected override void Awake()
        {
            if (panelImage)
            {
                // Keeps the starting color so FixedUpdate can restore it after the red warning.
                originalPanelColor = panelImage.color;
            }
        }

        public override void Init()
        {
            if (round == null)
            {
                // Injects itself when round is still unset, because the following lines read
                // round.currentLevel.
                Injector.Inject(this);
            }
            base.Init();
            input.text = round.currentLevel.moves.ToString();
            input.onEndEdit.AddListener(UpdateMoves);
            InputMode.RegisterInputField(input);
        }

        void UpdateMoves(string movesString)
        {
            int moves = int.Parse(movesString);
            round.currentLevel.moves = moves;
            // Writes both values, so the running round uses the edited limit at once.
            round.availableMoves = moves;
        }

        protected override void FixedUpdate()
        {
            // Does nothing until round is available.
            if(round != null)
            {
                base.FixedUpdate();
                movesMade.text = round.movesMade.ToString();
                if (panelImage)
                {
                    panelImage.color = round.movesLeft > 0 ? originalPanelColor : Color.red;
                }
            }
        }
    }
}
