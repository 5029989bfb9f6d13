/*
 * Pairs a Jive object type with its numeric id as a serializable key; Equals, GetHashCode and
 * ToString all use both fields, so ids compare and hash by value.
 */
using System;
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// Identifies a Jive object by its type and numeric id; equal when both are equal.
    /// </summary>
    [Serializable]
    public sealed class JiveObjectId
    {
        public JiveObjectId(JiveObjectType type, long id)
        {
            this.Type = type;
            this.Id = id;
        }

        public JiveObjectType Type { get; private set; }
        public long Id { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as JiveObjectId;
            // The "as" cast yields null for null or any other type, so those compare unequal.
            return other != null && other.Type == this.Type && other.Id == this.Id;
        }

        public override int GetHashCode()
        {
            // Equal ids always hash alike; e.g. type value 2, id 5: 2*397 = 794, and 794 ^ 5 =
            // 799.
            return ((int)this.Type * 397) ^ this.Id.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}-{1}", this.Type, this.Id);
        }
    }
}
