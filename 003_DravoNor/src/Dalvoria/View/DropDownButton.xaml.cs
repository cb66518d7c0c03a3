/*
 * A toggle button that opens its DropDownMenu below itself. IsChecked is bound to the menu's
 * IsOpen, so the button stays pressed while the menu is open and releases when the menu closes by
 * any means.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Dalvoria.View
{
    public sealed class DropDownButton : ToggleButton
    {
        public static readonly DependencyProperty DropDownMenuProperty = DependencyProperty.Register("DropDownMenu", typeof(ContextMenu), typeof(DropDownButton), new UIPropertyMetadata(null));
        public ContextMenu DropDownMenu
        {
            get { return GetValue(DropDownMenuProperty) as ContextMenu; }
            set { SetValue(DropDownMenuProperty, value); }
        }

        public DropDownButton()
        {
            Binding binding = new Binding("DropDownMenu.IsOpen") { Source = this };
            SetBinding(IsCheckedProperty, binding);
        }

        protected override void OnClick()
        {
            // Without a menu the click is ignored. Base OnClick is never called here, so the
            // button never toggles itself or raises Click.
            if (DropDownMenu == null) { return; }
            DropDownMenu.PlacementTarget = this;
            DropDownMenu.Placement = PlacementMode.Bottom;
            DropDownMenu.IsOpen = !DropDownMenu.IsOpen;
        }
    }
}
