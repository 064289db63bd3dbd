using System;

namespace SolvoZa.Rtf
{
	/// <summary>
	/// Marks a member written in place: an object, or each item of a list. ConditionMember names a
	/// bool member that must be true for the member to be written.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple=false)]
	internal class RtfIncludeAttribute : Attribute
	{
		private string _conditionMember;

		public string ConditionMember
		{
			get { return _conditionMember; }
			set { _conditionMember = value; }
		}
	}
}
