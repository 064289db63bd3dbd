using System;
using System.Reflection;

namespace SolvoZa.Rtf
{
    /// <summary>
    /// Performs Reflection on an object type to find the public fields and properties that carry Rtf attributes.
    /// </summary>
    internal class RtfTypeInfo
    {
        private Type _type;
        private MemberInfo[] members;

        /// <summary>
        /// This Type
        /// </summary>
        internal Type Type
        {
            get { return this._type; }
        }

        /// <summary>
        /// All applicable MemberInfos
        /// </summary>
        internal MemberInfo[] Members
        {
            get { return members; }
        }

        /// <summary>
        /// Members are found once, here. Only public instance properties and fields that carry at
        /// least one Rtf attribute are kept. The Members property hands out this same array, so
        /// every caller shares it.
        /// </summary>
        internal RtfTypeInfo(Type type)
        {
            this._type = type;

            this.members = this._type.FindMembers(
                MemberTypes.Property | MemberTypes.Field,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.GetField,
                new MemberFilter(FilterHasAttributes),
                null);
        }

        /// <summary>
        /// Used along with FindMembers to Filter out fields/properties without any attributes
        /// </summary>
        private bool FilterHasAttributes(MemberInfo m, Object filterCriteria)
        {
            // The presence of attributes is decided by RtfDocumentInfo.GetAttributeInfo, not by
            // this class.
            RtfAttributeInfo info = RtfDocumentInfo.GetAttributeInfo(m);
            return info.HasAttributes;
        }
    }
}
