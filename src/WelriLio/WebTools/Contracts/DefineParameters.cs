/*
 * Describes the parameters a request expects as a map from parameter name to a type tag such as
 * "int" or "payload". A map can be built from a model type's public properties, from a dictionary
 * of tag strings or Types, or as a single payload entry. Names that may be null are collected
 * separately, and aliases are read from attributes. The Secure variants run the same builders and
 * then call Secure(), which flags the definitions and adds the security parameter as a "string"
 * entry through Security.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace WelriLio.WebTools.Contracts
{
    /// <summary>
    /// Only the first instance found on a property is read when building definitions, even though
    /// several may be applied.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property,
                Inherited = false, AllowMultiple = true)]
    public class AllowNullAttribute : Attribute
    {
        public bool allowNull { get; }

        /// <summary>
        /// A bare [AllowNull] leaves allowNull false, so only [AllowNull(true)] makes a property
        /// accept null.
        /// </summary>
        public AllowNullAttribute()
        {
            allowNull = false;
        }

        public AllowNullAttribute(bool canDo)
        {
            allowNull = canDo;
        }

    }

    [AttributeUsage(AttributeTargets.Property,
               Inherited = false, AllowMultiple = true)]
    public class AliasAttribute : Attribute
    {
        /// <summary>
        /// A blank alias is ignored; otherwise it is stored in AliasDictonary under the property
        /// name.
        /// </summary>
        public string AliasName { get; }

        public AliasAttribute(string paramaeterName)
        {
            AliasName = paramaeterName;
        }

    }

    /// <summary>
    /// Factory helpers; each ...Secure method builds the same definitions as its plain counterpart
    /// and then calls Secure() on the result.
    /// </summary>
    public static class Definitions
    {

        public static ParametersDefinitions FromModelSecure(Type model, string[] AllowedNulls = null)
        {
            return new ParametersDefinitions(model, AllowedNulls).Secure();
        }

        public static ParametersDefinitions StandardSecure(string[] AllowedNulls = null)
        {
            return Standard().Secure();
        }

        public static ParametersDefinitions FromDictonarySecure(Dictionary<string, string> parmeters, string[] AllowedNulls = null)
        {
            return new ParametersDefinitions(parmeters, AllowedNulls).Secure();
        }

        public static ParametersDefinitions FromDictonarySecure(Dictionary<string, Type> parmeters, string[] AllowedNulls = null)
        {
            return new ParametersDefinitions(parmeters, AllowedNulls).Secure();
        }

        /// <summary>
        /// The payload entry is always named "obj" with the tag "payload".
        /// </summary>
        public static ParametersDefinitions FromPayLoadSecure(Type t, bool AllowNull = false)
        {
            return new ParametersDefinitions("obj", AllowNull).Secure();
        }


        public static ParametersDefinitions NoParamSecure()
        {
            return Standard().Secure();
        }

        public static ParametersDefinitions FromModel(Type model, string[] AllowedNulls = null)
        {
            return new ParametersDefinitions(model, AllowedNulls);
        }

        public static ParametersDefinitions Standard()
        {
            return new ParametersDefinitions();
        }

        public static ParametersDefinitions FromDictonary(Dictionary<string, string> parmeters, string[] AllowedNulls = null)
        {
            return new ParametersDefinitions(parmeters, AllowedNulls);
        }

        public static ParametersDefinitions FromDictonary(Dictionary<string, Type> parmeters, string[] AllowedNulls = null)
        {
            return new ParametersDefinitions(parmeters, AllowedNulls);
        }

        public static ParametersDefinitions FromPayLoad(Type t, bool AllowNull = false)
        {
            return new ParametersDefinitions("obj", AllowNull);
        }

        public static ParametersDefinitions NoParam()
        {
            return Standard();
        }

    }


    /// <summary>
    /// The dictionary itself maps parameter name to type tag ("string", "int", "long", "datetime",
    /// "bool", "double", "payload" or "Byte[]"); tags from the string-dictionary constructor are
    /// stored as given.
    /// </summary>
    public class ParametersDefinitions : Dictionary<string, string>
    {
        public List<string> AcceptsNull { get; set; } = new List<string>();
        /// <summary>
        /// Only Secure() sets this to true.
        /// </summary>
        public bool IsSecureRequest = false;

        /// <summary>
        /// Maps property name to alias; only the model-type constructor fills it.
        /// </summary>
        public Dictionary<string, string> AliasDictonary = new Dictionary<string, string>();

        public ParametersDefinitions()
        {

        }


        /// <summary>
        /// Secure() mutates this instance and returns it, so calls can be chained; it overwrites
        /// any existing entry with the security parameter's name.
        /// </summary>
        public ParametersDefinitions Secure()
        {
            IsSecureRequest = true;
            Security.SecureRequest(this);
            return this;
        }



        public ParametersDefinitions(string payloadParam, bool PayloadAllowNull = false)
        {
            Define(payloadParam, "payload", PayloadAllowNull);
        }

        public ParametersDefinitions(Type type, string[] AllowNulls = null)
        {
            if (AllowNulls == null)
            {
                AllowNulls = new string[] { };
            }

            Clear();

            foreach (PropertyInfo param in type.GetProperties())
            {

                // Either source is enough to allow null. A name listed in AllowNulls stays
                // nullable even if its attribute is AllowNull(false).
                var allowNull = AllowNulls.Contains(param.Name);

                // Inherited attributes are not searched because inherit is false.
                var attribute = param.GetCustomAttributes(typeof(AllowNullAttribute), false).FirstOrDefault() as AllowNullAttribute;
                if (attribute != null && attribute.allowNull)
                {
                    allowNull = true;
                }


                var aliasAttribute = param.GetCustomAttributes(typeof(AliasAttribute), false).FirstOrDefault() as AliasAttribute;
                if (aliasAttribute != null && !string.IsNullOrWhiteSpace(aliasAttribute.AliasName))
                {
                    // The alias is recorded even when the property's type later gets no definition
                    // entry.
                    AliasDictonary[param.Name] = aliasAttribute.AliasName;
                }


                Define(param.Name, param.PropertyType, allowNull);
            }
        }

        public ParametersDefinitions(Dictionary<string, string> parmeters, string[] acceptedNulls = null)
        {
            if (acceptedNulls == null)
            {
                acceptedNulls = new string[] { };
            }

            Clear();

            // Tags are copied without checking them against the known set.
            parmeters.ToList().ForEach(param => Define(param.Key, param.Value, acceptedNulls.Contains(param.Key)));
        }

        public ParametersDefinitions(Dictionary<string, Type> parmeters, string[] AcceptedNulls = null)
        {
            if (AcceptedNulls == null)
            {
                AcceptedNulls = new string[] { };
            }

            Clear();

            parmeters.ToList().ForEach(param => Define(param.Key, param.Value, AcceptedNulls.Contains(param.Key)));
        }

        //Weak typed method
        public ParametersDefinitions Define(string name, string dataType, bool AcceptNull = false)
        {
            // Defining the same name twice overwrites the tag but can add the name to AcceptsNull
            // twice. Passing false does not remove a name added earlier.
            if (AcceptNull)
            {
                AcceptsNull.Add(name);
            }

            this[name] = dataType;
            return this;
        }


        public ParametersDefinitions Define(string name, Type dataType, bool AcceptNull = false)
        {
            // Matching is by exact type, so nullable forms such as int? match no branch and add
            // nothing.
            if (dataType == typeof(string))
            {
                return Define(name, "string", AcceptNull);
            }

            if (dataType == typeof(int))
            {
                return Define(name, "int", AcceptNull);
            }

            if (dataType == typeof(long))
            {
                return Define(name, "long", AcceptNull);
            }

            if (dataType == typeof(DateTime))
            {
                return Define(name, "datetime", AcceptNull);
            }

            if (dataType == typeof(bool))
            {
                return Define(name, "bool", AcceptNull);
            }

            if (dataType == typeof(double))
            {
                return Define(name, "double", AcceptNull);
            }


            // Any PayLoad<T> is tagged "payload" and never accepts null, whatever AcceptNull says.
            if (dataType.IsGenericType && dataType.GetGenericTypeDefinition() == typeof(PayLoad<>))
            {
                return Define(name, "payload", false);
            }

            if (dataType == typeof(byte[]))
            {
                // typeof(byte[]).Name yields the tag "Byte[]".
                return Define(name, typeof(byte[]).Name, AcceptNull);
            }

            // Types not matched above leave the definitions unchanged.
            return this;
        }



    }
}
