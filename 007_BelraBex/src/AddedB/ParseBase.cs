using System;
using System.Collections.Generic;

namespace BelraBex
{
    /// <summary>
    /// One attribute of an HTML tag (name, value, and the quote it was written with).
    /// Internal: the name would otherwise hide System.Attribute for the callers of this assembly.
    /// </summary>
    internal class Attribute : ICloneable
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public char Delim { get; set; }

        public Attribute(string pName, string pValue, char pDelim)
        {
            Name = pName;
            Value = pValue;
            Delim = pDelim;
        }

        public Attribute() : this("", null, '\0')
        {
        }

        public object Clone()
        {
            return new Attribute(Name, Value, Delim);
        }
    }

    /// <summary>The attributes of one HTML tag; Name is the tag's name.</summary>
    public class AttributeList
    {
        private readonly List<Attribute> m_list = new List<Attribute>();

        public string Name { get; set; } = "";

        internal List<Attribute> List
        {
            get { return m_list; }
        }

        public int Count
        {
            get { return m_list.Count; }
        }

        /// <summary>The attribute at the index; null past the end.</summary>
        internal Attribute this[int pIndex]
        {
            get { return pIndex >= 0 && pIndex < m_list.Count ? m_list[pIndex] : null; }
        }

        /// <summary>The attribute of that name (case-insensitive); null if the tag has none.</summary>
        internal Attribute this[string pName]
        {
            get { return m_list.Find(A => string.Equals(A.Name, pName, StringComparison.OrdinalIgnoreCase)); }
        }

        internal void Add(Attribute pAttribute)
        {
            m_list.Add(pAttribute);
        }

        public void Clear()
        {
            m_list.Clear();
        }

        /// <summary>The value of the named attribute, null if the tag has none.</summary>
        public string GetValue(string pName)
        {
            return this[pName]?.Value;
        }
    }

    /// <summary>
    /// A cursor over a text with the steps ParseHTML builds on: reading the current character, white space,
    /// and reading one name[=value] attribute into ParseName, ParseValue and ParseDelim.
    /// </summary>
    public class Parse : AttributeList
    {
        private string m_source = "";
        private int m_idx;
        private bool m_hasValue;

        /// <summary>Name of the tag being parsed.</summary>
        protected string m_tag = "";

        protected string ParseName { get; set; } = "";
        protected string ParseValue { get; set; } = "";
        protected char ParseDelim { get; set; } = '\0';

        /// <summary>The text parsed; setting it starts again at its beginning.</summary>
        public string Source
        {
            get { return m_source; }
            set
            {
                m_source = value ?? "";
                m_idx = 0;
            }
        }

        public static bool IsWhiteSpace(char pChar)
        {
            return "\t\n\r ".IndexOf(pChar) != -1;
        }

        public void EatWhiteSpace()
        {
            while (!Eof())
            {
                if (!IsWhiteSpace(GetCurrentChar()))
                    return;
                m_idx++;
            }
        }

        public bool Eof()
        {
            return m_idx >= m_source.Length;
        }

        /// <summary>The character pPeek places past the cursor; '\0' past the end.</summary>
        public char GetCurrentChar(int pPeek = 0)
        {
            int idx = m_idx + pPeek;
            return idx >= 0 && idx < m_source.Length ? m_source[idx] : '\0';
        }

        /// <summary>The current character; the cursor moves past it.</summary>
        public char AdvanceCurrentChar()
        {
            char ch = GetCurrentChar();
            if (!Eof())
                m_idx++;
            return ch;
        }

        public void Advance()
        {
            if (!Eof())
                m_idx++;
        }

        protected void ParseAttributeName()
        {
            m_hasValue = false;
            EatWhiteSpace();
            while (!Eof())
            {
                char ch = GetCurrentChar();
                if (IsWhiteSpace(ch) || ch == '=' || ch == '>')
                    break;
                ParseName += ch.ToString();
                Advance();
            }
            EatWhiteSpace();
        }

        protected void ParseAttributeValue()
        {
            if (GetCurrentChar() != '=')
                return;
            m_hasValue = true;
            Advance();
            EatWhiteSpace();
            char ch = GetCurrentChar();
            if (ch == '\'' || ch == '"')
            {
                ParseDelim = ch;
                Advance();
                while (!Eof() && GetCurrentChar() != ParseDelim)
                {
                    ParseValue += GetCurrentChar().ToString();
                    Advance();
                }
                Advance();
            }
            else
            {
                while (!Eof() && !IsWhiteSpace(GetCurrentChar()) && GetCurrentChar() != '>')
                {
                    ParseValue += GetCurrentChar().ToString();
                    Advance();
                }
            }
            EatWhiteSpace();
        }

        protected void AddAttribute()
        {
            if (string.IsNullOrEmpty(ParseName) && !m_hasValue)
            {
                // nothing read (e.g. a stray character): move on so the caller's loop ends
                if (!Eof() && GetCurrentChar() != '>')
                    Advance();
                return;
            }
            Add(new Attribute(ParseName, m_hasValue ? ParseValue : null, ParseDelim));
            m_hasValue = false;
        }
    }
}
