/*
 * Makes a bound TextBox push its Text to the binding source on every change by hooking TextChanged
 * when attached and unhooking it when detached, instead of waiting for the binding's own update
 * trigger.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;


namespace Dalvoria.Util
{
    public class UpdateSourceTriggerBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += OnTextChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.TextChanged -= OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // 値入力時にもDataContextに反映する
            AssociatedObject.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
    }
}
