/*
 * Kinds of step a dialogue can contain, from speech to audio.
 */
namespace alsanor.switchcraft
{
	public enum DialogueStepType
	{
		Speech,
		Choice,
		DiscussAllGate,
		ShowItem,
		UnlockDecoration,
		FindObject,
		SelectAvatar,
		SavePlayerName,
		Consequence,
		DrawSymbol,
		Audio
	}
}
