using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System;
#if PANTHEON
using Pantheon;
#endif

namespace SYDENOR
{
	public static class InputFieldExtensions
	{
		public static void AddListener(this TMP_InputField input, UnityAction<string> call)
		{
			input.onValueChanged.AddListener(call);
		}

		public static void AddListener(this TMP_InputField input, UnityAction call)
		{
			input.onValueChanged.AddListener((string value) =>
			{
				call();
			});
		}

		public static void SupportWebMobile(this TMP_InputField input)
		{
			SupportWebMobile(input.gameObject);
		}

		static void SupportWebMobile(GameObject obj)
		{
			if (AppInfos.WebMobile)
			{
				obj.AddComponent<WebGLSupport.WebGLInput>();
			}
		}

		public static void SetSubmitButton(this TMP_InputField input, Button button)
		{
			SetSubmitButton(input.gameObject, input.lineType != TMP_InputField.LineType.SingleLine, button);
		}

		static void SetSubmitButton(GameObject obj, bool multiLine, Button button)
		{
			if (multiLine)
			{
				Debug.LogWarning("A submit button is added to a multiline input field : " + obj.name);
			}
			obj.GetOrAddComponent<UISelectableNavigation>().SubmitButton = button;
		}

		public static bool HasSelection(this TMP_InputField input)
		{
			return HasSelection(input.selectionAnchorPosition, input.selectionFocusPosition);
		}

		static bool HasSelection(int selectionAnchorPosition, int selectionFocusPosition)
		{
			return Mathf.Abs(selectionAnchorPosition - selectionFocusPosition) > 0;
		}

		public static void AddTagsToSelection(this TMP_InputField input, string startTag, string endTag)
		{
			if (input.HasSelection())
			{
				int begining = Mathf.Min(input.selectionAnchorPosition, input.selectionFocusPosition);
				int end = Mathf.Max(input.selectionAnchorPosition, input.selectionFocusPosition);

				string initialText = input.text;
				string newText = StringUtils.AddOrRemoveTags(initialText, begining, end, startTag, endTag);

				input.text = newText;

				int tagAddedLength = startTag.Length + endTag.Length;

				if (initialText.Length < newText.Length)
					input.caretPosition = end + tagAddedLength;
				else
					input.caretPosition = end - tagAddedLength;
			}
		}

		public static void ValidateSingleLineNoTab(this TMP_InputField input)
		{
			input.onValidateInput = new TMP_InputField.OnValidateInput(StringUtils.ValidateSingleLineNoTab);
		}

		public static void ValidateNoBackslashR(this TMP_InputField input)
		{
			input.onValidateInput = new TMP_InputField.OnValidateInput(StringUtils.ValidateNoBackslashR);
		}

		/// <summary>
		/// The default InputField delegate used when you select Integer as the Content Type.
		/// This function accepts a maximun digit number as a param.
		/// </summary>
		public static void ValidateInteger(this TMP_InputField input, int maxDigitCount = 9)
		{
			input.onValidateInput = delegate (string text, int index, char newChar)
			{
				return OnValidateIntegerInput(input, text, index, newChar, maxDigitCount);
			};
		}

		public static char OnValidateIntegerInput(TMP_InputField inputField, string text, int charIndex, char addedChar, int maxDigitCount = 9)
		{
			if (inputField.HasSelection())
			{
				int start = Mathf.Min(inputField.selectionAnchorPosition, inputField.selectionFocusPosition);
				int end = Mathf.Min(Mathf.Max(inputField.selectionAnchorPosition, inputField.selectionFocusPosition), text.Length);
				text = text.Substring(0, start) + text.Substring(end, text.Length - end);
			}

			text = text.Insert(charIndex, addedChar.ToString());

			if (maxDigitCount > 9)
			{
				maxDigitCount = 9; // integer max value = 2,147,483,647
			}

			int length = maxDigitCount;

			if (text.StartsWith("-")) //Minus sign at start
				length += 1;

			if (text.Length > length)
				return '\0';

			if (addedChar == ' ' || text != "-")
			{
				if (!long.TryParse(text, out long value))
					return '\0';
			}

			return addedChar;
		}

		/// <summary>
		/// The default InputField delegate used when you select Integer as the Content Type.
		/// This function accepts a maximun digit number as a param.
		/// </summary>
		public static void ValidatePositiveInteger(this TMP_InputField input, int maxDigitCount = 9)
		{
			input.onValidateInput = delegate (string text, int index, char newChar)
			{
				return OnValidatePositiveIntegerInput(input, text, index, newChar, maxDigitCount);
			};
		}

		public static char OnValidatePositiveIntegerInput(TMP_InputField inputField, string text, int charIndex, char addedChar, int maxDigitCount = 9)
		{
			text = inputField.RemoveSelection(text);
			text = text.Insert(charIndex, addedChar.ToString());

			if (text.Length > maxDigitCount)
				return '\0';

			if (addedChar == ' ' || addedChar == '-' || !long.TryParse(text, out long value))
				return '\0';

			return addedChar;
		}

