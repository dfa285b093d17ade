/*
 * Holds named settings of three kinds (integer, floating point and string), each with a current
 * value, a default stored as text, and either a Min/Max pair or a list of allowed choices. The
 * base class links a setting to an optional TextBox and ComboBox. The click and selection handlers
 * pass what the user entered to UpdateValue with updateControl false, while UpdateControl, and
 * UpdateValue with updateControl true, write the value back into the controls. Every UpdateValue
 * and UpdateControl call goes through Application.Current.Dispatcher.Invoke, so a running WPF
 * application is needed even when no control is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfHairStudio
{
    /// <summary>
    /// Parameter class that can be encoded to xml and read from file as well as user interface elements 
    /// can be built automatically to view them in app
    /// </summary>
    public abstract class AppParameter
    {
        /// <summary>
        /// Name of the setting; DocumentParameter creates its settings with keys such as "X" and
        /// "Font Size" and reads them back by the same text.
        /// </summary>
        public string Key;


        //Values stored
        public List<string> PossibleValues;
        /// <summary>
        /// Position of the current choice in PossibleValues, or -1 for a range, when nothing is
        /// chosen, or when the default is not listed, since List.IndexOf returns -1 for a missing
        /// entry. UpdateValue never changes it; Cb_SelectionChanged, the list constructors and
        /// DocumentParameter.FontFamily do.
        /// </summary>
        public int indexNoOfPossibleValues;
        /// <summary>
        /// Kept in the same text form as PossibleValues so that IndexOf can find it, e.g. a double
        /// default of 8 with format "#.00" is stored as "8.00".
        /// </summary>
        public string DefaultValue;

        public TextBox tbValue;
        public ComboBox cbSelection;
        /// <summary>
        /// ToStringValue gives the current value as text; UpdateValue parses text into the value
        /// and, when updateControl is true, shows it in the attached control.
        /// </summary>
        public abstract string ToStringValue();
        public abstract void UpdateValue(string Value, bool updateControl = true);

        /// <summary>
        /// True for the Min/Max constructors; AppParameterInt uses it to choose the text box over
        /// the ComboBox.
        /// </summary>
        public bool isRange = false;

        public string ParameterType = "String";


        public AppParameter(string Key, bool isRange, string ParameterType)
        {
            this.Key = Key;
            this.isRange = isRange;
            this.ParameterType = ParameterType;

            // PossibleValues starts empty and the index at -1; subclass constructors then add
            // either the Min/Max pair or the choice list.
            PossibleValues = new List<string>();
            indexNoOfPossibleValues = -1;
        }

        /// <summary>
        /// Applies the text box contents; updateControl is false because the text already came from
        /// that box.
        /// </summary>
        public void Bt_Click(object sender, RoutedEventArgs e)
        {

            if (tbValue != null)
                UpdateValue(tbValue.Text, false);

        }

        /// <summary>
        /// Only the control is reset, not Value; the text box is used when both controls exist.
        /// </summary>
        public void BtDefault_Click(object sender, RoutedEventArgs e)
        {

            if (tbValue != null)
                tbValue.Text = DefaultValue;
            else if (cbSelection != null)
            {
                // IndexOf gives -1 when the default is not among the choices, which leaves the
                // ComboBox with no selection.
                cbSelection.SelectedIndex = PossibleValues.IndexOf(DefaultValue);
            }

        }

        public void Cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores settings without choices and events with nothing newly selected, such as
            // when UpdateControl detaches the items or an index of -1 is set.
            if (PossibleValues.Count == 0 || e.AddedItems.Count == 0)
                return;
            indexNoOfPossibleValues = PossibleValues.IndexOf(e.AddedItems[0] as string);
            // updateControl is false, so the value is not pushed back into the ComboBox that
            // raised this event.
            UpdateValue(e.AddedItems[0] as string, false);
        }

        public void UpdateControl()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
           {
               if (tbValue != null)
                   tbValue.Text = ToStringValue();
               if (cbSelection != null)
               {
                   // ItemsSource is detached before Items.Clear because WPF does not allow
                   // changing Items while an ItemsSource is set; binding to PossibleValues again
                   // then shows the current list.
                   cbSelection.ItemsSource = null;
                   cbSelection.Items.Clear();

                   cbSelection.ItemsSource = PossibleValues;

                   var st = ToStringValue();
                   var index = PossibleValues.IndexOf(st);

                   // Selects the entry that matches the current value, e.g. choices "1","2","4"
                   // with Value 2 give index 1; setting it only when it differs avoids raising
                   // SelectionChanged again.
                   if (cbSelection.SelectedIndex != index)
                       cbSelection.SelectedIndex = index;
               }
           }));
        }
    }

    public class AppParameterInt : AppParameter
    {
        public int Value { get; set; }

        /// <summary>
        /// Range form: PossibleValues becomes Min then Max, e.g. ("X", 0, 0, 10000) stores "0" and
        /// "10000", and the index stays -1.
        /// </summary>
        public AppParameterInt(string Key, int defaultValue, int Min, int Max) : base(Key, true, "Integer")
        {
            Value = defaultValue;
            this.DefaultValue = defaultValue.ToString();
            this.PossibleValues.Add(Min.ToString());
            this.PossibleValues.Add(Max.ToString());
        }
        /// <summary>
        /// List form: each choice is stored as text, and the index points at the default, or is -1
        /// if the default is not listed.
        /// </summary>
        public AppParameterInt(string Key, int defaultValue, int[] possibleValues) : base(Key, false, "Integer")
        {
            Value = defaultValue;
            this.DefaultValue = defaultValue.ToString();
            for (int i = 0; i < possibleValues.Length; i++)
                this.PossibleValues.Add(possibleValues[i].ToString());
            indexNoOfPossibleValues = PossibleValues.IndexOf(DefaultValue);
        }

        public override string ToStringValue()
        {
            return Value.ToString();
        }

        /// <summary>
        /// When parsing fails, a message is shown and Value keeps its old number; the control step
        /// below still runs with the given text.
        /// </summary>
        public override void UpdateValue(string value, bool updateControl = true)
        {
            int n;
            if (int.TryParse(value, out n))
            {
                this.Value = n;
            }
            else
            {
                MessageBox.Show("Please enter integer value");
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (updateControl)
                {
                    // A range holds Min and Max in PossibleValues but is edited through the text
                    // box.
                    if (!isRange && PossibleValues != null && PossibleValues.Count > 0)
                    {
                        if (cbSelection != null)
                            cbSelection.SelectedIndex = PossibleValues.IndexOf(value);
                    }
                    else
                    {
                        if (tbValue != null)
                            tbValue.Text = value;
                    }
                }
            }));

        }
    }


    /// <summary>
    /// All text forms of this setting use one format string, so ToStringValue, DefaultValue and the
    /// choices compare equal as text.
    /// </summary>
    public class AppParameterDouble : AppParameter
    {
        public double Value { get; set; }
        string format;

        /// <summary>
        /// With the default "#.00", values below one lose their leading digit: 0 becomes ".00" and
        /// 0.5 becomes ".50", while the list constructor's "0.00" gives "0.50".
        /// </summary>
        public AppParameterDouble(string Key, double defaultValue, double Min, double Max, string format = "#.00") : base(Key, true, "FloatingPoint")
        {
            Value = defaultValue;
            this.format = format;
            this.DefaultValue = defaultValue.ToString(format);
            this.PossibleValues.Add(Min.ToString(format));
            this.PossibleValues.Add(Max.ToString(format));
        }
        public AppParameterDouble(string Key, double defaultValue, double[] possibleValues, string format = "0.00") : base(Key, false, "FloatingPoint")
        {
            Value = defaultValue;
            this.format = format;
            this.DefaultValue = defaultValue.ToString(format);
            for (int i = 0; i < possibleValues.Length; i++)
                this.PossibleValues.Add(possibleValues[i].ToString(format));
            indexNoOfPossibleValues = PossibleValues.IndexOf(DefaultValue);
        }

        public override string ToStringValue()
        {
            return Value.ToString(format);
        }

        public override void UpdateValue(string value, bool updateControl = true)
        {
            double n;
            if (double.TryParse(value, out n))
            {
                this.Value = n;
            }
            else
                MessageBox.Show("[Info :] Please input decimal value");

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (updateControl)
                {
                    // The ComboBox is used only for a list of more than two entries; a Min/Max
                    // pair, or a list of two or fewer, goes to the text box.
                    if (PossibleValues != null && PossibleValues.Count > 2)
                    {
                        if (cbSelection != null)
                            cbSelection.SelectedIndex = PossibleValues.IndexOf(value);
                    }
                    else
                    {
                        if (tbValue != null)
                            tbValue.Text = value;
                    }
                }
            }));

        }
    }

    /// <summary>
    /// A null choice array is treated as empty, which makes the setting free text, edited through
    /// the text box.
    /// </summary>
    public class AppParameterString : AppParameter
    {
        public string Value { get; set; }

        public AppParameterString(string Key, string defaultValue, string[] possibleValues) : base(Key, false, "String")
        {
            Value = defaultValue;
            this.DefaultValue = defaultValue;
            if (possibleValues == null)
                possibleValues = new string[0];

            for (int i = 0; i < possibleValues.Length; i++)
                this.PossibleValues.Add(possibleValues[i]);
            indexNoOfPossibleValues = PossibleValues.IndexOf(DefaultValue);
        }

        public override string ToStringValue()
        {
            return Value;
        }

        /// <summary>
        /// Any text is accepted as it is; there is no parsing step.
        /// </summary>
        public override void UpdateValue(string value, bool updateControl = true)
        {
            this.Value = value;


            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (updateControl)
                {

                    if (PossibleValues != null && PossibleValues.Count > 0)
                    {
                        if (cbSelection != null)
                            cbSelection.SelectedIndex = PossibleValues.IndexOf(value);
                    }
                    else
                    {
                        if (tbValue != null)
                            tbValue.Text = value;
                    }
                }
            }));
        }

    }
}
