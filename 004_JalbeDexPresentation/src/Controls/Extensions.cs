/*
 * Declares WPF attached properties that XAML can set on elements. Most of them only store a value
 * and have no change callback. Four of them act when their value changes. IsNumericInputEnabled
 * adds or removes a NumericTextBoxBehavior on a TextBox. Focus moves keyboard focus to the element
 * through its dispatcher. TriggerAnimation plays a Storyboard with a repeat count limited to 1–10,
 * and ClipToCornerRadius keeps a Border's Clip geometry sized to the Border.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.Presentation.Resources.Behaviors;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace JalbeDex.Presentation.Controls;

/// <summary>
/// Never instantiated for its state: every member is static, and the type serves only as the owner
/// type passed to RegisterAttached.
/// </summary>
public class Extensions
{
    /// <summary>
    /// Defaults to null and has no change callback, so setting it just stores the string on the
    /// element.
    /// </summary>
    public static readonly DependencyProperty WatermarkProperty =
        DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(Extensions), new PropertyMetadata(null));

    public static void SetWatermark(UIElement element, string value)
    {
        element.SetValue(WatermarkProperty, value);
    }

    public static string GetWatermark(UIElement element)
    {
        return (string)element.GetValue(WatermarkProperty);
    }

    /// <summary>
    /// Defaults to false; storage only, nothing here reacts to it.
    /// </summary>
    public static readonly DependencyProperty IsPasswordProperty =
        DependencyProperty.RegisterAttached("IsPassword", typeof(bool), typeof(Extensions), new PropertyMetadata(false));

    public static void SetIsPassword(UIElement element, bool value)
    {
        element.SetValue(IsPasswordProperty, value);
    }

    public static bool GetIsPassword(UIElement element)
    {
        return (bool)element.GetValue(IsPasswordProperty);
    }

    /// <summary>
    /// Stores a bool that defaults to false and has no callback; FlagBoolean2 below is a second,
    /// independent slot of the same shape.
    /// </summary>
    public static readonly DependencyProperty FlagBooleanProperty =
        DependencyProperty.RegisterAttached("FlagBoolean", typeof(bool), typeof(Extensions), new PropertyMetadata(false));
    public static void SetFlagBoolean(UIElement element, bool value)
    {
        element.SetValue(FlagBooleanProperty, value);
    }
    public static bool GetFlagBoolean(UIElement element)
    {
        return (bool)element.GetValue(FlagBooleanProperty);
    }

    public static readonly DependencyProperty FlagBoolean2Property =
        DependencyProperty.RegisterAttached("FlagBoolean2", typeof(bool), typeof(Extensions), new PropertyMetadata(false));
    public static void SetFlagBoolean2(UIElement element, bool value)
    {
        element.SetValue(FlagBoolean2Property, value);
    }

    public static bool GetFlagBoolean2(UIElement element)
    {
        return (bool)element.GetValue(FlagBoolean2Property);
    }

    /// <summary>
    /// A second string slot, separate from Watermark, that also defaults to null and is storage
    /// only.
    /// </summary>
    public static readonly DependencyProperty AdditionalWatermarkProperty =
        DependencyProperty.RegisterAttached("AdditionalWatermark", typeof(string), typeof(Extensions), new PropertyMetadata(null));

    public static void SetAdditionalWatermark(UIElement element, string value)
    {
        element.SetValue(AdditionalWatermarkProperty, value);
    }

    public static string GetAdditionalWatermark(UIElement element)
    {
        return (string)element.GetValue(AdditionalWatermarkProperty);
    }

    /// <summary>
    /// Defaults to TabTypes.Workspace when the property is never set.
    /// </summary>
    public static readonly DependencyProperty TabTypeProperty =
        DependencyProperty.RegisterAttached("TabType", typeof(TabTypes), typeof(Extensions), new PropertyMetadata(TabTypes.Workspace));

    public static void SetTabType(UIElement element, TabTypes value)
    {
        element.SetValue(TabTypeProperty, value);
    }
    public static TabTypes GetTabType(UIElement element)
    {
        return (TabTypes)element.GetValue(TabTypeProperty);
    }

    /// <summary>
    /// Defaults to false and only stores the value.
    /// </summary>
    public static readonly DependencyProperty IsLoadingProperty =
        DependencyProperty.RegisterAttached("IsLoading", typeof(bool), typeof(Extensions), new PropertyMetadata(false));

    public static void SetIsLoading(UIElement element, bool value)
    {
        element.SetValue(IsLoadingProperty, value);
    }
    public static bool GetIsLoading(UIElement element)
    {
        return (bool)element.GetValue(IsLoadingProperty);
    }

    /// <summary>
    /// Unlike the other bool properties here, this one defaults to true, so elements that never set
    /// it read back true.
    /// </summary>
    public static readonly DependencyProperty IsTextVisibleProperty =
    DependencyProperty.RegisterAttached("IsTextVisible", typeof(bool), typeof(Extensions), new PropertyMetadata(true));

    public static void SetIsTextVisible(UIElement element, bool value)
    {
        element.SetValue(IsTextVisibleProperty, value);
    }

    public static bool GetIsTextVisible(UIElement element)
    {
        return (bool)element.GetValue(IsTextVisibleProperty);
    }

    /// <summary>
    /// Height and width both default to 0.0 and are stored as plain doubles with no range check or
    /// callback.
    /// </summary>
    public static readonly DependencyProperty DrawingGroupHeightProperty =
        DependencyProperty.RegisterAttached("DrawingGroupHeight", typeof(double), typeof(Extensions), new PropertyMetadata(0.0));

    public static void SetDrawingGroupHeight(UIElement element, double value)
    {
        element.SetValue(DrawingGroupHeightProperty, value);
    }

    public static double GetDrawingGroupHeight(UIElement element)
    {
        return (double)element.GetValue(DrawingGroupHeightProperty);
    }

    public static readonly DependencyProperty DrawingGroupWidthProperty =
        DependencyProperty.RegisterAttached("DrawingGroupWidth", typeof(double), typeof(Extensions), new PropertyMetadata(0.0));

    public static void SetDrawingGroupWidth(UIElement element, double value)
    {
        element.SetValue(DrawingGroupWidthProperty, value);
    }

    public static double GetDrawingGroupWidth(UIElement element)
    {
        return (double)element.GetValue(DrawingGroupWidthProperty);
    }

    /// <summary>
    /// Holds a DrawingGroup reference that defaults to null; storage only.
    /// </summary>
    public static readonly DependencyProperty DrawingGroupProperty =
        DependencyProperty.RegisterAttached("DrawingGroup", typeof(DrawingGroup), typeof(Extensions), new PropertyMetadata(null));

    public static void SetDrawingGroup(UIElement element, DrawingGroup value)
    {
        element.SetValue(DrawingGroupProperty, value);
    }

    public static DrawingGroup GetDrawingGroup(UIElement element)
    {
        return (DrawingGroup)element.GetValue(DrawingGroupProperty);
    }

    /// <summary>
    /// These accessors take DependencyObject rather than UIElement, so the value can be set on any
    /// dependency object, but the callback acts only on a TextBox.
    /// </summary>
    public static bool GetIsNumericInputEnabled(DependencyObject obj) => (bool)obj.GetValue(IsNumericInputEnabledProperty);
    public static void SetIsNumericInputEnabled(DependencyObject obj, bool value) => obj.SetValue(IsNumericInputEnabledProperty, value);

    public static readonly DependencyProperty IsNumericInputEnabledProperty = DependencyProperty.RegisterAttached(
        "IsNumericInputEnabled",
        typeof(bool),
        typeof(Extensions),
        new PropertyMetadata(false, OnIsNumericInputEnabledChanged));

    /// <summary>
    /// Runs only when the stored value actually changes; for any target that isn't a TextBox it
    /// does nothing.
    /// </summary>
    private static void OnIsNumericInputEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is TextBox textBox)
        {
            var behaviors = Interaction.GetBehaviors(textBox);

            // On true, the OfType check keeps a NumericTextBoxBehavior that is already in the
            // collection from being added a second time.
            if ((bool)e.NewValue == true)
            {
                // Добавляем поведение, если его нет
                if (!behaviors.OfType<NumericTextBoxBehavior>().Any())
                {
                    behaviors.Add(new NumericTextBoxBehavior());
                }
            }
            else
            {
                // Удаляем поведение, если оно есть
                var behavior = behaviors.OfType<NumericTextBoxBehavior>().FirstOrDefault();
                // On false, only the first NumericTextBoxBehavior found is removed; if none is
                // attached, nothing happens.
                if (behavior != null)
                {
                    behaviors.Remove(behavior);
                }
            }
        }
    }

    public static bool GetFocus(DependencyObject obj) => (bool)obj.GetValue(FocusProperty);
    public static void SetFocus(DependencyObject obj, bool value) => obj.SetValue(FocusProperty, value);

    public static readonly DependencyProperty FocusProperty = DependencyProperty.RegisterAttached(
        "Focus",
        typeof(bool),
        typeof(Extensions),
        new UIPropertyMetadata(false, OnFocusChanged));

    /// <summary>
    /// Only a change to true acts; setting false leaves focus where it is. Because the callback
    /// fires on change only, the value must go back to false before a later true can focus again.
    /// </summary>
    private static void OnFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Приводим целевой объект к UIElement, чтобы иметь доступ к свойствам фокуса.
        if (d is UIElement element)
        {
            // Проверяем, что устанавливаемое значение — true.
            if (e.NewValue is true)
            {
                // Focusing is queued on the element's dispatcher, so it runs after the current
                // property change has finished rather than inside it.
                element.Dispatcher.BeginInvoke(
                    new System.Action(() =>
                    {
                        // Принудительная установка фокуса.
                        element.Focus();

                        // Дополнительная гарантия: устанавливаем основной фокус ввода (Keyboard Focus).
                        System.Windows.Input.Keyboard.Focus(element);
                    }));
            }
        }
    }

    public static Storyboard GetAnimationStoryboard(DependencyObject obj)
    {
        return (Storyboard)obj.GetValue(AnimationStoryboardProperty);
    }

    public static void SetAnimationStoryboard(DependencyObject obj, Storyboard value)
    {
        obj.SetValue(AnimationStoryboardProperty, value);
    }

    // Регистрация прикрепленного свойства для Storyboard
    public static readonly DependencyProperty AnimationStoryboardProperty =
        DependencyProperty.RegisterAttached(
            "AnimationStoryboard",
            typeof(Storyboard),
            typeof(Extensions),
            new PropertyMetadata(null)
        );
    /// <summary>
    /// Each change to this number raises the callback, but only a positive new value plays the
    /// animation. For example, 0→1→2 plays twice, while a change back to 0 plays nothing.
    /// </summary>
    public static int GetTriggerAnimation(DependencyObject obj) => (int)obj.GetValue(TriggerAnimationProperty);

    public static void SetTriggerAnimation(DependencyObject obj, int value) => obj.SetValue(TriggerAnimationProperty, value);

    // "Спусковой крючок". Любое изменение этого числа запускает анимацию.
    public static readonly DependencyProperty TriggerAnimationProperty = DependencyProperty.RegisterAttached(
        "TriggerAnimation",
        typeof(int),
        typeof(Extensions),
        new PropertyMetadata(0, OnTriggerAnimationChanged));

    // Количество раз, сколько нужно повторить анимацию
    public static int GetTriggerAnimationRepeatCount(DependencyObject obj) => (int)obj.GetValue(TriggerAnimationRepeatCountProperty);

    public static void SetTriggerAnimationRepeatCount(DependencyObject obj, int value) => obj.SetValue(TriggerAnimationRepeatCountProperty, value);

    /// <summary>
    /// Defaults to 3; OnTriggerAnimationChanged clamps whatever is read to 1–10.
    /// </summary>
    public static readonly DependencyProperty TriggerAnimationRepeatCountProperty = DependencyProperty.RegisterAttached(
        "TriggerAnimationRepeatCount",
        typeof(int),
        typeof(Extensions),
        new PropertyMetadata(3));

    private static void OnTriggerAnimationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Requires a FrameworkElement because the lookup below uses TryFindResource and Parent.
        if (d is not FrameworkElement element) return;

        int newCount = (int)e.NewValue;

        if (newCount > 0)
        {
            // 1. Ищем Storyboard: сначала у себя, если нет — у родителя
            var storyboard = GetAnimationStoryboard(element);

            // If no Storyboard is attached, it looks for the resource key "AnimationStoryboard"
            // from the element, then from its logical parent when that parent is a
            // FrameworkElement. If both lookups fail, no animation runs.
            if (storyboard == null)
            {
                // Ищем по имени ресурса
                storyboard = element.TryFindResource("AnimationStoryboard") as Storyboard;

                // Если не нашли у себя, пробуем найти у родителя
                if (storyboard == null && element.Parent is FrameworkElement parent)
                {
                    storyboard = parent.TryFindResource("AnimationStoryboard") as Storyboard;
                }
            }

            // A frozen Storyboard can't have RepeatBehavior assigned, so it is cloned. An unfrozen
            // one is changed in place, so the new RepeatBehavior stays on that shared instance.
            if (storyboard != null)
            {
                // 2. Обеспечиваем изменяемость копии
                Storyboard sbToRun = storyboard.IsFrozen ? storyboard.Clone() : storyboard;
                // Clamped to 1–10. For example, 0 becomes 1, 25 becomes 10, and the default of 3
                // is kept.
                int targetRepeatCount = GetTriggerAnimationRepeatCount(element);
                if (targetRepeatCount < 1) targetRepeatCount = 1;
                if (targetRepeatCount > 10) targetRepeatCount = 10;

                // The int constructor sets an iteration count, so 3 plays the whole storyboard
                // three times.
                sbToRun.RepeatBehavior = new RepeatBehavior(targetRepeatCount);
                // Starting against the element resolves targets in its namescope; isControllable
                // lets later calls on the same element pause or stop this run.
                sbToRun.Begin(element, isControllable: true);
            }
        }
    }

    public static void SetClipToCornerRadius(UIElement element, bool value) => element.SetValue(ClipToCornerRadiusProperty, value);

    public static bool GetClipToCornerRadius(UIElement element) => (bool)element.GetValue(ClipToCornerRadiusProperty);

    // Прикрепленное свойство для указания, нужно ли обрезать Border по его CornerRadius
    public static readonly DependencyProperty ClipToCornerRadiusProperty =
        DependencyProperty.RegisterAttached(
            "ClipToCornerRadius",
            typeof(bool),
            typeof(Extensions),
            new PropertyMetadata(false, OnClipToCornerRadiusChanged)
        );

    // Обработчик события, который подключает обрезку, если свойство установлено в True
    private static void OnClipToCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a Border is handled, because the clip is built from Border.CornerRadius.
        if (d is not Border border)
            return;

        // Unsubscribing first keeps repeated true values from stacking handlers and leaves none
        // attached after false.
        border.SizeChanged -= Border_SizeChanged;

        // Setting false only detaches the handler; ClipToBounds and the last Clip geometry stay as
        // they were.
        if (e.NewValue is bool useClip && useClip)
        {
            border.ClipToBounds = true;
            border.SizeChanged += Border_SizeChanged;
            // Called directly with null args so the clip applies at the current size at once; the
            // handler never reads its event args.
            Border_SizeChanged(border, null);
        }
    }

    // Обработчик события SizeChanged для Border, управляющий геометрией обрезки
    private static void Border_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is not Border border)
            return;

        // Skips elements with no size yet, such as before first layout; the next SizeChanged
        // builds the clip then.
        if (border.ActualWidth <= 0 || border.ActualHeight <= 0)
            return;

        // Only the top-left radius is used for all four corners, so a CornerRadius of 8,0,0,8
        // rounds every corner by 8.
        var radius = border.CornerRadius.TopLeft;

        border.Clip = new RectangleGeometry
        {
            Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
            RadiusX = radius,
            RadiusY = radius
        };
    }
}
