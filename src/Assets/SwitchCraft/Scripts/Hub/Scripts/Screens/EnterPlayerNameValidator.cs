/*
 * Validate trims a candidate name and records only the first rule it breaks, checking in this
 * order: empty, longer than 16 characters, contains the token %PLAYER_NAME%. IsValid is true when
 * no message is stored.
 */
using System;

namespace alsanor.switchcraft.hub
{
	public class EnterPlayerNameValidator
	{
		private const int NAME_MAX_LENGTH = 16;

		/// <summary>
		/// This reflects the last Validate call; before any call ErrorMessage is null, so IsValid
		/// reads true.
		/// </summary>
		public bool IsValid 
		{
			get
			{
				return String.IsNullOrEmpty (ErrorMessage);
			}
		}

		public string ErrorMessage { get; private set; }

		public void Validate(string name)
		{
			ErrorMessage = null;

			// Because of the trim, a name of only spaces counts as empty, and the length check
			// ignores outer whitespace: " Alexandra " passes as 9 characters.
			name = name == null ? null : name.Trim ();

			if(String.IsNullOrEmpty(name))
			{
				ErrorMessage = String.Format ("Name can't be empty!");
				return;
			}

			if(name.Length > NAME_MAX_LENGTH) 
			{
				ErrorMessage = String.Format ("Name must be {0} symbols or less!", NAME_MAX_LENGTH);
				return;
			}

			if(name.Contains ("%PLAYER_NAME%")) 
			{
				ErrorMessage = String.Format("Unexpected symbols!");
				return;
			}
		}
	}
}
