/*
 * Caches the RTF layout of each type and reads a member's three Rtf attributes. GetTypeInfo builds
 * an RtfTypeInfo on the first request for a type and returns that same instance afterwards, under
 * a lock, so writers on several threads share one entry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SolvoZa.Rtf
{
	/// <summary>
	/// Reads the Rtf attributes, and keeps one RtfTypeInfo for each type.
	/// </summary>
	internal static class RtfDocumentInfo
	{
		private static Dictionary<Type, RtfTypeInfo> types = new Dictionary<Type, RtfTypeInfo>();

		internal static RtfTypeInfo GetTypeInfo(Type type)
		{
			lock (types)
			{
				RtfTypeInfo info;
				if (!types.TryGetValue(type, out info))
				{
					info = new RtfTypeInfo(type);
					types[type] = info;
				}
				return info;
			}
		}

		internal static RtfAttributeInfo GetAttributeInfo(MemberInfo m)
		{
			RtfAttributeInfo info = new RtfAttributeInfo();
			// An absent attribute leaves its field null. Unlike type info, this is read anew on
			// every call.
			info.ControlWord = (RtfControlWordAttribute)Attribute.GetCustomAttribute(m, typeof(RtfControlWordAttribute));
			info.Include = (RtfIncludeAttribute)Attribute.GetCustomAttribute(m, typeof(RtfIncludeAttribute));
			info.TextData = (RtfTextDataAttribute)Attribute.GetCustomAttribute(m, typeof(RtfTextDataAttribute));
			return info;
		}
	}
}
