using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using BranelorWpfTools;

namespace CyriVan.BlinkingLedControl
{
    /// <summary>
    /// Interaction logic for BlinkingLedCtrl.xaml
    /// </summary>
    public partial class BlinkingLedCtrl : UserControl
    {
        /// <summary>
        /// Any int is accepted because LedColorScheme wraps it into range, so -1 selects the last
        /// scheme. It is read only when the control loads.
        /// </summary>
        public static readonly DependencyProperty ColorSchemeIndexProperty = DependencyProperty.Register("ColorSchemeIndex", typeof(int), typeof(BlinkingLedCtrl), new PropertyMetadata(0));
        public int ColorSchemeIndex
        {
            get { return (int)GetValue(ColorSchemeIndexProperty); }
            set { SetValue(ColorSchemeIndexProperty, value); }
        }

        /// <summary>
        /// Used for both height and width when the control loads, so later changes do not resize
        /// the ellipse.
        /// </summary>
        public static readonly DependencyProperty LedSizePixelsProperty = DependencyProperty.Register("LedSizePixels", typeof(int), typeof(BlinkingLedCtrl), new PropertyMetadata(24));
        public int LedSizePixels
        {
            get { return (int)GetValue(LedSizePixelsProperty); }
            set { SetValue(LedSizePixelsProperty, value); }
        }

        private LedColorScheme colorScheme;
        private EventTrigger et;                // Defines event to set off animation
        private Storyboard sb;                  // Defines animation

        public BlinkingLedCtrl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Raise a dummy event on the LED ellipse that'll be caught by the event trigger.
        /// </summary>
        public void RaiseLedAlarmEvent()
        {
            // No trigger listens for this event until blink_load has run, so raising it earlier
            // starts no animation.
            AlarmEvent.RaiseAlarmEvent(LedEllipse);
        }

        /// <summary>
        /// Initialize LED color and create animation on the control load event.
        /// </summary>
        /// <remarks>
        /// This method was originally inside the constructor but that can throw an
        /// unhandled exception when the enclosing control is constructed inside a
        /// Window element in XAML.
        /// </remarks>
        private void blink_load(object sender, RoutedEventArgs e)
        {
            // Read here rather than in the constructor because property values set in XAML are
            // applied after construction. In the constructor the index would still be the default
            // 0.
            colorScheme = new LedColorScheme(this.ColorSchemeIndex);

            // Order matters. The animations index GradientStops[0] and [1] of the brush built in
            // CreateLed, and CreateAnimation adds its action to the trigger that CreateTrigger
            // creates.
            CreateLed();
            CreateTrigger();
            CreateAnimation();
        }

        /// <summary>
        /// Build the LED.
        /// </summary>
        private void CreateLed()
        {
            // Stop 0 holds the base color and stop 1 the Led20 color. The animation property paths
            // rely on these indices, so keep the order.
            RadialGradientBrush rgb = new RadialGradientBrush();

            // Set initial gradient colors from color scheme
            rgb.GradientStops.Add(new GradientStop(colorScheme.LedBaseColor, 0));
            rgb.GradientStops.Add(new GradientStop(colorScheme.Led20Color, 1));

            LedEllipse.Fill = rgb;

            LedEllipse.Height = LedSizePixels;
            LedEllipse.Width = LedSizePixels;
        }

        /// <summary>
        /// Create event trigger and attach to Ellipse.
        /// </summary>
        private void CreateTrigger()
        {
            et = new EventTrigger();
            et.RoutedEvent = AlarmEvent.AlarmRoutedEvent;
            // Must match the x:Name of the ellipse in the XAML. The storyboard target names in
            // CreateAnimation use the same name.
            et.SourceName = "LedEllipse";

            this.Triggers.Add(et);
        }

        /// <summary>
        /// Build animation that shows alarm. Attach to EventTrigger that is activated on the Alarm event.
        /// </summary>
        private void CreateAnimation()
        {
            sb = new Storyboard();
            sb.Name = "LedBlink";
            BeginStoryboard bsb = new BeginStoryboard();
            bsb.Storyboard = sb;
            // The animations are added to sb after it is attached. It does not start until the
            // first alarm event, and each further event starts it again.
            et.Actions.Add(bsb);

            CreateGradient1Animation("LedEllipse");
            CreateGradient2Animation("LedEllipse");
        }

        /// <summary>
        /// Gradient 1 is the highlight effect on the LED. This builds a color animation for
        /// gradient 1 on the ellipse.
        /// </summary>
        private void CreateGradient1Animation(string targetName)
        {
            ColorAnimationUsingKeyFrames cakf1 = new ColorAnimationUsingKeyFrames();
            Storyboard.SetTargetName(cakf1, targetName);
            // Stop 1 rises from Led20 to Led70 in 0.1 s, then fades back by 1.5 s. One blink is a
            // 0.1 s rise followed by a 1.4 s fade.
            Storyboard.SetTargetProperty(cakf1, new PropertyPath("(Shape.Fill).(GradientBrush.GradientStops)[1].(GradientStop.Color)"));

            EasingColorKeyFrame clrtAlarmStart = new EasingColorKeyFrame();
            // Starts at the resting color set in CreateLed, so the blink begins without a jump.
            clrtAlarmStart.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0));
            clrtAlarmStart.Value = colorScheme.Led20Color;

            EasingColorKeyFrame clrtAlarmOn = new EasingColorKeyFrame();
            clrtAlarmOn.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1));
            clrtAlarmOn.Value = colorScheme.Led70Color;

            EasingColorKeyFrame clrtAlarmFade = new EasingColorKeyFrame();
            clrtAlarmFade.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.5));
            clrtAlarmFade.Value = colorScheme.Led20Color;

            cakf1.KeyFrames.Add(clrtAlarmStart);
            cakf1.KeyFrames.Add(clrtAlarmOn);
            cakf1.KeyFrames.Add(clrtAlarmFade);

            sb.Children.Add(cakf1);
        }

        /// <summary>
        /// Gradient 2 is the main color effect on the LED. This builds a color animation for
        /// gradient 2 on the ellipse.
        /// </summary>
        /// <remarks>
        /// Originally the main ellipse was on top and the shadow (fill only) was behind it, but
        /// that seemed to have unexpected results when the dropshadow of the ellipse overlapped
        /// the rectangle behind the LED.
        /// </remarks>
        private void CreateGradient2Animation(string targetName)
        {
            ColorAnimationUsingKeyFrames cakf2 = new ColorAnimationUsingKeyFrames();
            Storyboard.SetTargetName(cakf2, targetName);
            // Stop 0 runs base, then light at 0.1 s, then base at 1.5 s, on the same key times as
            // stop 1, so both stops peak together.
            Storyboard.SetTargetProperty(cakf2, new PropertyPath("(Shape.Fill).(GradientBrush.GradientStops)[0].(GradientStop.Color)"));

            EasingColorKeyFrame ecktStart = new EasingColorKeyFrame();
            ecktStart.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0));
            ecktStart.Value = colorScheme.LedBaseColor;

            EasingColorKeyFrame ecktLight = new EasingColorKeyFrame();
            ecktLight.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1));
            ecktLight.Value = colorScheme.LedLightColor;

            EasingColorKeyFrame ecktFade = new EasingColorKeyFrame();
            ecktFade.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.5));
            ecktFade.Value = colorScheme.LedBaseColor;

            cakf2.KeyFrames.Add(ecktStart);
            cakf2.KeyFrames.Add(ecktLight);
            cakf2.KeyFrames.Add(ecktFade);

            sb.Children.Add(cakf2);
        }
    }
}
