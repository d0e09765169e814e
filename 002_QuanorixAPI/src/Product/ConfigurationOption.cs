/*
 * Base for serializable configuration choices that are identified by a Code and an Option number.
 * Two options are equal when both numbers match, whatever their subclass or Description. The
 * operators route through Equals and handle null.
 */
using System;
using galverex.DataBinding;
using galverex.Serialization.ParameterNodes;

namespace Quanorix.API.Product
{
    [ParameterNode(true, true, ParameterNode.Version.CURRENT)]
    public abstract class ConfigurationOption : NotifyPropertyChanged
    {
        protected ConfigurationOption()
        { }

        protected ConfigurationOption(short code, byte opt)
        {
            Code = code;
            Option = opt;
        }

        [ParameterNodeProperty]
        public short Code { get; set; }

        [ParameterNodeProperty]
        public byte Option { get; set; }

        [ParameterNodeProperty]
        public String Description { get; set; } = String.Empty;


        public override string ToString()
        { 
            // An empty Description prints only the number, such as "3"; otherwise the form is "3 -
            // text".
            return Description == String.Empty ? $"{Option}" : $"{Option} - {Description}"; 
        }
        public override int GetHashCode()
        {
            // Hashing only Code stays consistent with Equals, because equal options always share a
            // Code. Options that differ only in Option share a hash.
            return Code.GetHashCode();
        }
        public override bool Equals(Object obj)
        {
            // Any subclass passes this test, so a LUTOption and a MaxSpeedOption with the same two
            // numbers compare equal.
            if (obj is ConfigurationOption)
            {
                ConfigurationOption cOpt = obj as ConfigurationOption;
                return (cOpt.Option == this.Option && cOpt.Code == this.Code);
            }
            return false;
        }
        public static bool operator ==(ConfigurationOption oo1, ConfigurationOption oo2)
        {
            // A null left side is equal only to a null right side, so null == null is true and null !=
            // null is false.
            if ((object)oo1 == null) return (object)oo2 == null;
            return oo1.Equals(oo2);
        }
        public static bool operator !=(ConfigurationOption oo1, ConfigurationOption oo2)
        {
            // Negates the == logic. A non-null left side defers to Equals, and a null left side is
            // unequal only to a non-null right side.
            return !(((object)oo1 != null) ? oo1.Equals(oo2) : (object)oo2 == null);
        }    
    }
}
