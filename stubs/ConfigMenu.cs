// Stand-in for the in-game config-menu mods (REPOConfig, MenuLib), which are not here: a plain
// stand-in that counts and prints the pages it closed and the mod menus it rebuilt. A host sets
// hasPopupMenuOpened as the menu would while a popup is open.
using System;

namespace REPOConfig
{
    public static class ConfigMenu
    {
        public static bool hasPopupMenuOpened;
        public static int ModMenusCreated;

        public static void CreateModMenu()
        {
            ModMenusCreated++;
            Console.WriteLine("[config menu] mod menu rebuilt");
        }
    }
}

namespace MenuLib
{
    public static class MenuAPI
    {
        public static int PageClosings;

        public static void CloseAllPagesAddedOnTop()
        {
            PageClosings++;
            Console.WriteLine("[config menu] pages on top closed");
        }
    }
}
