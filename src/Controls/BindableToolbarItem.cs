/*
 * Adds this item to its page's ToolbarItems or removes it from them as IsVisible changes; the page
 * is remembered once the item gets a Page parent.
 */
using Xamarin.Forms;

namespace GarroVia.Core.Controls
{
    /// <summary>
    /// A toolbar item that leaves its page's toolbar while IsVisible is false.
    /// </summary>
    public class BindableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BindableToolbarItem), true, propertyChanged: OnIsVisibleChanged);

        private Page _page;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // _page is only overwritten when the new parent is a Page, so the page is still
            // remembered after Parent changes to anything else, null included.
            if (Parent is Page page)
                _page = page;
            UpdateVisibility();
        }

        private static void OnIsVisibleChanged(BindableObject bindable, object oldValue, object newValue) => ((BindableToolbarItem)bindable).UpdateVisibility();

        private void UpdateVisibility()
        {
            // Until a Page parent has been seen, visibility changes do nothing; OnParentSet
            // applies the current value later.
            if (_page == null)
                return;
            var items = _page.ToolbarItems;
            // The Contains checks keep the item from being added twice or removed when it is
            // absent.
            if (IsVisible && !items.Contains(this))
                items.Add(this);
            else if (!IsVisible && items.Contains(this))
                items.Remove(this);
        }
    }
}
