/*
 * Drives the overlay with simulated key presses and language switches, then checks both the drawn
 * lines and the saved config text. Every test calls Host.Start first, sometimes seeding the file.
 * Lang.Cur and the ConfigMenu counters are static, so the language test restores Chinese in its
 * finally block.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using MenuLib;
using REPOConfig;
using UnityEngine;
using Xunit;

namespace DaldaLia.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Strips carriage returns so the newline-bounded assertions hold whatever line endings the
        /// file was written with.
        /// </summary>
        static string Saved() { return File.ReadAllText(Host.Cfg).Replace("\r", ""); }

        [Fact]
        public void The_hotkey_hides_and_shows_the_overlay_and_saves_at_once()
        {
            Host.Start();
            Host.Player("Me", 0f, 0f, 100, local: true);

            // The first F2 press leaves no lines drawn, and the false value is already in the file
            // without destroying the object.
            Assert.Empty(Host.Frame(2f, KeyCode.F2));
            Assert.Contains("\n显示HUD = false\n", Saved());
            Assert.Contains("── 队伍 ──", Host.Frame(2f, KeyCode.F2));
            Assert.Contains("\n显示HUD = true\n", Saved());
        }

        [Fact]
        public void The_hotkey_set_to_None_in_the_file_does_nothing()
        {
            Host.Start("[1.显示]\n显隐快捷键 = None\n");

            Assert.Contains("── 队伍 ──", Host.Frame(2f, KeyCode.F2));
        }

        [Fact]
        public void Ctrl_arrow_moves_the_overlay_shows_the_hint_briefly_and_saves_on_destroy()
        {
            Host.Start();

            string[] moved = Host.Frame(2f, KeyCode.LeftControl, KeyCode.RightArrow);

            // One Ctrl+Right step takes X from the 10 still in the file to 20.
            Assert.Equal(20f, Host.Labels().First().Rect.x);
            Assert.Contains("HUD 位置 20,200", moved);
            // The hint survives a further 0.3 but is gone after another 0.1.
            Assert.Contains("HUD 位置 20,200", Host.Frame(0.3f));
            Assert.DoesNotContain("HUD 位置 20,200", Host.Frame(0.1f));
            // Unlike the hotkey, a move is not written at once; the file keeps 10 until
            // Object.Destroy.
            Assert.Contains("\n横向位置(像素) = 10\n", Saved());
            Object.Destroy(Host.Go);
            Assert.Contains("\n横向位置(像素) = 20\n", Saved());
        }

        [Fact]
        public void Moves_take_one_pixel_with_shift_stop_at_zero_and_need_ctrl()
        {
            Host.Start("[1.显示]\n横向位置(像素) = 5\n");

            // Right Ctrl with Shift moves Y one pixel to 201, a 10-pixel step left from 5 stops at
            // 0, and an arrow without Ctrl is ignored.
            Host.Frame(2f, KeyCode.RightControl, KeyCode.RightShift, KeyCode.DownArrow);
            Host.Frame(2f, KeyCode.LeftControl, KeyCode.LeftArrow);
            Host.Frame(2f, KeyCode.UpArrow);

            Assert.Equal((0f, 201f), (Config.PosX.Value, Config.PosY.Value));
        }

        [Fact]
        public void Switching_the_language_renames_every_entry_saves_and_rebuilds_an_open_menu()
        {
            Host.Start("[0.Language]\nLanguage = 中文\n[1.显示]\n横向位置(像素) = 42\n");
            Host.Run("庄园");
            Host.Player("Me", 0f, 0f, 100, local: true);
            Host.Frame();
            AcceptableValueBase range = Config.Scale.Description.AcceptableValues;
            ConfigMenu.hasPopupMenuOpened = true;
            ConfigMenu.ModMenusCreated = MenuAPI.PageClosings = 0;
            try
            {
                Lang.Cur.Value = "English";

                string file = Saved();
                // Columns 1 and 3 hold the Chinese section and key, 2 and 4 the English ones, and
                // 6 the English description written as a ## line above the key.
                foreach (string[] row in Lang.TranslationTable)
                {
                    Assert.Contains("[" + row[2] + "]\n", file);
                    Assert.Contains("\n## " + row[6] + "\n" + row[4] + " = ", file);
                    Assert.DoesNotContain(row[1], file);
                    Assert.DoesNotContain("\n" + row[3] + " = ", file);
                }
                Assert.Contains("\nX position (px) = 42\n", file);
                Assert.Equal("Text scale", Config.Scale.Definition.Key);
                // Binding the English section and key returns the same entry, so the renamed entry
                // stays registered under its new name.
                Assert.Same(Config.PosX, Host.First.Config.Bind("1. Display", "X position (px)", 0f));
                Assert.Same(range, Config.Scale.Description.AcceptableValues);
                string[] lines = Host.Frame(0.1f);
                Assert.Equal(new[] { "◆ Level 3 · Headman Manor", "── Team ──", "Me (me)  100/100" }, lines.Take(3));
                // No menu is rebuilt on the frame of the switch; two more frames close the page
                // once and create the menu once.
                Assert.Equal(0, ConfigMenu.ModMenusCreated);
                Host.Frame(0.1f);
                Host.Frame();
                Assert.Equal((1, 1), (MenuAPI.PageClosings, ConfigMenu.ModMenusCreated));

                // With the popup closed, switching back saves in Chinese but creates no further
                // menu.
                ConfigMenu.hasPopupMenuOpened = false;
                Lang.Cur.Value = "中文";
                Host.Frame();
                Assert.Equal(1, ConfigMenu.ModMenusCreated);
                Assert.Contains("[1.显示]\n", Saved());
                Assert.Contains("\n横向位置(像素) = 42\n", Saved());
            }
            finally { Lang.Cur.Value = "中文"; }
        }
    }
}
