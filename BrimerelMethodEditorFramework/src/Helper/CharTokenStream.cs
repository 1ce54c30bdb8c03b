/*
 * Wraps a string for reading one character at a time, with a cursor that Next advances and Peek
 * leaves alone. Both return '\0' at the end and report a CR LF pair as a single '\n'.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.Helper
{
	public class CharTokenStream
	{
		#region fields

		StringBuilder m_string;
		int           m_position;

		#endregion // fields

		#region ctor

		public CharTokenStream (string s)
		{
			m_string = new StringBuilder (s);
		}

		#endregion // ctor

		#region properties

		public int Position
		{
			get { return m_position; }
			set
			{
				if (value < 0 || value > m_string.Length)
				{
					throw new ArgumentOutOfRangeException ("Position");
				}
				m_position = value;
			}
		}



		public void Flush()
		{
			m_position = m_string.Length;
		}

		public bool AtEnd
		{
			get
			{
				return m_position == m_string.Length;
			}
		}

		/// <summary>
		/// For "\r\n" the cursor moves two places and '\n' comes back. A '\r' at the end, or before
		/// any other character, is returned unchanged.
		/// </summary>
		public char Next
		{
			get
			{
				if (AtEnd) return '\0';

				char c = m_string[m_position++];

				if (c == '\r')
				{
					if (AtEnd) return c;
					if (m_string[m_position] == '\n')
					{
						m_position++;
						return '\n';
					}
				}

				return c;
			}
		}

		public char Peek
		{
			get
			{
				if (AtEnd) return '\0';

				char c = m_string[m_position];

				if (c == '\r')
				{
					if (m_position + 1 >= m_string.Length) return c;
					if (m_string[m_position + 1] == '\n') return '\n';
				}

				return c;
			}
		}


		/// <summary>
		/// Advances one character at a time, so a CR LF pair takes two steps. The loop stops at the
		/// end because Peek then gives '\0', which is not whitespace.
		/// </summary>
		public void JumpOverWhite()
		{
			while (Char.IsWhiteSpace (Peek))
			{
				Position++;
			}
		}
		
		public void JumpOverWhite(string exception)
		{
			while (true)
			{
				char c = Peek;
				// Characters in exception stop the skip even when they are whitespace. For
				// example, "\n" keeps line breaks.
				if (!Char.IsWhiteSpace(c) || exception.Contains(c))
					return;
				
				Position ++;
			} 
		}
		#endregion // properties
	}
}
