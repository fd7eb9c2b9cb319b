/*
 * Lets a property grid show a Device as the text "Min:x; Max:y;" and parse such text back into a
 * new Device. ConvertFrom starts from a 0..100 range and applies each Min or Max pair it finds,
 * while ConvertTo writes the same two keys, so edited text round-trips through both.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Channels
{
    /// <summary>
    /// преобразователь для Device
    /// </summary>
    class DeviceConverter : ExpandableObjectConverter
    {
        ///<inheritdoc/>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type t)
        {
            if (t == typeof(string)) return true;

            return base.CanConvertFrom(context, t);
        }
        ///<inheritdoc/>
        public override object ConvertFrom(
                       ITypeDescriptorContext context,
                       CultureInfo info, object value)
        {
            if (value is string)
            {
                string s = (string)value;
                // Each match is a word key, a colon and everything up to the next semicolon; text
                // between matches, such as the space before Max, is ignored, and a pair without a
                // trailing semicolon is not matched.
                string reg = "(?<type>\\w+):(?<data>[^;]+);";
                Regex r = new Regex(reg);
                MatchCollection m = r.Matches(s);

                try
                {
                    Device scale = new Device();
                    scale.PhyMin = 0.0;
                    scale.PhyMax=100.0;

                    bool found = true;
                    for (int i = 0; i < m.Count; i++)
                    {
                        switch (m[i].Groups["type"].Value)
                        {
                            case "Min":
                                scale.PhyMin = Convert.ToDouble(m[i].Groups["data"].Value);
                                break;
                            case "Max":
                                scale.PhyMax = Convert.ToDouble(m[i].Groups["data"].Value);
                                break;
                            default:
                                found = false;
                                break;
                        }
                    }

                    if (found)
                        return scale;
                }
                catch { }
                // Reached for an unknown key and for any parse error caught above, e.g.
                // "Min:abc;".
                throw new ArgumentException(
                     "Can not convert '" + (string)value + "' to type Device");
            }
            return base.ConvertFrom(context, info, value);
        }

        ///<inheritdoc/>
        public override object ConvertTo(ITypeDescriptorContext context,
          CultureInfo culture, object value, Type destType)
        {
            if (destType == typeof(string) && value is Device)
            {

                Device lp = (Device)value;
                return "Min:" + lp.PhyMin.ToString()+"; Max:" + lp.PhyMax.ToString()+";";
            }
            return base.ConvertTo(context, culture, value, destType);
        }
    }
}
