/*
 * Attaches a decimal to TextBlocks and sets their Foreground to a brush picked by the value's
 * sign. Each TextBlock's value is kept in a weak table, so a system theme change can re-apply the
 * brushes through ThemeChanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Data;
using HandyControl.Themes;

namespace Velvelio.Windows.Attached;

public class DecimalSign
{
    public static readonly DependencyProperty NumberProperty;
    /// <summary>
    /// Weak keys let TextBlocks be garbage-collected without being removed here. The boxed decimal
    /// values are read back in ThemeChanged.
    /// </summary>
    private static readonly ConditionalWeakTable<TextBlock, object> decimalValues;

    static DecimalSign()
    {
        NumberProperty = DependencyProperty.RegisterAttached("Number", typeof(decimal), typeof(DecimalSign), new PropertyMetadata(decimal.Zero, OnNumberChange));

        decimalValues = new ConditionalWeakTable<TextBlock, object>();

        // Subscribed once, because the static constructor runs a single time before the class is
        // first used.
        ThemeManager.Current.SystemThemeChanged += OnSystemThemeChanged;
    }

    private static void OnSystemThemeChanged(object sender, FunctionEventArgs<ThemeManager.SystemTheme> e)
    {
        ThemeChanged();
    }

    /// <summary>
    /// Yields -1, 0 or 1; for example, -2.5 gives -1.
    /// </summary>
    public static int GetSign(DependencyObject obj) => Math.Sign(GetNumber(obj));

    public static decimal GetNumber(DependencyObject obj)
    {
        return (decimal)obj.GetValue(NumberProperty);
    }

    public static void SetNumber(DependencyObject obj, decimal value)
    {
        obj.SetValue(NumberProperty, value);
    }

    static void OnNumberChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Throws InvalidCastException if the property is set on anything other than a TextBlock.
        TextBlock textBlock = (TextBlock)d;

        if (e.NewValue is null)
        {
            decimalValues.Remove(textBlock);
            return;
        }

        decimal number = Convert.ToDecimal(e.NewValue);
        decimalValues.AddOrUpdate(textBlock, number);
        UpdateColor(textBlock, number);
    }

    static void UpdateColor(TextBlock textBlock, decimal number)
    {
        // Zero counts as positive.
        string resourceKey = number >= 0 ? "VelvelioDecimalNumberPositiveBrush" : "VelvelioDecimalNumberNegativeBrush";
        // FindResource throws if the key resolves neither up the element tree nor in application
        // resources.
        textBlock.Foreground = (System.Windows.Media.Brush)textBlock.FindResource(resourceKey);
    }

    public static void ThemeChanged()
    {
        foreach (KeyValuePair<TextBlock, object> item in decimalValues)
            UpdateColor(item.Key, (decimal)item.Value);
    }
}
