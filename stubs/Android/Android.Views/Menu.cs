// Stands in for Android.Views menus (Mono.Android): IMenu, IMenuItem, ISubMenu and MenuInflater reading Resources/menu.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Views
{
    public partial interface IMenu
    {
        IMenuItem FindItem(int id);
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
    }

    public partial interface ISubMenu : IMenu
    {
        IMenuItem Item { get; }
    }

    public partial interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsEnabled { get; }
        bool IsVisible { get; }
        ISubMenu SubMenu { get; }
        View ActionView { get; }
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int title);
    }

    /// <summary>The menu of an activity (the stand-in's own IMenu).</summary>
    public partial class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id)
        {
            foreach (var i in Items)
            {
                if (i.ItemId == id) return i;
                var s = i.SubMenu?.FindItem(id);
                if (s != null) return s;
            }
            return null;
        }

        public IMenuItem Add(string title) => Add(0, 0, 0, title);

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The group id and order are dropped here, so items stay in the order they were added,
            // while Android sorts them by their order value.
            var item = new MenuItem(groupId, itemId, title);
            Items.Add(item);
            return item;
        }

        public ISubMenu AddSubMenu(string title)
        {
            var item = (MenuItem)Add(title);
            item.Sub = new SubMenu(item);
            return item.Sub;
        }

        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
        public void Clear() => Items.Clear();

        /// <summary>Every item, those of submenus included.</summary>
        public IEnumerable<MenuItem> AllItems() => Items.SelectMany(i => new[] { i }.Concat(i.Sub?.AllItems() ?? Enumerable.Empty<MenuItem>()));
    }

    public partial class SubMenu : Menu, ISubMenu
    {
        internal SubMenu(MenuItem item) { Item = item; }
        public IMenuItem Item { get; }
    }

    public partial class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal SubMenu Sub;

        public MenuItem(int groupId, int itemId, string title) { ItemId = itemId; TitleFormatted = title; }

        public int ItemId { get; internal set; }
        public string TitleFormatted { get; private set; }
        public bool IsEnabled { get; private set; } = true;
        public bool IsVisible { get; private set; } = true;
        public ISubMenu SubMenu => Sub;
        public View ActionView { get; private set; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        /// <summary>
        /// The icon is ignored in this stub; Android loads it and shows it on the item.
        /// </summary>
        public IMenuItem SetIcon(int iconRes) => this;
        public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
        public IMenuItem SetTitle(int title) { TitleFormatted = Android.App.Host.Resources.GetString(title); return this; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
        public override string ToString() => TitleFormatted;
    }

    public partial class MenuInflater : Java.Lang.Object
    {
        readonly Context _context;

        public MenuInflater(Context context) { _context = context; }

        public void Inflate(int menuRes, IMenu menu) => Android.App.Host.Resources.InflateMenu(_context, menuRes, menu);
    }
}
