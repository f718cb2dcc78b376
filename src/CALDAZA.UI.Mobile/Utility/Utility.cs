/*
 * Declares a close-application contract plus two enums: password strength levels rising from
 * Empty, and person types.
 */
namespace CALDAZA.UI.Mobile.Utility
{
    public interface ICloseApplication
    {
        void closeApplication();
    }

    public enum PasswordStrength
	{
		Empty,
		TooShort,
		Weak,
		Medium,
		Strong,
		VeryStrong
	}

	public enum PersonTypes
	{
		Beneficiary,
		Dependent,
		Participant
	}
}
