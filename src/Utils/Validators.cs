using System.Linq;

namespace Solvolia.Utils;

public static class Validators {
	/// <summary>
	/// Check if str is not null or empty
	/// </summary>
	/// <param name="str"></param>
	/// <param name="err"></param>
	/// <param name="minLength"></param>
	/// <returns></returns>
	public static string? Required(string str, string err, int? minLength = null) {
		// A null minLength skips the length check; otherwise "abc" with minLength 4 fails.
		if(string.IsNullOrEmpty(str))
			return err;
		if(minLength != null && str.Length < minLength)
			return err;
		return null;
	}
	
	/// <summary>
	/// Check if string is a known email. Check one @ and . exists. At least one char tro separate
	/// </summary>
	/// <param name="str"></param>
	/// <param name="err"></param>
	/// <returns></returns>
	public static string? Email(string str, string err) {
		if(string.IsNullOrEmpty(str))
			return err;
		int ndxAt = str.IndexOf("@");
		int ndxDot = str.LastIndexOf(".");
		if(ndxAt < 0 || ndxDot < 0)
			return err;
		if(ndxAt >= ndxDot - 1)
			return err;
		if(ndxDot >= str.Length - 1)
			return err;
		return null;
	}

	/// <summary>
	/// Check if password is valid
	/// </summary>
	/// <param name="str"></param>
	/// <param name="err"></param>
	/// <param name="minLength"></param>
	/// <param name="reqMinMaxChars"></param>
	/// <param name="reqNumbers"></param>
	/// <param name="reqSpecialChars"></param>
	/// <returns></returns>
	public static string? Password(string str, string? err = null, int? minLength = 6, bool reqMinMaxChars = true, bool reqNumbers = true, bool reqSpecialChars = false) {
		// Each failing rule returns err when it is given, otherwise a rule-specific default
		// message.
		if(string.IsNullOrEmpty(str))
			return err ?? $"Password must set";
		if(minLength != null && str.Length < minLength)
			return err ?? $"Password must be at least of length {minLength.Value}";
		if(reqMinMaxChars) {
			// reqMinMaxChars requires at least one uppercase and one lowercase letter.
			if(!str.Any(c => char.IsUpper(c)) || !str.Any(c => char.IsLower(c)))
				return err ?? "Password must contain capital and lowercase letters";
		}
		if(reqNumbers) {
			if(!str.Any(c => char.IsNumber(c)))
				return err ?? "Password must contain at least one digit";
		}
		if(reqSpecialChars) {
			// char.IsSymbol covers math, currency and modifier symbols only; punctuation such as
			// "!" or "@" does not count.
			if(!str.Any(c => char.IsSymbol(c)))
				return err ?? $"Password must contain at least one symbol";
		}
		return null;
	}
};
