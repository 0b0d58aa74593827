/*
 * Stores a property's address and details as a SQLite row keyed by PropertyId, filled field by
 * field from PropertyEventInformation. Equals compares every descriptive field but not PropertyId,
 * and GetHashCode relies on HouseRefNo alone. CompareTo returns null when nothing that Equals
 * checks has changed; otherwise it returns a dictionary built by handing each field pair to
 * DiffHelper. ToString gives a tab-separated line of all fields.
 */
using VelnoRio.Mobile.SupplierApp.Misc;
using System;
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public class Property
    {
        /// <summary>
        /// The key is not auto-increment: it is copied from the source data, so inserting two rows
        /// with the same PropertyId breaks the primary key.
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid PropertyId { get; set; }

        public string HouseRefNo { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string Area { get; set; }

        public string City { get; set; }

        public int? HomeNo { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public string PropertyAreaString { get; set; }

        public string PropertyPeopleCount { get; set; }

        public string PropertyPetPolicy { get; set; }

        public string PropertySmokingPolicy { get; set; }

        public string PropertyPictureUrl { get; set; }

        public string StreetNo { get; set; }

        public string Subregion { get; set; }

        public string ZipCode { get; set; }

        public string KeyBoxCode { get; set; }

        public Property()
        {

        }

        /// <summary>
        /// Every column, PropertyId included, is copied straight across with no conversion, so
        /// nulls in the source stay null.
        /// </summary>
        public Property(PropertyEventInformation propertyEvent)
        {
            Address1 = propertyEvent.Address1;
            Address2 = propertyEvent.Address2;
            Area = propertyEvent.Area;
            City = propertyEvent.City;
            HomeNo = propertyEvent.HomeNo;
            HouseRefNo = propertyEvent.HouseRefNo;
            Latitude = propertyEvent.Latitude;
            Longitude = propertyEvent.Longitude;
            PropertyAreaString = propertyEvent.PropertyAreaString;
            PropertyPeopleCount = propertyEvent.PropertyPeopleCount;
            PropertyPetPolicy = propertyEvent.PropertyPetPolicy;
            PropertySmokingPolicy = propertyEvent.PropertySmokingPolicy;
            PropertyId = propertyEvent.PropertyId;
            PropertyPictureUrl = propertyEvent.PropertyPictureUrl;
            StreetNo = propertyEvent.StreetNo;
            Subregion = propertyEvent.Subregion;
            ZipCode = propertyEvent.ZipCode;
            KeyBoxCode = propertyEvent.KeyBoxCode;
        }

        /// <summary>
        /// A null or non-Property argument returns false before the cast.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Property))
            {
                return false;
            }

            Property p = (Property)obj;
            if (ReferenceEquals(this, p))
            {
                return true;
            }

            // PropertyId is left out, so two rows with different ids but identical details count
            // as equal. Nullable values such as HomeNo compare equal when both are null.
            if (Address1 == p.Address1 
                && Address2 == p.Address2 
                && Area == p.Area 
                && City == p.City
                && HomeNo == p.HomeNo 
                && HouseRefNo == p.HouseRefNo
                && Latitude == p.Latitude 
                && Longitude == p.Longitude
                && PropertyAreaString == p.PropertyAreaString 
                && PropertyPeopleCount == p.PropertyPeopleCount 
                && PropertyPetPolicy == p.PropertyPetPolicy 
                && PropertySmokingPolicy == p.PropertySmokingPolicy 
                && PropertyPictureUrl == p.PropertyPictureUrl
                && StreetNo == p.StreetNo 
                && Subregion == p.Subregion 
                && ZipCode == p.ZipCode 
                && KeyBoxCode == p.KeyBoxCode
                )
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// All properties with a null HouseRefNo share the hash 0.
        /// </summary>
        public override int GetHashCode()
        {
            // Equal objects share a HouseRefNo, so the hash stays consistent with Equals.
            return HouseRefNo?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// PropertyId leads the columns, followed by the other fields in declaration order; null
        /// values print as empty text between the tabs.
        /// </summary>
        public override string ToString()
        {
            return PropertyId 
                + "\t"
                + HouseRefNo
                + "\t"
                + Address1
                + "\t"
                + Address2
                + "\t"
                + Area
                + "\t"
                + City
                + "\t"
                + HomeNo
                + "\t"
                + Latitude
                + "\t"
                + Longitude
                + "\t"
                + PropertyAreaString
                + "\t"
                + PropertyPeopleCount
                + "\t"
                + PropertyPetPolicy
                + "\t"
                + PropertySmokingPolicy
                + "\t"
                + PropertyPictureUrl
                + "\t"
                + StreetNo
                + "\t"
                + Subregion
                + "\t"
                + ZipCode
                + "\t"
                + KeyBoxCode;
        }

        /// <summary>
        /// This is not an ordering comparison despite its name. A null result means the argument is
        /// not a Property or is Equal to this one, so a change that touches only PropertyId also
        /// yields null.
        /// </summary>
        public Dictionary<string, string> CompareTo(object obj)
        {
            if (!(obj is Property c) || this.Equals(c))
            {
                return null;
            }

            // Each DiffHelper.Compare call receives this object's value, the other object's value,
            // the property name as the key and the shared dictionary d. The calls cover the same
            // 17 fields that Equals checks.
            Dictionary<string, string> d = new Dictionary<string, string>();
            DiffHelper.Compare(Address1, c.Address1, "Address1", d);
            DiffHelper.Compare(Address2, c.Address2, "Address2", d);
            DiffHelper.Compare(Area, c.Area, "Area", d);
            DiffHelper.Compare(City, c.City, "City", d);
            DiffHelper.Compare(HomeNo, c.HomeNo, "HomeNo", d);
            DiffHelper.Compare(HouseRefNo, c.HouseRefNo, "HouseRefNo", d);
            DiffHelper.Compare(Latitude, c.Latitude, "Latitude", d);
            DiffHelper.Compare(Longitude, c.Longitude, "Longitude", d);
            DiffHelper.Compare(PropertyAreaString, c.PropertyAreaString, "PropertyAreaString", d);
            DiffHelper.Compare(PropertyPeopleCount, c.PropertyPeopleCount, "PropertyPeopleCount", d);
            DiffHelper.Compare(PropertyPetPolicy, c.PropertyPetPolicy, "PropertyPetPolicy", d);
            DiffHelper.Compare(PropertySmokingPolicy, c.PropertySmokingPolicy, "PropertySmokingPolicy", d);
            DiffHelper.Compare(PropertyPictureUrl, c.PropertyPictureUrl, "PropertyPictureUrl", d);
            DiffHelper.Compare(StreetNo, c.StreetNo, "StreetNo", d);
            DiffHelper.Compare(Subregion, c.Subregion, "Subregion", d);
            DiffHelper.Compare(ZipCode, c.ZipCode, "ZipCode", d);
            DiffHelper.Compare(KeyBoxCode, c.KeyBoxCode, "KeyBoxCode", d);

            return d;
        }
    }
}
