using System;

namespace SolvoZa.Rtf
{
	public enum RtfTextDataType
	{
		/// <summary>Text, escaped.</summary>
		Text,
		/// <summary>Written as it is.</summary>
		Raw,
		/// <summary>An address, escaped like text.</summary>
		HyperLink
	}

	/// <summary>
	/// Marks a member written as text, optionally in double quotes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple=false)]
	internal class RtfTextDataAttribute : Attribute
	{
		private RtfTextDataType _dataType;
		private bool _quotes = false;

		public RtfTextDataAttribute(RtfTextDataType dataType)
		{
			_dataType = dataType;
		}

		public RtfTextDataType DataType
		{
			get { return _dataType; }
		}

		public bool Quotes
		{
			get { return _quotes; }
			set { _quotes = value; }
		}
	}
}
