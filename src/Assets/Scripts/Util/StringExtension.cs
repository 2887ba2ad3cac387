using UnityEngine;

public static class StringExtension {

	// True when every one of the words occurs in the string (item attributes such as "blonde glasses")
	public static bool ContainsAll(this string original, string[] words) {
		foreach(string word in words) {
			if(!original.Contains(word)) {
				return false;
			}
		}
		return true;
	}
}