		/// <summary>
		/// Method for the InputField onValidateInput delegate which sets the correct permited char into the contentment string.
		/// This function accepts a maximun digit number as a param.
		/// </summary>
		public static void ValidateFloat(this TMP_InputField input, int maxDigitCount = 9)
		{
			input.onValidateInput = delegate (string text, int index, char newChar)
			{
				return OnValidateDecimalInput(input, text, index, newChar, maxDigitCount);
			};
		}

		public static char OnValidateDecimalInput(TMP_InputField inputField, string text, int charIndex, char addedChar, int maxDigitCount = 9)
		{
			text = inputField.RemoveSelection(text);
			text = text.Insert(charIndex, addedChar.ToString()
		);
			int length = maxDigitCount;

			if (text.StartsWith("-")) //Minus sign at start
				length += 1;

			if (text.Contains(".")) //Point sign adds 1 to length
				length += 1;

			if (text.Length > length)
				return '\0';

			if (text != "-" && !float.TryParse(text, out float val))
				return '\0';

			return addedChar;
		}

		/// <summary>
		/// Same thing that the previous one but without the caracter - for unsigned floats
		/// </summary>
		public static void ValidatePositiveFloat(this TMP_InputField input, int maxDigitCount = 9)
		{
			input.onValidateInput = delegate (string text, int index, char newChar)
			{
				return OnValidatePositiveDecimalInput(input, text, index, newChar, maxDigitCount);
			};
		}

		public static char OnValidatePositiveDecimalInput(TMP_InputField inputField, string text, int charIndex, char addedChar, int maxDigitCount = 9)
		{
			text = inputField.RemoveSelection(text);
			text = text.Insert(charIndex, addedChar.ToString()
		);
			int length = maxDigitCount;

			if (text.Contains(".")) //Point sign adds 1 to length
				length += 1;

			if (text.Length > length)
				return '\0';

			if (addedChar == '-' || !float.TryParse(text, out float val))
				return '\0';

			return addedChar;
		}

		public static void ValidateNumeric(this TMP_InputField input, bool allowSigned, bool allowDecimal)
		{
			if (allowDecimal)
			{
				if (allowSigned)
				{
					input.contentType = TMP_InputField.ContentType.DecimalNumber;
					input.onValidateInput = null; // Use the default one
				}
				else
				{
					input.contentType = TMP_InputField.ContentType.Standard;
					input.onValidateInput = new TMP_InputField.OnValidateInput(StringUtils.ValidatePositiveFloat);
				}
			}
			else
			{
				if (allowSigned)
				{
					input.contentType = TMP_InputField.ContentType.IntegerNumber;
					input.onValidateInput = null; // Use the default one
				}
				else
				{
					input.contentType = TMP_InputField.ContentType.Standard;
					input.onValidateInput = new TMP_InputField.OnValidateInput(StringUtils.ValidatePositiveInteger);
				}
			}
		}

		public static void ValidateNumericWithException(this TMP_InputField input, bool allowSigned, bool allowDecimal, System.Action onException)
		{
			TMP_InputField.OnValidateInput onValidate;

			if (allowDecimal)
			{
				if (allowSigned)
				{
					onValidate = new TMP_InputField.OnValidateInput(StringUtils.ValidateFloat);
				}
				else
				{
					onValidate = new TMP_InputField.OnValidateInput(StringUtils.ValidatePositiveFloat);
				}
			}
			else
			{
				if (allowSigned)
				{
					onValidate = new TMP_InputField.OnValidateInput(StringUtils.ValidateInteger);
				}
				else
				{
					onValidate = new TMP_InputField.OnValidateInput(StringUtils.ValidatePositiveInteger);
				}
			}

			input.contentType = TMP_InputField.ContentType.Standard;

			input.onValidateInput = delegate (string text, int index, char newChar)
			{
				char validChar = onValidate(text, index, newChar);

				if (validChar == '\0')
				{
					onException();
				}

				return validChar;
			};
		}

		public static string RemoveSelection(this TMP_InputField inputField, string text)
		{
			// Remove selection
			if (inputField.HasSelection())
			{
				int start = Mathf.Min(inputField.selectionAnchorPosition, inputField.selectionFocusPosition);
				int end = Mathf.Min(Mathf.Max(inputField.selectionAnchorPosition, inputField.selectionFocusPosition), text.Length);
				return text.Substring(0, start) + text.Substring(end, text.Length - end);
			}
			return text;
		}

		public static void SetInputCaretColor(this TMP_InputField input, Color color, bool force = false)
		{
			if (!force && input.customCaretColor)
			{
				return;
			}

			input.customCaretColor = true;
			input.caretColor = color;
		}
	}
}
