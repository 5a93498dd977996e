/*
 * Placeholder Latin text as compile-time constants in growing lengths, from one word up to a full
 * paragraph.
 */
using UnityEngine;

namespace SYDENOR
{
	public static class LoremIpsum
	{
		/// <summary>
		/// VERY_SHORT begins with this word, and SHORT in turn begins with VERY_SHORT.
		/// </summary>
		public const string WORD = "Lorem";
        public const string VERY_SHORT = "Lorem ipsum";
		public const string SHORT = "Lorem ipsum dolor sit amet.";
		/// <summary>
		/// Continues "amet" with a comma, unlike the period in SHORT, so SHORT is not a prefix of
		/// it; LARGE, VERY_LARGE and PARAGRAPH each begin with the constant before.
		/// </summary>
		public const string MEDIUM = "Lorem ipsum dolor sit amet, consectetur adipisicing elit";
		/// <summary>
		/// Nineteen words, ending in a period.
		/// </summary>
		public const string LARGE = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua.";
		public const string VERY_LARGE = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat.";
		public const string PARAGRAPH = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.";
	}
}
