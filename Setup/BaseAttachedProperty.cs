using System.Windows;

namespace IxviVex.UI
{
    /// <summary>
    /// An attached property "Value" of type <typeparamref name="Property"/>, whose changes go to
    /// <see cref="OnValueChanged"/> of the one instance of <typeparamref name="Parent"/>.
    /// </summary>
    public abstract class BaseAttachedProperty<Parent, Property>
        where Parent : BaseAttachedProperty<Parent, Property>, new()
    {
        public static Parent Instance { get; private set; } = new Parent();

        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached(
            "Value", typeof(Property), typeof(BaseAttachedProperty<Parent, Property>),
            new PropertyMetadata((sender, e) => Instance.OnValueChanged(sender, e)));

        public static Property GetValue(DependencyObject d) => (Property)d.GetValue(ValueProperty);

        public static void SetValue(DependencyObject d, Property value) => d.SetValue(ValueProperty, value);

        public virtual void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) { }
    }
}
