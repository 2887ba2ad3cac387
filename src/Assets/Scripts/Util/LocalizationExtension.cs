using UnityEngine;

public static class LocalizationExtension {

	// A leading '$' marks a final text: L() drops the mark and does not look it up.
	// So ("$c|" + n).NL() and "$C|" + price reach PopupManager.FormatText as "c|n" and "C|price".
	private const string FINAL = "$";

	public static string L(this string key) {
		if(key.StartsWith(FINAL)) {
			return key.Substring(FINAL.Length);
		}
		return LocalizationManager.GetInstance().LocalizeString(key);
	}

	public static string NL(this string text) {
		return text != null && text.StartsWith(FINAL) ? text : FINAL + text;
	}

	public static string Convert(this string text) {
		return text.Replace("|", "\n");
	}

	public static string NoReturns(this string text) {
		return text.Replace("\r", string.Empty).Replace("\n", " ");
	}
}
