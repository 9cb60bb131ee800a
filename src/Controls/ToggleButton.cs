/*
 * A content view whose tap inverts Checked. Checked binds two-way, so each flip reaches the bound
 * source. Animate is only stored here and is not read by this class.
 */
using Xamarin.Forms;

namespace GarroVia.Core.Controls
{
    /// <summary>
    /// A view that flips Checked on each tap.
    /// </summary>
    public class ToggleButton : ContentView
    {
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(ToggleButton), false, BindingMode.TwoWay);

        public static readonly BindableProperty AnimateProperty =
            BindableProperty.Create(nameof(Animate), typeof(bool), typeof(ToggleButton), false);

        /// <summary>
        /// The tap sets Checked through SetValue, so two-way bindings and change notifications see
        /// every flip.
        /// </summary>
        public ToggleButton() => GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Checked = !Checked) });

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        public bool Animate
        {
            get => (bool)GetValue(AnimateProperty);
            set => SetValue(AnimateProperty, value);
        }
    }
}
