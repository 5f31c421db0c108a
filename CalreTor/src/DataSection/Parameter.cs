/*
 * Holds one parameter row: name, value, limits and unit as text, plus index, recipe number, byte
 * count, sign, scaling, value type, visibility and colours. Every setter stores the value and then
 * calls OnPropertyChanged with a literal equal to the property name, even when the value has not
 * changed. Writing a backing field directly skips that notification.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace CalreTor.DataSection
{
    class Parameter : Notifier {

        private ushort _nRecipe;


        private byte _idx;
        private string _NameVariable;
        private bool _Signed;
        /// <summary>
        /// Value, Max and Min are plain strings; nothing in this class parses them or checks Value
        /// against the limits.
        /// </summary>
        private string _Value;

        /// <summary>
        /// Stored as given; no check here ties NumBytes to Signed, NScaling or Value.
        /// </summary>
        private byte _NumBytes;
        private Visibility _Visu;
        private string _Max;
        private string _Min;
        /// <summary>
        /// Brushes are held by reference, so changing the colour of an assigned brush does not go
        /// through the setter and raises no notification from this class.
        /// </summary>
        private SolidColorBrush _backColor;
        private SolidColorBrush _foreColor;
        private string _Unit;
        private double _NScaling;
        private byte _ValueType;

        public ushort nRecipe
        {
            get { return _nRecipe; }
            set { _nRecipe = value; OnPropertyChanged("nRecipe"); }
        }

        /// <summary>
        /// The backing field is _idx, but the notified literal is "nIdx", the property name, which
        /// is what listeners match.
        /// </summary>
        public byte nIdx
        {
            get { return _idx; }
            set { _idx = value; OnPropertyChanged("nIdx"); }
        }

        public double NScaling
        {
            get { return _NScaling; }
            set { _NScaling = value; OnPropertyChanged("NScaling"); }
        }
        public string Name
            {
                get { return _NameVariable; }
                set { _NameVariable = value; OnPropertyChanged("Name"); }
            }

            public bool Signed {
                get { return _Signed; }
                set { _Signed = value; OnPropertyChanged("Signed"); }
            }
            public string Value
            {
                get { return _Value; }
                set { _Value = value; OnPropertyChanged("Value"); }
            }

            public byte NumBytes
            {
                get { return _NumBytes; }
                set { _NumBytes = value; OnPropertyChanged("NumBytes"); }
            }
            /// <summary>
            /// Defaults to Visibility.Visible, the enum's zero value, until set.
            /// </summary>
            public Visibility Visu
            {
                get { return _Visu; }
                set { _Visu = value; OnPropertyChanged("Visu"); }
            }
            public string Max
            {
                get { return _Max; }
                set { _Max = value; OnPropertyChanged("Max"); }
            }
            public string Min
            {
                get { return _Min; }
                set { _Min = value; OnPropertyChanged("Min"); }
            }
            public SolidColorBrush backColor
            {
                get { return _backColor; }
                set { _backColor = value; OnPropertyChanged("backColor"); }
            }
            public SolidColorBrush foreColor
            {
                get { return _foreColor; }
                set { _foreColor = value; OnPropertyChanged("foreColor"); }
            }
            public string Unit
            {
                get { return _Unit; }
                set { _Unit = value; OnPropertyChanged("Unit"); }
            }

            public byte ValueType
            {
                get { return _ValueType; }
                set { _ValueType = value; OnPropertyChanged("ValueType"); }
            }
        }
}
