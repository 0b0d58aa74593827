/*
 * A SQLite row for one consumption entry tied to a property, built by copying a
 * PropertyEventConsumption and adding the property's id. Equality compares every data field except
 * the local row key, and the hash uses Id alone, so equal objects always hash alike. ToString
 * gives a tab-separated dump of the fields.
 */
using System;
using SQLite;

namespace VelnoRio.Mobile.SupplierApp
{
    public class Consumption : IHasAutoIncrementValue
    {
        /// <summary>
        /// SQLite assigns this row key on insert. Equals ignores it, so a stored copy and a freshly
        /// built copy with the same data compare equal.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }

        /// <summary>
        /// Id (order 0) and PropertyId (order 1) form one composite index, so lookups by Id, or by
        /// Id and PropertyId together, can use it.
        /// </summary>
        [Indexed("IX_Consumption_Id_PropertyId", 0)]
        public Guid Id { get; set; }

        [Indexed("IX_Consumption_Id_PropertyId", 1)]
        public Guid PropertyId { get; set; }

        public string Name { get; set; }

        public string TypeName { get; set; }

        public string TypeDescription { get; set; }

        public string UnitName { get; set; }

        public string UnitAbbreviation { get; set; }

        public Consumption() { }

        /// <summary>
        /// PropertyId comes from the argument rather than the source object, and LocalId is left at
        /// its default until the row is stored.
        /// </summary>
        public Consumption(PropertyEventConsumption propertyEventConsumption, Guid propertyId)
        {
            Id = propertyEventConsumption.Id;
            Name = propertyEventConsumption.Name;
            TypeName = propertyEventConsumption.TypeName;
            TypeDescription = propertyEventConsumption.TypeDescription;
            UnitAbbreviation = propertyEventConsumption.UnitAbbreviation;
            UnitName = propertyEventConsumption.UnitName;
            PropertyId = propertyId;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Consumption;

            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // String fields compare by value with ==, so two nulls match, but null does not match
            // an empty string.
            return Id == other.Id
                && PropertyId == other.PropertyId
                && Name == other.Name
                && TypeName == other.TypeName
                && TypeDescription == other.TypeDescription
                && UnitAbbreviation == other.UnitAbbreviation
                && UnitName == other.UnitName;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return $"{LocalId}\t{Id}\t{PropertyId}\t{Name}\t{TypeName}\t{TypeDescription}\t{UnitAbbreviation}\t{TypeDescription}\t{UnitName}";
        }
    }
}
