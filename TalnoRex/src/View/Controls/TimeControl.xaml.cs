/*
 * Edits a time of day in two two-digit text boxes, hours and minutes, and writes it to
 * MainModel.Instance.Settings.SyncTime after each digit or deletion. The key handlers mark every
 * key as handled and apply it themselves. Deletion and arrow keys go through shared helpers that
 * can move focus between the two boxes. Digits overwrite the digit at the caret and are capped so
 * hours stay within 00–23 and minutes within 00–59. Both boxes are filled from SyncTime on load,
 * and every edit keeps them at two characters, which the indexing into Text relies on. Mouse and
 * focus events ease the shared foreground brush between the hover and normal colours.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TalnoRex.ViewModel;
using JetBrains.Annotations;

namespace TalnoRex.View.Controls {
    public partial class TimeControl: INotifyPropertyChanged {
        /// <summary>
        /// Brush whose Color the highlight animation eases, exposed through ForegroundColorBrush.
        /// </summary>
        private SolidColorBrush _foregroundColorBrush;
        private Color _normalColor;

        public TimeControl() {
            InitializeComponent();
            // Registers the control under the name Self in its name scope so markup can refer to
            // it by that name.
            this.RegisterName("Self", this);

            // In the designer the constructor stops here, leaving the brush null and the colours
            // at their defaults.
            if( DesignerProperties.GetIsInDesignMode(this) )
                return;

            // Hover and normal colours both start as green, so highlighting shows no change until
            // one of them is set to something else.
            HoverColor = Colors.Green;
            _normalColor = Colors.Green;
            _foregroundColorBrush = new SolidColorBrush(Colors.Green);
        }

        /// <summary>
        /// Removes the highlight only when neither box has focus and the mouse is not over
        /// Container, so moving focus from hours to minutes keeps it lit.
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs e) {
            if( HoursTextBox.IsFocused != true && MinutesTextBox.IsFocused != true && Container.IsMouseOver != true )
                Highlight(false);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e) {
            Highlight(true);
        }

        /// <summary>
        /// While either box has focus the highlight stays after the mouse leaves; OnLostFocus
        /// removes it later.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e) {
            if( HoursTextBox.IsFocused != true && MinutesTextBox.IsFocused != true )
                Highlight(false);
        }

        /// <summary>
        /// Eases the brush's Color towards HoverColor or NormalColor over 0.2 with a sine ease-in.
        /// The brush is changed in place, so whatever uses ForegroundColorBrush follows the
        /// animation.
        /// </summary>
        private void Highlight(bool highlight) {
            Artefact.Animation.ArtefactAnimator.AddEase(ForegroundColorBrush, SolidColorBrush.ColorProperty, highlight ? HoverColor : NormalColor, 0.2, GetTransitionType());
        }

        private static Artefact.Animation.PercentHandler GetTransitionType() {
            return Artefact.Animation.AnimationTransitions.SineEaseIn;
        }

        public SolidColorBrush ForegroundColorBrush {
            get { return _foregroundColorBrush; }
            set {
                // Assigning the same brush raises no notification.
                if( Equals(value, _foregroundColorBrush) )
                    return;

                _foregroundColorBrush = value;
                OnPropertyChanged("ForegroundColorBrush");
            }
        }

        public Color HoverColor { get; set; }

        /// <summary>
        /// Setting the normal colour replaces the brush with a new one in that colour instead of
        /// animating, and the ForegroundColorBrush setter announces the swap.
        /// </summary>
        public Color NormalColor {
            get { return _normalColor; }
            set {
                _normalColor = value;
                ForegroundColorBrush = new SolidColorBrush(value);
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if( handler != null ) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Rebuilds the time from the clamped box contents as an HH:mm string and parses it.
        /// Because the format holds no date, ParseExact supplies the current date. For example,
        /// boxes "7" and "5" give "07:05".
        /// </summary>
        private void UpdateDatacontextValue() {
            var time = DateTime.ParseExact( GetPaddedString(GetHours())+":"+ GetPaddedString(GetMinutes()), "HH:mm", new CultureInfo("de-de"));


            MainModel.Instance.Settings.SyncTime = time;
        }

        /// <summary>
        /// Strips every non-digit, treats an empty result as 0 and clamps to 0–23, so "2x4" becomes
        /// 24 and then 23.
        /// </summary>
        private int GetHours() {
            string numbersOnly = Regex.Replace(HoursTextBox.Text, @"\D", "");

            int result = string.IsNullOrEmpty(numbersOnly)? 0: int.Parse(numbersOnly);

            return Math.Max(0, Math.Min(23, result));
        }

        /// <summary>
        /// Same steps as GetHours with a 0–59 range; for example, "75" gives 59.
        /// </summary>
        private int GetMinutes() {
            string numbersOnly = Regex.Replace(this.MinutesTextBox.Text, @"\D", "");
            int result = string.IsNullOrEmpty(numbersOnly)? 0: int.Parse(numbersOnly);

            return Math.Max(0, Math.Min(59, result));
        }

        /// <summary>
        /// Pads single digits with a leading zero to suit both the HH:mm parse and the
        /// two-character boxes: 5 gives "05", 12 gives "12".
        /// </summary>
        private static string GetPaddedString(int number) {
            return number >= 10 ? number.ToString(CultureInfo.InvariantCulture) : "0" + number;
        }

        /// <summary>
        /// Fills both boxes from the stored time, which establishes the two-character text the key
        /// handlers index into.
        /// </summary>
        private void TimeControl_OnLoaded(object sender, RoutedEventArgs e) {
            HoursTextBox.Text = GetPaddedString(MainModel.Instance.Settings.SyncTime.Hour);
            MinutesTextBox.Text = GetPaddedString(MainModel.Instance.Settings.SyncTime.Minute);
        }

        /// <summary>
        /// Tries deletion, then arrows, then digits; any other key is dropped because the event is
        /// already marked handled.
        /// </summary>
        private void HoursTextBox_OnKeyDown(object sender, KeyEventArgs e) {
            e.Handled = true;
            if( HandleDeletion(HoursTextBox, e.Key, null, MinutesTextBox) ) {
                UpdateDatacontextValue();
                return;
            }
            if( HandleNavigation(HoursTextBox, e.Key, null, MinutesTextBox) )
                return;
            int value = HandleKey(e.Key);
            if( value < 0 )
                return;

            // With the caret after the second digit, the digit and the same event are passed to
            // the minutes handler, so typing runs on from hours into minutes.
            if( HoursTextBox.CaretIndex == 2 ) {
                Keyboard.Focus(MinutesTextBox);
                MinutesTextBox.CaretIndex = 0;
                MinutesTextBox_OnPreviewKeyDown(sender, e);
                return;
            }
            var newIndex = HoursTextBox.CaretIndex;

            // At the first position, a 0, 1 or 2 replaces the first digit and keeps the second,
            // which is capped at 3 when the first becomes 2: "19" plus 2 gives "23". Digits 3 to 9
            // cannot start an hour, so they become "0" plus the digit and the caret skips to the
            // end: 7 gives "07" with the caret at 2.
            if( HoursTextBox.CaretIndex == 0 ) {
                if( value <= 2 ) {
                    var secondNumberMax = int.Parse(HoursTextBox.Text[1] + "");
                    secondNumberMax = value < 2? secondNumberMax: Math.Min(secondNumberMax, 3);
                    HoursTextBox.Text = value + "" + secondNumberMax;
                }
                else { // Main insert mode
                    HoursTextBox.Text = "0" + value;                    
                    newIndex++;
                }
            }
            else if( HoursTextBox.CaretIndex == 1 ) {
                // When the first digit is 2, the second is capped at 3, so "2" followed by 8 gives
                // "23".
                if( int.Parse(HoursTextBox.Text[0]+"")>1 )
                    value = Math.Min(3, value);

                HoursTextBox.Text = (HoursTextBox.Text[0] + "") + value;
            }
            // Moves the caret past the digit just written; with the extra increment in the insert
            // branch it lands at 2.
            newIndex++;
            HoursTextBox.CaretIndex = newIndex;

            UpdateDatacontextValue();
        }
            
        
        /// <summary>
        /// Mirrors the hours handler, with hours as the left neighbour and no right one; the hours
        /// handler also calls it to forward a digit typed past the hours.
        /// </summary>
        private void MinutesTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e) {
            e.Handled = true;
            if( HandleDeletion(MinutesTextBox, e.Key, HoursTextBox, null) ) {
                UpdateDatacontextValue();
                return;
            }
            if( HandleNavigation(MinutesTextBox, e.Key, HoursTextBox, null) )
                return;
            int value = HandleKey(e.Key);
            if( value < 0 )
                return;
                        
            var newIndex = MinutesTextBox.CaretIndex;
            // Digits 0–5 replace the first minute digit and keep the second. Digits 6–9 cannot
            // lead a minute value, so 8 gives "08" and the caret moves to 2. The second digit
            // takes any value.
            if( MinutesTextBox.CaretIndex == 0 ) {
                if( value < 6 )
                    MinutesTextBox.Text = value + "" + MinutesTextBox.Text[1];
                else { // Main insert mode
                    MinutesTextBox.Text = "0" + value;
                    newIndex++;
                }
            }
            else if( MinutesTextBox.CaretIndex == 1 ) {                                
                MinutesTextBox.Text = (MinutesTextBox.Text[0] + "") + value;
            }
            newIndex++ ;
            MinutesTextBox.CaretIndex = newIndex;
            
            UpdateDatacontextValue();
        }

        /// <summary>
        /// Deletion never shortens the text. It sets the digit to 0, so both boxes always keep two
        /// characters. Backspace at the start of minutes continues into the hours box's last digit.
        /// The recursive call passes no neighbours, so the focus jump happens only once. The
        /// settings are not updated here but by the key handlers.
        /// </summary>
        private bool HandleDeletion([NotNull] TextBox textBox, Key key, TextBox leftNeighbourBox = null, TextBox rightNeighbourBox = null) {
            if( key == Key.Back ) { // Backspace
                if( textBox.CaretIndex == 0 && leftNeighbourBox != null ) {
                    Keyboard.Focus(leftNeighbourBox);
                    leftNeighbourBox.CaretIndex = 2;
                    return HandleDeletion(leftNeighbourBox, key);
                }
                // With no left neighbour and the caret at 0, nothing changes, yet the method still
                // returns true, so the caller updates the settings.
                if( textBox.CaretIndex == 1 ) {
                    textBox.Text = "0" + textBox.Text[1];
                    textBox.CaretIndex = 0;
                }
                else if( textBox.CaretIndex == 2 ) {
                    textBox.Text = textBox.Text[0] + "0";
                    textBox.CaretIndex = 1;
                }
                return true;
            }
            if( key == Key.Delete ) {
                if( textBox.CaretIndex == 2 && rightNeighbourBox != null ) {
                    Keyboard.Focus(rightNeighbourBox);
                    rightNeighbourBox.CaretIndex = 0;
                    return HandleDeletion(rightNeighbourBox, key);
                }
                // Delete zeroes the digit right of the caret and steps past it: "45" with the
                // caret at 0 becomes "05" with the caret at 1.
                if( textBox.CaretIndex == 0 ) {
                    textBox.Text = "0" + textBox.Text[1];
                    textBox.CaretIndex = 1;
                }
                else if( textBox.CaretIndex == 1 ) {
                    textBox.Text = textBox.Text[0] + "0";
                    textBox.CaretIndex = 2;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Left and Right move the caret one step within the box and jump into the neighbour at the
        /// edges. Both return true so the caller stops there; other keys return false and fall
        /// through to digit handling.
        /// </summary>
        private bool HandleNavigation(TextBox textBox, Key key, TextBox leftNeighbourBox = null, TextBox rightNeighbourBox = null) {
            if( key == Key.Left ) {
                // After the jump this box's caret is still 0, so the decrement below does not
                // apply.
                if( textBox.CaretIndex == 0 && leftNeighbourBox != null ) {
                    Keyboard.Focus(leftNeighbourBox);
                    leftNeighbourBox.CaretIndex = 2;
                }
                if( textBox.CaretIndex == 1 || textBox.CaretIndex == 2 )
                    textBox.CaretIndex--;

                return true;
            }
            if( key == Key.Right ) {
                if( textBox.CaretIndex == 2 && rightNeighbourBox != null ) {
                    Keyboard.Focus(rightNeighbourBox);
                    rightNeighbourBox.CaretIndex = 0;
                }
                if( textBox.CaretIndex == 0 || textBox.CaretIndex == 1 )
                    textBox.CaretIndex++;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps top-row and numeric-keypad digits to 0–9 and any other key to -1, which the
        /// handlers treat as a key to ignore.
        /// </summary>
        private int HandleKey(Key key) {
            switch( key ) {
                case Key.D0:
                case Key.NumPad0:
                    return 0;
                case Key.D1:
                case Key.NumPad1:
                    return 1;
                case Key.D2:
                case Key.NumPad2:
                    return 2;
                case Key.D3:
                case Key.NumPad3:
                    return 3;
                case Key.D4:
                case Key.NumPad4:
                    return 4;
                case Key.D5:
                case Key.NumPad5:
                    return 5;
                case Key.D6:
                case Key.NumPad6:
                    return 6;
                case Key.D7:
                case Key.NumPad7:
                    return 7;
                case Key.D8:
                case Key.NumPad8:
                    return 8;
                case Key.D9:
                case Key.NumPad9:
                    return 9;
            }
            return -1;
        }
    }
}
