/*
 * Attribute applied at most once per class, carrying two flags: Braces, true by default, and
 * ClosingSemicolon, false by default.
 */
using System;

namespace SolvoZa.Rtf
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
	internal class RtfEnclosingBracesAttribute : Attribute
	{
		private bool _closingSemicolon = false;
		private bool _braces = true;

		public bool Braces 
		{
			get { return _braces; }
			set { _braces = value; }
		}
		
		public bool ClosingSemicolon
		{
			get { return _closingSemicolon; }
			set { _closingSemicolon = value; }
		}
	}
}
