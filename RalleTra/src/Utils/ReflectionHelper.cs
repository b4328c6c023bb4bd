using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalleTra.Utils
{
    /// <summary>
    /// Reflection Helper Class
    /// provides static methods for accessing class properties
    /// by property name and for retrieving property attributes
    /// and their associated data
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// Convenience method
        /// provides access to a class property by property name
        /// rather than direct code reference
        /// </summary>
        /// <param name="Target">Object to be targeted for property value change</param>
        /// <param name="PropertyName">Name of the Property to be changed</param>
        /// <param name="Value">New Value for the Property</param>
        public static void SetPropertyValue(Object Target, string PropertyName, object Value)
        {
            // Value is converted to the property's type with Convert.ChangeType. A null Target, a
            // missing property, a missing setter or a failed conversion all end in the empty
            // catch, and the caller gets no signal.
            try
            {
                PropertyInfo piTargetProperty = Target.GetType().GetProperty(PropertyName);
                piTargetProperty.SetValue(Target, Convert.ChangeType(Value, piTargetProperty.PropertyType), null);
            }
            catch { }
        }


        /// <summary>
        /// Convenience method
        /// provides access to a class property by property name
        /// rather than direct code reference, to retreive a Value
        /// </summary>
        /// <param name="Target">Object to be targeted for property value change</param>
        /// <param name="PropertyName">Name of the Property to be changed</param>
        public static object GetFieldValue(Object Target, string PropertyName)
        {
            try
            {
                if (Target != null)
                {
                    // Reads a property, not a field. A null result means one of these: the value
                    // is null, Target is null, there is no such property, or the getter threw. The
                    // caller cannot tell which.
                    PropertyInfo piTargetProperty = Target.GetType().GetProperty(PropertyName);
                    if (piTargetProperty != null)
                        return piTargetProperty.GetValue(Target, null);
                    return null;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Convenience method
        /// provides access to a public class property by property name
        /// rather than direct code reference, to retreive a Value
        /// </summary>
        /// <param name="Target">Object to be targeted for property value change</param>
        /// <param name="PropertyName">Name of the Property to be changed</param>
        public static object GetPublicFieldValue(Object Target, string PropertyName)
        {
            try
            {
                if (Target != null)
                {
                    // Unlike GetFieldValue, static properties are not found here, only public
                    // instance ones.
                    PropertyInfo piTargetProperty = Target.GetType().GetProperty(PropertyName, BindingFlags.Public | BindingFlags.Instance);
                    if (piTargetProperty != null)
                        return piTargetProperty.GetValue(Target, null);
                    return null;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Convenience method
        /// provides access to a private class field by property name
        /// rather than direct code reference, to retreive a Value
        /// </summary>
        /// <param name="Target">Object to be targeted for property value change</param>
        /// <param name="PropertyName">Name of the Property to be changed</param>
        public static object GetPrivateFieldValue(Object Target, string PropertyName)
        {
            try
            {
                if (Target != null)
                {
                    // Reads a non-public instance field. Private fields declared on a base class
                    // are not returned by GetField with these flags, so those give null.
                    FieldInfo piTargetProperty = Target.GetType().GetField(PropertyName, BindingFlags.NonPublic | BindingFlags.Instance);
                    if (piTargetProperty != null)
                        return piTargetProperty.GetValue(Target);
                    return null;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Convenience method
        /// provides access to a class property by recursive property
        /// name rather than direct code reference, to retreive a Value.
        /// Example: If PropertyName == "Job.Division.Id" the
        /// result would be the same as if you had coded:
        /// "return this.Job.Division.Id;"
        /// </summary>
        /// <param name="Target">Object to be targeted for property value change</param>
        /// <param name="PropertyName">Name of the Property to be changed</param>
        public static object GetRecursiveFieldValue(Object Target, string PropertyName)
        {
            try
            {
                // Splits at the first period and recurses on the rest. "Job.Division.Id" reads
                // Job, then resolves "Division.Id" on it. A null intermediate or an unknown name
                // anywhere in the path yields null.
                int FirstPeriod = PropertyName.IndexOf('.');
                if (FirstPeriod >= 0)
                {
                    Object IntermediateObject = Target.GetType().GetProperty(
                        PropertyName.Substring(0, FirstPeriod)).GetValue(Target, null);

                    return GetRecursiveFieldValue(
                        IntermediateObject, PropertyName.Substring(FirstPeriod + 1));
                }

                return GetFieldValue(Target, PropertyName);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Convenience method
        /// provides access to a class property by recursive property
        /// name rather than direct code reference, to retreive a Value.
        /// Example: If PropertyName == "Job.Division.Id" the
        /// result would be the same as if you had coded:
        /// "return this.Job.Division.Id;"
        /// </summary>
        /// <param name="Target">Object to be targeted for property value change</param>
        /// <param name="PropertyName">Name of the Property to be changed</param>
        public static void SetRecursivePropertyValue(Object Target, string PropertyName, object Value)
        {
            try
            {
                // Walks the path the same way as GetRecursiveFieldValue. A null intermediate or an
                // unknown name is swallowed, and nothing is set.
                int FirstPeriod = PropertyName.IndexOf('.');
                if (FirstPeriod >= 0)
                {
                    Object IntermediateObject = Target.GetType().GetProperty(
                        PropertyName.Substring(0, FirstPeriod)).GetValue(Target, null);

                    SetRecursivePropertyValue(
                        IntermediateObject, PropertyName.Substring(FirstPeriod + 1), Value);
                }
                else SetPropertyValue(Target, PropertyName, Value);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Convenience method
        /// Provides the ability to retrieve a specific 
        /// value from a specific custom attribute property.
        /// </summary>
        /// <param name="AttributeType">Required : Will be the Type 
        /// that you are using for Custom Attribute</param>
        public static object GetValueForCustomAttribute(object Object, Type AttributeType,
            BindingFlags BindingFlags)
        {
            // Object must not be null; GetType is called on it unchecked. Returns the value of the
            // first field carrying the attribute, in the order GetFields reports them. Inherited
            // attributes are ignored.
            Type TargetType = Object.GetType();
            // BindingFlags must name Instance or Static together with Public or NonPublic.
            // Otherwise GetFields finds nothing and the result is null.
            System.Reflection.FieldInfo[] Fields = TargetType.GetFields(BindingFlags);

            if (TargetType != null)
            {
                //// loop through the properties...
                foreach (System.Reflection.FieldInfo TargetProperty in Fields)
                {
                    //// retreive the custom attributes...
                    object[] CustomAttibutes = TargetProperty.GetCustomAttributes(AttributeType, false);

                    // any matches ?
                    if (CustomAttibutes.Length > 0)
                    {
                        return TargetProperty.GetValue(Object);
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Collects the values of every field carrying the attribute. Null values are left out, so
        /// the list can be shorter than the number of matching fields.
        /// </summary>
        public static List<object> GetValueListForCustomAttribute(
            object Object, Type AttributeType, BindingFlags BindingFlags)
        {
            List<object> Ret = new List<object>();

            Type TargetType = Object.GetType();
            System.Reflection.FieldInfo[] Fields = TargetType.GetFields(BindingFlags);

            if (TargetType != null)
            {
                //// loop through the properties...
                foreach (System.Reflection.FieldInfo TargetProperty in Fields)
                {
                    //// retreive the custom attributes...
                    object[] CustomAttibutes = TargetProperty.GetCustomAttributes(AttributeType, false);

                    // any matches ?
                    if (CustomAttibutes.Length > 0)
                    {
                        object v = TargetProperty.GetValue(Object);
                        if (v != null) Ret.Add(v);
                    }
                }
            }
            return Ret;
        }
    }
}
