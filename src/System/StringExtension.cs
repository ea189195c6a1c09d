namespace System
{
	public static class StringExtension
	{
		/// <summary>1234567 → "1,234,567"</summary>
		public static string ToCommaSeparatedString(this int value)
		{
			return value.ToString("#,0", Globalization.CultureInfo.InvariantCulture);
		}

		public static string ToCommaSeparatedString(this long value)
		{
			return value.ToString("#,0", Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>True when text is set and its length lies within min..max.</summary>
		public static bool IsValidLength(this string text, int min, int max)
		{
			return !string.IsNullOrEmpty(text) && min <= text.Length && text.Length <= max;
		}

		/// <summary>name@domain.tld: one '@', a dot in the domain, no spaces.</summary>
		public static bool IsValidEmail(this string text)
		{
			return !string.IsNullOrEmpty(text)
				&& Text.RegularExpressions.Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}
	}
}
