/*
 * Restricts what can be typed into text boxes. initialise stores a ValidationInfo in the box's Tag
 * and hooks KeyUp and Leave, and each of those events strips characters outside the allowed set
 * and refocuses a box that is empty but must not be. Allowed sets are written as comma-separated
 * strings, where 'x-y' means a character range, and makeCheckArray expands them. Straight
 * apostrophes become typographic ones both in the allowed set and in the text, so the two compare
 * equal. Static colours mark boxes as required, optional or read-only, and validateText and
 * VerifyEmail check strings without a text box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;


namespace JalvaVel
{
	/// <summary>
	/// SulValidateText class, used to check contents of text box for valid chars and to control text entry
	/// </summary>
	public class SulValidateText
	{	
		/// <summary>
		/// Kept in a text box's Tag by initialise and read back on every validation.
		/// </summary>
		public struct ValidationInfo
		{
			public char[] mValidChars;

			public int mMaxLength;

			public Boolean mAllowEmpty;
		}

		public static Color BackcolorEnforced = Color.PowderBlue;

		public static Color BackcolorUnenforced = Color.GhostWhite;

		public static Color BackcolorReadonly = Color.LightGray;

		public static Color BackcolorUserFields = Color.Ivory;
	
		/// <summary>
		/// Pattern strings for makeCheckArray: a comma separates entries, a '-' between two
		/// characters is a range, and a comma or '-' right after a comma stands for itself.
		/// </summary>
		public const string allCommentsStr	= @"a-z,A-Z,0-9,"",/,\,+,-,±,½,¼,°,=,_,(,),{,},[,],<,>,*,&,%,$,£,€,¥,#,@,!,:,;,’,',`,´,“,”,., ,,,?,|,ß,ê,é,ë,è,ê,É,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü";

		public const string allNamesStr		= @"a-z,A-Z,0-9,&, ,’,`,´,',.,-,+,(,),/,ß,ê,é,ë,è,ê,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü";

		public const string allAddressStr	= @"a-z,A-Z,0-9, ,,,’,`,´,',(,),.,#,:,/,ß,ê,é,ë,è,ê,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü";
			
		public const string allEmailsStr	= @"a-z,A-Z,0-9,.,&,@,_,;,-";

		public const string allPasswordsStr	= @"a-z,A-Z,0-9,_";

		public const string allURLStr		= @"a-z,A-Z,_,+,\,0-9,-,?,:,/,=,.,#,%,&,~";

		public const string allTelStr		= "0-9,(,),-, ,+";

		public const string allNumberStr	= "0-9";

		public const string allDoubleStr	= "0-9,.";
		private const int thisStructID		= 1212;
		
		/// <summary>
		/// initialise the text box
		/// </summary>
		public static bool initialise(TextBox textBox, int maxLength, string checkString, bool allowEmpty)
		{			
			// A multiline box accepts Enter, and the same flag later adds carriage return and line
			// feed to the allowed set.
			textBox.AcceptsReturn = textBox.Multiline;
			textBox.MaxLength = maxLength;

			showReadOnly(textBox, allowEmpty);

			// A Tag that is already set means other code owns the box or it was initialised twice;
			// the box is marked red and no handlers are attached.
			if (textBox.Tag != null)
			{
				showTagOverwritten(textBox);
				return false;
			}

			ValidationInfo tip;

			tip.mAllowEmpty		= allowEmpty;
			tip.mMaxLength		= maxLength;
			tip.mValidChars		= makeCheckArray(checkString, ((TextBox)textBox).AcceptsReturn);
			textBox.Tag			= tip;

			if (tip.mValidChars != null)
			{
				textBox.KeyUp += textBox_KeyUp;
				textBox.Leave += textBox_Leave;
			}

			return true;
		}

		public static void showEnabled(TextBox textBox, bool allowEmpty)
		{
			if (textBox.Enabled)
			{
				if (allowEmpty)
					textBox.BackColor = BackcolorUnenforced;
				else
					textBox.BackColor = BackcolorEnforced;
			}
			else
			{
				textBox.BackColor = BackcolorReadonly;
			}
		}

		public static void showReadOnly(TextBox textBox, bool allowEmpty)
		{
			if (textBox.ReadOnly == false)
			{
				if (allowEmpty)
					textBox.BackColor = BackcolorUnenforced;
				else
					textBox.BackColor = BackcolorEnforced;
			}
			else
			{
				textBox.BackColor = BackcolorReadonly;
			}
		}

		public static bool validateText(string sourceString, string checkString)
		{
			char[] checkArray = makeCheckArray(checkString, false);

			// This matches makeCheckArray, which stores apostrophes as ’, so an apostrophe is
			// valid wherever the pattern lists one.
			if (sourceString.IndexOf("'") >= 0)
				sourceString = sourceString.Replace("'", "’");

			
			char[] cArray = sourceString.ToCharArray();
			
			foreach (char el in cArray)
			{
				if (!checkCheckArray(el, checkArray))
					return false;
			}

			return true;
		}

		private static void showTagOverwritten(TextBox textBox)
		{
			textBox.Text		= "Tag is in use or overwritten !";
			textBox.BackColor	= Color.Red;
		}

		private static char[] makeCheckArray(string checkStr, bool allowCR)
		{
			string pushStr;
			char[] retArray = null;

			pushStr = "";
			retArray = checkStr.ToCharArray();

			// Trace of "0-9": '0' is added, the '-' adds '0' through '8', then '9' is added,
			// giving "00123456789"; the duplicate does no harm to the lookup. A range '-' must
			// have a following character, because the code reads the next position.
			for (int i = 0; i < retArray.Length; i++)
			{
				if (retArray[i] == '-' && i > 0 && retArray[i - 1] != ',')
				{
					for (char k = retArray[i - 1]; k < retArray[i + 1]; k++)  //add all chars between the preceding and successive ones
					{
						pushStr += k.ToString();
					}
					continue;
				}
				// A comma after a non-comma is a separator, while a comma after another comma is
				// kept as a literal comma.
				if (retArray[i] == ',' && i > 0 && retArray[i - 1] != ',')  //omit separating commas
					continue;

				if (retArray[i] == '\'')
					pushStr += "’";
				else
					pushStr += retArray[i].ToString();
			}

			if (allowCR)
			{				
				// Two placeholder spaces are appended and then overwritten, so the array ends with
				// carriage return and line feed.
				pushStr += "  ";
				char[] shadowArray = pushStr.ToCharArray();
				shadowArray[shadowArray.Length - 2] = '\r';
				shadowArray[shadowArray.Length - 1] = '\n';
				return shadowArray;
			}
			else
				return pushStr.ToCharArray();

		}

		private static bool checkCheckArray(char c, char[] validChars)
		{
			for (int i = 0; i < validChars.Length; i++)
			{
				if (validChars[i] == c)
				{
					return true;
				}
			}

			return false;
		}

		private static bool doValidations(TextBox txtBox)
		{
			// This also catches a Tag that other code replaced after initialise.
			if (txtBox.Tag == null || txtBox.Tag.GetType() != typeof(ValidationInfo))
			{
				showTagOverwritten(txtBox);
				return false;
			}

			ValidationInfo tip = (ValidationInfo) txtBox.Tag;

			if (txtBox.Text.Length > 0)
			{
				char[] cArray;
				int startSel;
				Boolean bFound = false;					//flag for bad character(s)

				startSel = txtBox.SelectionStart;
				
				if (txtBox.Text.IndexOf("'") >= 0)
				{
					txtBox.Text = txtBox.Text.Replace("'", "’");
					// Setting Text moves the caret, so it is put back where the user was typing.
					txtBox.SelectionStart = startSel;
				}

				cArray = txtBox.Text.ToCharArray();

				for (int i = 0; i < cArray.Length; i++)
				{
					if (!checkCheckArray(cArray[i], tip.mValidChars))
					{
						bFound = true;
						// Removes every occurrence of that character while the loop still walks
						// the old array; removing an already removed character again changes
						// nothing.
						txtBox.Text = txtBox.Text.Replace(cArray[i].ToString(), "");
					}
				}

				if (bFound)
				{
					// Steps the caret back by one: typing "ab!" with the caret at 3 leaves "ab"
					// with the caret at 2.
					txtBox.SelectionStart = startSel > 0 ? startSel - 1 : 0;
				}
			}

			// An empty box that must not be empty takes the focus back, so leaving it puts the
			// user straight back in.
			if (txtBox.Text.Length <= 0 && !tip.mAllowEmpty)
			{
				txtBox.SelectionStart = 0;
				txtBox.Focus();
				txtBox.Select();
				return false;
			}

			return true;
		}

		private static void textBox_KeyUp(object sender, KeyEventArgs e)
		{
			doValidations((TextBox) sender);
		}

		private static void textBox_Leave(object sender, EventArgs e)
		{
			doValidations((TextBox) sender);
		}

		public static string VerifyEmail(string pEmail)
		{
			
			if (string.IsNullOrEmpty(pEmail))
				return "";
			Regex email = new Regex(@"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$");
			if(email.IsMatch(pEmail))
			{
				return pEmail;
			}
			else
				return "";
		}
	}
}
