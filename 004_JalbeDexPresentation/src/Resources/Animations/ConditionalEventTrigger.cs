using System;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace JalbeDex.Presentation.Resources.Animations
{
    /// <summary>
    /// Триггер, который выполняет действия при возникновении указанного RoutedEvent на прикреплённом элементе.
    /// В отличие от стандартного EventTrigger, запуск происходит только если свойство Condition равно true.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Actions")]
    public class ConditionalEventTrigger : EventTriggerBase<DependencyObject>
    {
        /// <summary>
        /// Any routed event can be named here. The handler is attached once at OnAttached, so
        /// changing this later does not move the subscription.
        /// </summary>
        public static readonly DependencyProperty RoutedEventProperty =
            DependencyProperty.Register("RoutedEvent", typeof(RoutedEvent), typeof(ConditionalEventTrigger),
                new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true, so the trigger behaves like a plain EventTrigger until Condition is
        /// bound or set to false.
        /// </summary>
        public static readonly DependencyProperty ConditionProperty =
            DependencyProperty.Register("Condition", typeof(bool), typeof(ConditionalEventTrigger),
                new PropertyMetadata(true));

        public RoutedEvent RoutedEvent
        {
            get => (RoutedEvent)GetValue(RoutedEventProperty);
            set => SetValue(RoutedEventProperty, value);
        }

        public bool Condition
        {
            get => (bool)GetValue(ConditionProperty);
            set => SetValue(ConditionProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // AddHandler for routed events is called through FrameworkElement here, so any other
            // AssociatedObject is rejected.
            if (AssociatedObject is not FrameworkElement element)
                throw new InvalidOperationException("ConditionalEventTrigger может быть прикреплён только к FrameworkElement.");

            if (RoutedEvent != null)
            {
                element.AddHandler(RoutedEvent, new RoutedEventHandler(OnRoutedEvent));
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject is FrameworkElement element && RoutedEvent != null)
            {
                // Removal uses a new delegate for the same instance method, and routed-event
                // removal matches on that. RoutedEvent must still be the value it had when the
                // handler was attached.
                element.RemoveHandler(RoutedEvent, new RoutedEventHandler(OnRoutedEvent));
            }
            base.OnDetaching();
        }

        private void OnRoutedEvent(object sender, RoutedEventArgs args)
        {
            // Condition is read when the event fires, so a binding can switch the trigger on and
            // off without re-attaching.
            if (!Condition)
                return;

            OnEvent(args);
        }
        /// <summary>
        /// No name is reported to the base class, so it subscribes to nothing. Subscription is done
        /// through AddHandler above, not by name lookup.
        /// </summary>
        protected override string GetEventName() => string.Empty;
    }
}
