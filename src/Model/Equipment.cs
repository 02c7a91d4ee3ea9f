/*
 * Wraps an EquipmentItem as a priced equipment whose identity is its Id alone. Equals, GetHashCode
 * and both operators compare only Id, so two objects built from items with the same equipmentId
 * count as equal and land in the same hash bucket.
 */
using System;

namespace Assets.Scripts.Model
{
    public class Equipment : IEquatable<Equipment>
    {
        public readonly int Id;
        public string Name;
        public string ShortName;
        public string Description;

        public int Price = 10;

        public Equipment(EquipmentItem item)
        {
            Id = item.equipmentId;
            Name = item.equipmentName;
            ShortName = item.equipmentTypeName;
            Description = item.equipmentDescription;
        }

        public override string ToString()
        {
            return string.Format(base.ToString() + " (id={0}, name={1})", Id, Name);
        }

        #region Equality members

        public bool Equals(Equipment other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a subclass never equals an Equipment, even
            // when the Id matches.
            if (obj.GetType() != typeof(Equipment)) return false;
            return Equals((Equipment)obj);
        }

        public override int GetHashCode()
        {
            return Id;
        }

        public static bool operator ==(Equipment left, Equipment right)
        {
            // Goes through the static object.Equals, which handles null on either side before
            // calling the override, so two nulls compare equal and a single null compares unequal.
            return Equals(left, right);
        }

        public static bool operator !=(Equipment left, Equipment right)
        {
            return !Equals(left, right);
        }
        #endregion
    }
}
