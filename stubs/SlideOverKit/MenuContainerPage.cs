// Stand-in for SlideOverKit: a page that holds a slide-in panel (SlideMenu); ShowMenuAction and
// HideMenuAction really show and hide it (IsShown), and the host prints the panel while shown.
using System;
using Xamarin.Forms;

namespace SlideOverKit
{
    public enum MenuOrientation { RightToLeft, BottomToTop }

    public class SlideMenuView : ContentView
    {
        public bool IsShown { get; set; }
        public bool IsFullScreen { get; set; }
        public MenuOrientation MenuOrientations { get; set; }
        public Color BackgroundViewColor { get; set; }
    }

    public class MenuContainerPage : ContentPage
    {
        public MenuContainerPage()
        {
            ShowMenuAction = () => { if (SlideMenu != null) SlideMenu.IsShown = true; };
            HideMenuAction = () => { if (SlideMenu != null) SlideMenu.IsShown = false; };
        }

        public SlideMenuView SlideMenu { get; set; }
        public Action ShowMenuAction { get; set; }
        public Action HideMenuAction { get; set; }
    }
}
