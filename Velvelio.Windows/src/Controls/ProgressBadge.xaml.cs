/*
 * A WPF badge that shows a fraction as a progress bar plus a check icon, coloured by a palette.
 * Changes to Value snap the fraction to eighths and set the bar to the unfilled remainder. Changes
 * to Palette swap three brushes taken from this control's own resource dictionary.
 */
using HandyControl.Controls;
using Velvelio.App.ViewModels.Entities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls
{
    public partial class ProgressBadge : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value),
            typeof(double),
            typeof(ProgressBadge),
            new PropertyMetadata(0.0, OnValueChanged));

        public static readonly DependencyProperty PaletteProperty = DependencyProperty.Register(
            nameof(Palette),
            typeof(ProgressBadgePalette),
            typeof(ProgressBadge),
            new PropertyMetadata(ProgressBadgePalette.Deposits, OnPaletteChanged));

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public ProgressBadgePalette Palette
        {
            get => (ProgressBadgePalette)GetValue(PaletteProperty);
            set => SetValue(PaletteProperty, value);
        }

        public ProgressBadge()
        {
            InitializeComponent();
            // WPF does not call OnValueChanged for the 0.0 default, so the initial display is set
            // here directly.
            SetProgressValue(0);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var progressBadge = (ProgressBadge)d;
            if (e.NewValue is not IConvertible v)
            {
                progressBadge.progressBar.Visibility = Visibility.Hidden;
                progressBadge.checkIcon.Visibility = Visibility.Hidden;
                return;
            }

            var value = v.ToDouble(null);
            progressBadge.SetProgressValue(value);
        }

        private static void OnPaletteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var progressBadge = (ProgressBadge)d;
            if (e.NewValue is not ProgressBadgePalette palette)
                throw new System.ArgumentException($"{nameof(ProgressBadgePalette)} must be a valid value.");
            
            progressBadge.SetPalette(palette);
        }

        private void SetProgressValue(double value)
        {
            const double step = 8.0;
            // Values above one half round down and the rest round up. For example, 0.9 gives
            // floor(7.2)/8 = 0.875, 0.3 gives ceil(2.4)/8 = 0.375, and 0.01 gives 0.125, so any
            // small progress still shows.
            value = value > 0.5 ? System.Math.Floor(value * step) / step : System.Math.Ceiling(value * step) / step;
            // The bar shows the remaining part, so 0.375 sets it to 0.625.
            progressBar.Value = 1 - value;
            progressBar.Visibility = Visibility.Visible;
            // Because values above one half round down, only an input of exactly 1.0 shows the
            // check. An input of 0.99 gives 0.875, and 1.2 gives 1.125.
            checkIcon.Visibility = value == 1.0 ? Visibility.Visible : Visibility.Hidden;
        }

        private void SetPalette(ProgressBadgePalette palette)
        {
            var prefix = palette switch
            {
                ProgressBadgePalette.Deposits => "Deposits",
                ProgressBadgePalette.Debts => "Debts",
                ProgressBadgePalette.Cash => "Cash",
                _ => throw new System.ArgumentException($"{nameof(ProgressBadgePalette)} must be a valid value."),
            };

            // The lookup uses only this control's Resources, so each palette needs all three keys
            // there. A missing or non-brush entry yields null through the cast.
            progressBar.Foreground = Resources[$"{prefix}ForegroundBrush"] as System.Windows.Media.Brush;
            checkIcon.Foreground = Resources[$"{prefix}CheckIconBrush"] as System.Windows.Media.Brush;
            backgroundCircle.Fill = Resources[$"{prefix}OutlineBrush"] as System.Windows.Media.Brush;
        }
    }
}
