/*
 * Helpers for Windows Forms data binding. Some walk the bound controls under a parent to subscribe
 * to their sources or to re-read them. Others are Parse and Format handlers that move values
 * between text boxes and stored numbers: pressures kept in Pa, fractions shown as percentages, and
 * one-byte addresses shown as hex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace DorsaTra
{
    static class cTEXBindingParser
    {
        /// <summary>
        /// Mono's bindings do not follow PropertyChanged. The handler leaves the objects that the
        /// boxes in parent are bound to (follow false, before they are rebound) or joins them
        /// (follow true, after).
        /// </summary>
        public static void FollowBindings(Control parent, PropertyChangedEventHandler handler, bool follow)
        {
            // Distinct makes sure a source bound to several boxes has the handler added or removed
            // only once.
            foreach (INotifyPropertyChanged source in Bindings(parent).Select(b => b.DataSource).OfType<INotifyPropertyChanged>().Distinct())
                if (follow) source.PropertyChanged += handler; else source.PropertyChanged -= handler;
        }

        /// <summary>
        /// The boxes in parent bound to the property of sender that changed (to all of its
        /// properties when no name is given) read their value again.
        /// </summary>
        public static void ReadBindings(Control parent, object sender, PropertyChangedEventArgs e)
        {
            foreach (Binding b in Bindings(parent).Where(b => b.DataSource == sender && (string.IsNullOrEmpty(e.PropertyName) || b.BindingMemberInfo.BindingField == e.PropertyName)))
                b.ReadValue();
        }

        /// <summary>
        /// Yields the bindings of each child and, recursively, of its descendants. The bindings on
        /// parent itself are not included.
        /// </summary>
        static IEnumerable<Binding> Bindings(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => c.DataBindings.Cast<Binding>().Concat(Bindings(c)));
        }
    
    
        /// <summary>
        /// Takes an extra unit argument, so it cannot be subscribed to Binding.Parse directly and
        /// must be wrapped. The text is parsed and converted from unit to Pa, so "1.5" in kPa
        /// becomes 1500.0. If parsing fails, the exception is swallowed and e.Value keeps the
        /// original text.
        /// </summary>
        public static void ParseUnitToPA(Object sender, ConvertEventArgs e, ePressureUnits unit)
        {
            if (e.DesiredType == typeof(double))
            {
                try
                {
                    e.Value = double.Parse(e.Value.ToString());
                    e.Value = (double)cPressureUnit.Convert((double)e.Value, unit, ePressureUnits.ePUNIT_PA);
                }
                catch { }
            }

            if (e.DesiredType == typeof(float))
            {
                try
                {
                    e.Value = float.Parse(e.Value.ToString());
                    e.Value = (float)cPressureUnit.Convert((float)e.Value, unit, ePressureUnits.ePUNIT_PA);
                }
                catch { }

            }

        }
        /// <summary>
        /// Handles only string targets. A boxed double is used as is; any other value must be a
        /// boxed float. Range 0 selects class 0 and a width of the decimals plus two, so 101325 Pa
        /// in kPa is 101.325 formatted with "{0,5:F3}".
        /// </summary>
        public static void FormatPaToUnit(Object sender, ConvertEventArgs e, ePressureUnits unit)
        {
            if (e.DesiredType != typeof(string)) return;

            double pressure;

            if (e.Value is double)
                pressure = cPressureUnit.Convert((double)e.Value, ePressureUnits.ePUNIT_PA, unit);
            else
                pressure = cPressureUnit.Convert((float)e.Value, ePressureUnits.ePUNIT_PA, unit);

            e.Value = cPressureUnit.GetPressureString(pressure, unit, 0, false);
        }
        /// <summary>
        /// Turns a typed percentage into a fraction, so "25" becomes 0.25. A failed parse leaves
        /// the text in e.Value.
        /// </summary>
        public static void ParseValueToPercentage(Object sender, ConvertEventArgs e)
        {
            if (e.DesiredType == typeof(double))
            {
                try
                {
                    e.Value = double.Parse(e.Value.ToString());
                    e.Value = (double)((double)e.Value / 100.0);
                }
                catch { }
            }

            if (e.DesiredType == typeof(float))
            {
                try
                {
                    e.Value = float.Parse(e.Value.ToString());
                    e.Value = (float)((float)e.Value / 100.0);
                }
                catch { }

            }

        }
        /// <summary>
        /// Reverses the parse handler with three decimals, so 0.25 shows as "25.000". e.Value must
        /// be a boxed float.
        /// </summary>
        public static void FormatPercentageToValue(Object sender, ConvertEventArgs e)
        {
            if (e.DesiredType != typeof(string)) return;

            e.Value = ((float)e.Value * 100.0).ToString("0.000");
        }

        /// <summary>
        /// Accepts "0x"-prefixed hex or plain decimal, and keeps only values from 1 to 127: "0x20"
        /// and "32" both give 32. A number outside that range, such as "200" or "0x00", is replaced
        /// by defaultAddress and still shows the error box. Text that does not parse stays as it is
        /// and also shows the error box.
        /// </summary>
        public static void ParseI2Address(Object sender, ConvertEventArgs e, byte defaultAddress)
        {
            string strValue = (string)e.Value;
            byte value = 0;
            bool valid = false;

            if (strValue != null)
                if (strValue.StartsWith("0x") || strValue.StartsWith("0X"))
                {
                    if (Byte.TryParse(strValue.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out value))
                    {
                        if (value > 0 && value <= 127)
                        {
                            e.Value = value;
                            valid = true;
                        }
                        else
                            e.Value = defaultAddress;
                    }

                }
            // Runs for every input. A "0x" string never parses as decimal here, so this step
            // cannot undo a hex result.
            if (Byte.TryParse(strValue, out value))
            {
                if (value > 0 && value <= 127)
                {
                    e.Value = value;
                    valid = true;
                }
                else e.Value = defaultAddress;
            }
            if (!valid)
                MessageBox.Show("Valor inválido!\n Valores permitidos 0x01 a 0x7F", "Valor Inválido", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// Writes two uppercase hex digits after "0x", so 32 shows as "0x20". Other target types
        /// are left untouched.
        /// </summary>
        public static void FormaI2CAddress(Object sender, ConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                e.Value = "0x" + ((Byte)e.Value).ToString("X2");
            }
        }
    }
}
