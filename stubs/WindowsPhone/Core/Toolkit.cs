// Stand-in for the Windows Phone Toolkit's page transitions (Microsoft.Phone.Controls.TransitionFrame, TransitionService, NavigationIn/OutTransition, SlideTransition): a plain frame; transitions are kept as values and never animated.
using System;
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public class TransitionFrame : PhoneApplicationFrame
    {
        public TransitionFrame() { }
    }

    /// <summary>
    /// Has no GetTransition method, unlike the Toolkit, where each transition element builds the
    /// ITransition that animates a page.
    /// </summary>
    public abstract class TransitionElement : DependencyObject { }

    public enum SlideTransitionMode
    {
        SlideUpFadeIn = 0, SlideUpFadeOut = 1, SlideDownFadeIn = 2, SlideDownFadeOut = 3,
        SlideLeftFadeIn = 4, SlideLeftFadeOut = 5, SlideRightFadeIn = 6, SlideRightFadeOut = 7
    }

    public class SlideTransition : TransitionElement
    {
        public SlideTransitionMode Mode { get; set; }
    }

    public class NavigationTransition : DependencyObject
    {
        public TransitionElement Backward { get; set; }
        public TransitionElement Forward { get; set; }
    }

    public class NavigationInTransition : NavigationTransition { }
    public class NavigationOutTransition : NavigationTransition { }

    public static class TransitionService
    {
        public static readonly DependencyProperty NavigationInTransitionProperty = DependencyProperty.RegisterAttached("NavigationInTransition", typeof(NavigationInTransition), typeof(TransitionService), new PropertyMetadata(null));
        public static readonly DependencyProperty NavigationOutTransitionProperty = DependencyProperty.RegisterAttached("NavigationOutTransition", typeof(NavigationOutTransition), typeof(TransitionService), new PropertyMetadata(null));

        public static NavigationInTransition GetNavigationInTransition(UIElement element) { return (NavigationInTransition)element.GetValue(NavigationInTransitionProperty); }
        public static void SetNavigationInTransition(UIElement element, NavigationInTransition value) { element.SetValue(NavigationInTransitionProperty, value); }
        public static NavigationOutTransition GetNavigationOutTransition(UIElement element) { return (NavigationOutTransition)element.GetValue(NavigationOutTransitionProperty); }
        public static void SetNavigationOutTransition(UIElement element, NavigationOutTransition value) { element.SetValue(NavigationOutTransitionProperty, value); }
    }
}
