/*
 * Feeds the end-of-content dialog the normal feedback URL format from GeneralConfig and the
 * tracking type "generic".
 */
using Alsanor.Services.SBS;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;


namespace alsanor.switchcraft.hub
{
	public class FeedbackDialogRoot : EndOfContentDialogRoot
	{
		protected override string GetFeedbackURLFormat()
		{
			return _configService.GetConfig<GeneralConfig>().feedbackUrlNormal;
		}

		protected override string GetTypeForTracking()
		{
			return "generic";
		}
	}
}
