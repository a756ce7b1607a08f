/*
 * Tokenizes HTML from the inherited cursor. Parse returns plain text one character at a time. When
 * a '<' is followed by a letter, '!' or '/', Parse calls ParseTag, which fills the tag name and
 * attribute list and returns '\0'. GetTag and BuildTag then read that state, either as a copied
 * list or as rebuilt tag text.
 */
using System;

namespace BelraBex
{
	public class ParseHTML : Parse
	{
		// HTMLタグのParseインターフェース
		// GetTag()、及びBuildTag()は、<TAG></TAG>やallignment,width=50 
		// などを含んだHTMLテキストとして書いて処理している。
		// タグを細かく分けて処理していないので、注意
		public AttributeList GetTag()
		{
			// Each attribute is added as a Clone() rather than the same instance, so the returned
			// list keeps its values after the next ParseTag calls Clear().
			AttributeList list = new AttributeList();
			list.Name = m_tag;
			foreach(Attribute atr in List)
				list.Add((Attribute)atr.Clone());
			return list;
		}


		// 現在のタグ情報から最終的なタグを構成し、戻す。
		public string BuildTag()
		{
			string tag = "<";
			tag += m_tag;
			// The loop stops at the first null attribute. With Name width, Value 50 and Delim '"',
			// this appends width="50"; when Value is null, only the delimited name is emitted.
			for(int i = 0;this[i]!=null;i++)
			{
				tag += " ";
				
				if(this[i].Value == null)
				{
					if(this[i].Delim != '\0')
						tag += this[i].Delim.ToString();
					
					tag += (this[i].Name);
					
					if(this[i].Delim != '\0')
						tag += this[i].Delim.ToString();
				}
				else
				{
					tag += (this[i].Name);
					if(this[i].Value != null)
					{
						tag += "=";
						if(this[i].Delim != '\0')
							tag += this[i].Delim.ToString();
						tag += this[i].Value;
						if(this[i].Delim != '\0')
							tag += this[i].Delim.ToString();
					}
				}
			}
			tag += (">");
			return tag;
		}


		// 現在のカーソルより、１つのHTMLタグをパースし、
		// 情報を取得する。
		protected void ParseTag()
		{
			m_tag = "";

			Clear();

			if( GetCurrentChar() == '!' &&
				GetCurrentChar(1) == '-' &&
				GetCurrentChar(2) == '-')
			{
				// !-- で始まるコメントタグの場合は、コメント全体をタグ名として処理する
				for( ; !Eof() ; )
				{
					if( GetCurrentChar() == '-' &&
						GetCurrentChar(1) == '-' &&
						GetCurrentChar(2) == '>')
						break;
					if(GetCurrentChar() != '\r')
						m_tag += GetCurrentChar().ToString();
					Advance();
				}

				// The comment text was collected up to, but not including, the closing dashes, so
				// they are restored here; the three Advance calls then step over "-->".
				m_tag += "--";

				Advance();
				Advance();
				Advance();
				ParseDelim = '\0';
				return;
			}

			// タグ名を取得
			for(;!Eof();Advance())
			{
				if(IsWhiteSpace(GetCurrentChar()) || GetCurrentChar() == '>')
					break;
				m_tag += GetCurrentChar().ToString();
			}

			EatWhiteSpace();

			while(GetCurrentChar() != '>')
			{
				ParseName  = "";
				ParseValue = "";
				ParseDelim = '\0';

				ParseAttributeName();

				if(GetCurrentChar() == '>')
				{
					AddAttribute();
					break;
				}

				ParseAttributeValue();
				AddAttribute();
			}

			Advance();
		}


		// HTML文章ならば、切り出したタグを
		// （切り出したタグは*this]に）、それ以外の文章ならば、
		// 1バイト返す。
		// 戻り値は切り出した文字。
		// HTMLタグの場合は、'\0'を返す
		public char Parse()
		{
			if(GetCurrentChar() == '<')
			{
				Advance();
				char ch = Char.ToUpper(this.GetCurrentChar());
				if(ch >= 'A' && ch <= 'Z' || ch == '!' || ch == '/')
				{
					ParseTag();
					return '\0';
				}
				return AdvanceCurrentChar();
			}
			return AdvanceCurrentChar();
		}
	}
}
