/*
 * Attached Boolean property that freezes the Freezable it is set on as soon as its value becomes
 * true, whether set in code or markup.
 */
using System;
using System.Windows;


namespace WelraTra.WpfHelper
{
    class FreezeHelper
    {
        public static readonly DependencyProperty FreezeProperty =
            DependencyProperty.RegisterAttached("Freeze", typeof(bool), typeof(FreezeHelper),
                new PropertyMetadata(false, (d, e) =>
                {
                    var freezable = d as Freezable;
                    // Non-Freezable targets and false are ignored, and setting false later does
                    // not unfreeze; CanFreeze is checked because Freeze throws on objects that
                    // cannot be frozen.
                    if (freezable != null && true.Equals(e.NewValue))
                        if (freezable.CanFreeze)
                            freezable.Freeze();
                }));

        public static void SetFreeze(DependencyObject d, bool value)
        {
            d.SetValue(FreezeProperty, value);
        }

        public static bool GetFreeze(DependencyObject d)
        {
            return (bool)d.GetValue(FreezeProperty);
        }
    }
}
