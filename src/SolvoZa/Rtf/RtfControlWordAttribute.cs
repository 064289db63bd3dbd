using System;

namespace SolvoZa.Rtf
{
	/// <summary>
	/// Marks a class or member written as a control word. Without a name, a member's name in lower
	/// case is the word; an int value follows it, a bool writes the word only when true.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple=false)]
	internal class RtfControlWordAttribute : Attribute
	{
		private string _name;

		public RtfControlWordAttribute()
		{
		}

		public RtfControlWordAttribute(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}
	}
}
