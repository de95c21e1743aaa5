/*
 * Maps the separator and quote characters used by delimited formats to display labels and XML
 * names. TokenFactory holds a fixed list of known tokens, offers the subsets that suit field
 * delimiters and text qualifiers, and converts between char, Token and XML name. Characters or
 * names it does not know become ad hoc tokens built from themselves, so any single character
 * round-trips through XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.IElements {
	public class Token {
		public string label { get; private set; }
		public char value { get; private set; }
		public string xml { get; private set; }
		public Token(string label, char value, string xml) {
			this.label = label;
			this.value = value;
			this.xml = xml;
		}
		public override string ToString() { return this.label; }
	}
	public static class TokenFactory {
		/// <summary>
		/// The NUL character stands for no delimiter or qualifier and is written to XML as none.
		/// </summary>
		public const char EMPTY_CHAR = '\x00';
		private static List<Token> tokens;
		static TokenFactory() {
			tokens = new List<Token>{
				new Token("[none]", EMPTY_CHAR, "none"),
				new Token("comma", ',', "comma"),
				new Token("pipe", '|', "pipe"),
				new Token("tab", '\t', "tab"),
				new Token("semicolon", ';', "semicolon"),
				new Token("hyphen", '-', "hyphen"),
				new Token("colon", ':', "colon"),
				new Token("single-quote", '\'', "single-quote"),
				new Token("double-quote", '\"', "double-quote")
			};
		}
		/// <summary>
		/// Results come in list order, comma, pipe, tab, semicolon, hyphen, colon, not in the order
		/// of the condition; none and both quotes are left out.
		/// </summary>
		public static Token[] getFieldDelimiters() {
			List<Token> delimiters = new List<Token>();
			foreach (Token token in tokens) {
				if (token.xml == "comma"
					|| token.xml == "tab"
					|| token.xml == "pipe"
					|| token.xml == "semicolon"
					|| token.xml == "colon"
					|| token.xml == "hyphen") {
					delimiters.Add(token);
				} 
			}
			return delimiters.ToArray();
		}
		/// <summary>
		/// Returns none, single-quote and double-quote, in list order.
		/// </summary>
		public static Token[] getTextQualifiers() {
			List<Token> qualifiers = new List<Token>();
			foreach (Token token in tokens) {
				if (token.xml == "none"
					|| token.xml == "single-quote"
					|| token.xml == "double-quote") {
					qualifiers.Add(token);
				}
			}
			return qualifiers.ToArray();
		}
		/// <summary>
		/// The first token with this value wins. An unknown char such as '#' yields a new token
		/// whose label and xml are both #, and the list is not extended.
		/// </summary>
		public static Token fromChar(char c) {
			foreach (Token token in tokens) {
				if (token.value == c) {
					return token;
				}
			}
			return new Token(c.ToString(), c, c.ToString());
		}
		/// <summary>
		/// Unknown names fall back to their first character, e.g. # gives '#' and abc gives 'a'; an
		/// empty name throws.
		/// </summary>
		public static Token fromXml(string xml) {
			foreach (Token token in tokens) {
				if (token.xml == xml) {
					return token;
				}
			}
			if (xml.Length == 0) throw new Exception("Invalid token.");
			return new Token(xml, xml[0], xml);
		}
		/// <summary>
		/// Same lookup as fromXml but returns only the char, e.g. tab gives '\t'.
		/// </summary>
		public static char xmlToChar(string xml) {
			foreach (Token token in tokens) {
				if (token.xml == xml) {
					return token.value;
				}
			}
			if (xml.Length == 0) throw new Exception("Invalid token.");
			return xml[0];
		}
		/// <summary>
		/// Inverse of xmlToChar: known chars give their name, others their own one-character
		/// string, which xmlToChar maps back.
		/// </summary>
		public static string charToXml(char c) {
			foreach (Token token in tokens) {
				if (token.value == c) {
					return token.xml;
				}
			}
			return c.ToString();
		}
	}
}
