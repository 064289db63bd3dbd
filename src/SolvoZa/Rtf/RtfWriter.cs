using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace SolvoZa.Rtf
{
	/// <summary>
	/// Writes an object as RTF from its Rtf attributes: the braces, the control word, then each
	/// member in order.
	/// </summary>
	internal class RtfWriter
	{
		private StringBuilder sb = new StringBuilder();

		/// <summary>
		/// Set after a control word that ends in a letter or digit, or after text: text written next
		/// needs a space before it.
		/// </summary>
		private bool delimit = false;

		internal static string Write(object o)
		{
			RtfWriter writer = new RtfWriter();
			writer.WriteObject(o);
			return writer.sb.ToString();
		}

		private void WriteObject(object o)
		{
			Type type = o.GetType();
			RtfEnclosingBracesAttribute braces = (RtfEnclosingBracesAttribute)Attribute.GetCustomAttribute(type, typeof(RtfEnclosingBracesAttribute));
			RtfControlWordAttribute word = (RtfControlWordAttribute)Attribute.GetCustomAttribute(type, typeof(RtfControlWordAttribute));

			if (braces != null && braces.Braces)
				Append("{");
			if (word != null)
				WriteControlWord(word.Name);
			foreach (MemberInfo m in RtfDocumentInfo.GetTypeInfo(type).Members)
				WriteMember(o, m);
			if (braces != null && braces.ClosingSemicolon)
				Append(";");
			if (braces != null && braces.Braces)
				Append("}");
		}

		private void WriteMember(object o, MemberInfo m)
		{
			RtfAttributeInfo info = RtfDocumentInfo.GetAttributeInfo(m);
			if (info.Include != null && info.Include.ConditionMember != null &&
				!(bool)GetValue(o, o.GetType().GetMember(info.Include.ConditionMember)[0]))
				return;

			object value = GetValue(o, m);
			if (value == null)
				return;

			if (info.ControlWord != null)
			{
				string name = info.ControlWord.Name ?? m.Name.ToLower();
				if (!(value is bool))
					WriteControlWord(name + value);
				else if ((bool)value)
					WriteControlWord(name);
			}
			else if (info.TextData != null)
			{
				string text = (info.TextData.DataType == RtfTextDataType.Raw) ? value.ToString() : Escape(value.ToString());
				WriteText(info.TextData.Quotes ? "\"" + text + "\"" : text);
			}
			else if (value is IEnumerable)
			{
				foreach (object item in (IEnumerable)value)
					WriteObject(item);
			}
			else
			{
				WriteObject(value);
			}
		}

		private static object GetValue(object o, MemberInfo m)
		{
			PropertyInfo p = m as PropertyInfo;
			return (p != null) ? p.GetValue(o, null) : ((FieldInfo)m).GetValue(o);
		}

		/// <summary>
		/// Escapes \, { and }, and writes characters beyond ASCII as \uN with ? for readers that
		/// lack Unicode.
		/// </summary>
		private static string Escape(string text)
		{
			StringBuilder escaped = new StringBuilder();
			foreach (char c in text)
			{
				if (c == '\\' || c == '{' || c == '}')
					escaped.Append('\\').Append(c);
				else if (c > 127)
					escaped.Append("\\u").Append((short)c).Append('?');
				else
					escaped.Append(c);
			}
			return escaped.ToString();
		}

		private void Append(string s)
		{
			sb.Append(s);
			delimit = false;
		}

		private void WriteControlWord(string name)
		{
			Append("\\" + name);
			delimit = char.IsLetterOrDigit(name[name.Length - 1]);
		}

		private void WriteText(string text)
		{
			if (delimit)
				sb.Append(' ');
			Append(text);
			delimit = true;
		}
	}
}
