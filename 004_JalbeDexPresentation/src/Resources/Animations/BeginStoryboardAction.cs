using System;
using System.Windows;
using System.Windows.Media.Animation;
using Microsoft.Xaml.Behaviors;

namespace JalbeDex.Presentation.Resources.Animations
{
    /// <summary>
    /// Action, который запускает раскадровку (Storyboard) при срабатывании триггера.
    /// Позволяет указать имя элемента, к которому будет применена анимация (TargetName).
    /// </summary>
    public class BeginStoryboardAction : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty StoryboardProperty =
            DependencyProperty.Register("Storyboard", typeof(Storyboard), typeof(BeginStoryboardAction),
                new PropertyMetadata(null));

        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.Register("TargetName", typeof(string), typeof(BeginStoryboardAction),
                new PropertyMetadata(null));

        /// <summary>
        /// Раскадровка, которая будет запущена.
        /// </summary>
        public Storyboard Storyboard
        {
            get => (Storyboard)GetValue(StoryboardProperty);
            set => SetValue(StoryboardProperty, value);
        }

        /// <summary>
        /// Имя элемента внутри кнопки, к которому будет применена анимация.
        /// Если пусто — анимация применяется к самой кнопке.
        /// </summary>
        public string TargetName
        {
            get => (string)GetValue(TargetNameProperty);
            set => SetValue(TargetNameProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            if (Storyboard == null || AssociatedObject == null)
                return;

            var targetElement = AssociatedObject;

            // A name that cannot be found, or that resolves to something other than a
            // FrameworkElement, quietly falls back to the associated element.
            if (!string.IsNullOrWhiteSpace(TargetName))
            {
                var target = AssociatedObject.FindName(TargetName) as FrameworkElement;
                if (target != null)
                    targetElement = target;
            }

            // The second argument makes the storyboard controllable, so it can later be paused or
            // stopped against the same target element.
            Storyboard.Begin(targetElement, true);
        }
    }
}
