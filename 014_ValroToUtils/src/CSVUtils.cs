/*
 * Turns a list of objects into comma-separated text by reflection. GetCSV reads the public
 * properties of T once and writes a header row. Each header label comes from
 * GetPropertyAttributes: a DisplayName argument if there is one, otherwise the property name. It
 * then writes one row per item, with the values in the same property order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ValroTo.Utils
{
    public static class CSVUtils
    {



        /// <summary>
        /// Maps each attribute that has exactly one constructor argument to that argument, keyed by
        /// the attribute type name without a trailing "Attribute". For example, [DisplayName("Full
        /// name")] gives "DisplayName" mapped to "Full name". A later attribute with the same key
        /// overwrites an earlier one.
        /// </summary>
        public static Dictionary<string, object> GetPropertyAttributes(PropertyInfo property)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            try
            {
                foreach (CustomAttributeData attr in property.GetCustomAttributesData())
                {
                    if (attr.ConstructorArguments.Count == 1)
                    {
                        string typeName = attr.Constructor.DeclaringType.Name;
                        if (typeName.EndsWith("Attribute"))
                        {
                            // 9 is the length of "Attribute".
                            typeName = typeName.Substring(0, typeName.Length - 9);
                        }
                        dict[typeName] = attr.ConstructorArguments[0].Value;
                    }
                }
                return dict;
            }
            catch (Exception)
            {
                // On a reflection failure, the entries gathered before it are still returned.
                return dict;
            }
        }




        /**
         * Converts a list of objects to CSV (via reflection)
         */
        public static string GetCSV<T>(this List<T> list)
        {
            var builder = new StringBuilder();


            var properties = typeof(T).GetProperties();

            for (int i = 0; i < properties.Length; i++)
            {
                //get all attributes - propertie name and properite display name
                Dictionary<string, object> attrValues = GetPropertyAttributes(properties[i]);

                if (attrValues.ContainsKey("DisplayName"))
                {
                    builder.Append(attrValues["DisplayName"]);
                }
                else
                {
                    builder.Append(properties[i].Name);
                }

                if (i < properties.Length - 1)
                {
                    builder.Append(",");
                }
            }

            // An empty list yields just this header line.
            builder.AppendLine();

            for (int j = 0; j < list.Count; j++)
            {
                T item = list[j];

                for (int i = 0; i < properties.Length; i++)
                {
                    // A null element throws here, because GetType is called on it.
                    var value = item.GetType().GetProperty(properties[i].Name).GetValue(item, null);

                    // A null value leaves its field empty between the separators.
                    if (value != null)
                    {
                        string val = value.ToString();


                        // Quoting happens only when a comma is present; embedded quote characters
                        // are then doubled.
                        if (val.Contains(","))
                        {
                            // Example: x,"y" becomes "x,""y""".
                            val = "\"" + val.Replace("\"", "\"\"") + "\"";
                        }

                        // Line breaks are replaced after quoting, so each item stays on one output
                        // line; "a\r\nb" becomes "a  b" with two spaces.
                        if (val.Contains("\r"))
                        {
                            val = val.Replace("\r", " ");
                        }
                        if (val.Contains("\n"))
                        {
                            val = val.Replace("\n", " ");
                        }

                        builder.Append(val);
                    }

                    if (i < properties.Length - 1)
                    {
                        builder.Append(",");
                    }
                }

                builder.AppendLine();
            }
            return builder.ToString() ?? "";
        }

    }
}
