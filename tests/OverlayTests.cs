/*
 * Builds scenes of players, enemies, valuables and a run through Host, draws frames and compares
 * the returned overlay lines or drawn rectangles with the expected text. Distances are flat and
 * shown in whole metres, and each list runs nearest first within its group. Respawn countdowns
 * depend on how a timer changes between frames, so those tests draw a priming frame before the
 * checked one.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using Xunit;

namespace DaldaLia.Tests
{
    public class OverlayTests
    {
        [Fact]
        public void Team_lists_me_first_then_teammates_nearest_first_by_flat_distance_and_the_dead()
        {
            Host.Start();
            Host.Player("Far", 30f, 0f, 80);
            // At (3, 4) with height 50 Near shows 5m, the square root of 3² + 4², so height is
            // left out; it outranks Far though added later.
            Host.Player("Near", 3f, 4f, 35, y: 50f);
            // The local player heads the list with no distance.
            Host.Player("Me", 0f, 0f, 90, local: true);
            Host.Player("Dead", 40f, 0f, 0);
            // An inactive player is listed like one at 0 health, after the living.
            Host.Player("Gone", 50f, 0f, 100).gameObject.SetActive(false);

            string[] lines = Host.Frame();

            int head = System.Array.IndexOf(lines, "── 队伍 ──");
            Assert.Equal(new[] { "Me（我）  90/100", "Near  35/100  5m", "Far  80/100  30m", "Dead  ✝ 已死亡", "Gone  ✝ 已死亡" },
                lines.Skip(head + 1).Take(5));
        }

        [Fact]
        public void Without_players_the_overlay_waits_and_draws_nothing_below()
        {
            Host.Start();
            Host.Run("Headman Manor");
            // A run and an enemy exist, yet with no player the enemy and value sections are not
            // drawn.
            Host.Enemy("Clown", 1f, 1f);

            string[] lines = Host.Frame();

            Assert.Equal("等待入局…", lines.Last());
            Assert.DoesNotContain("── 怪物 ──", lines);
            Assert.DoesNotContain("── 剩余价值 ──", lines);
        }

        [Fact]
        public void Enemies_list_the_live_nearest_first_then_the_despawned_with_their_countdown()
        {
            Host.Start();
            Host.Player("Me", 0f, 0f, 100, local: true);
            Host.Enemy("Clown", 0f, 20f);
            Host.Enemy("Tick", 0f, 5f);
            // Closer than both live enemies, the despawned Gnome still comes after them.
            EnemyParent gone = Host.Enemy("Gnome", 0f, 2f, spawned: false);
            gone.DespawnedTimeMin = 40f;
            gone.DespawnedTimer = 20f;
            // This frame records the timer at 20; seeing it fall to 18 on the next, the overlay
            // shows 18 as the countdown.
            Host.Frame();
            gone.DespawnedTimer = 18f;

            string[] lines = Host.Frame();

            int head = System.Array.IndexOf(lines, "── 怪物 ──");
            Assert.Equal(new[] { "蜱虫  5m", "小丑  20m", "地精  2m  ✝ 复活 18s" }, lines.Skip(head + 1).Take(3));
        }

        [Fact]
        public void Respawn_reads_a_rising_timer_against_the_minimum_and_uses_local_time_until_the_timer_moves()
        {
            Host.Start();
            Host.Player("Me", 0f, 0f, 100, local: true);
            EnemyParent rising = Host.Enemy("Clown", 0f, 1f, spawned: false);
            rising.DespawnedTimer = 5f;
            EnemyParent still = Host.Enemy("Tick", 0f, 2f, spawned: false);
            still.DespawnedTimeMin = 50f;

            string[] first = Host.Frame();
            rising.DespawnedTimer = 7f;
            // Over a 3 step the Tick falls from its minimum 50 to 47 by local time, while the
            // Clown drops from 30s to 23s once its timer rises to 7.
            string[] second = Host.Frame(3f);

            Assert.Contains("小丑  1m  ✝ 复活 30s", first);
            Assert.Contains("蜱虫  2m  ✝ 复活 50s", first);
            Assert.Contains("小丑  1m  ✝ 复活 23s", second);
            Assert.Contains("蜱虫  2m  ✝ 复活 47s", second);
        }

        [Fact]
        public void Enemy_list_stops_at_twelve_lines_and_says_so_when_empty()
        {
            Host.Start();
            Host.Player("Me", 0f, 0f, 100, local: true);
            Assert.Contains("附近没有怪物", Host.Frame());

            for (int i = 1; i <= 14; i++) Host.Enemy("Clown", 0f, i);
            string[] lines = Host.Frame();

            // Only the twelve nearest are listed, the last at 12m, and a closing line counts the 2
            // left over, 14 minus 12.
            Assert.Equal(12, lines.Count(l => l.StartsWith("小丑")));
            Assert.Contains("小丑  12m", lines);
            Assert.Contains("… 还有 2 只", lines);
        }

        [Fact]
        public void Value_left_sums_current_values_else_original_and_skips_worthless_items()
        {
            Host.Start();
            Host.Player("Me", 0f, 0f, 100, local: true);
            Host.Add<ValuableObject>().dollarValueCurrent = 1000f;
            // With no current value the original 250 counts instead, so 1000 + 250 = 1250; the
            // all-zero item is neither summed nor counted.
            Host.Add<ValuableObject>().dollarValueOriginal = 250f;
            Host.Add<ValuableObject>();
            var taken = Host.Add<ValuableObject>();
            taken.dollarValueCurrent = 5000f;
            // Inactive, so its 5000 is left out of both sum and count.
            taken.gameObject.SetActive(false);

            string[] lines = Host.Frame();

            Assert.Equal("$1250  共 2 件", lines[System.Array.IndexOf(lines, "── 剩余价值 ──") + 1]);
        }

        [Fact]
        public void Level_line_shows_the_number_and_the_localized_name()
        {
            Host.Start();
            Host.Player("Me", 0f, 0f, 100, local: true);
            // The localized name wins over the name passed to Host.Run and maps to its Chinese
            // title.
            Host.Run("Ignored").levelCurrent.NarrativeNameLocalized = new LocalizedString { Text = "Headman Manor" };

            Assert.Equal("◆ 第 3 关 · 庄园", Host.Frame()[0]);
        }

        [Fact]
        public void Level_line_falls_back_to_the_narrative_name_the_shop_and_unknown()
        {
            Host.Start();
            Host.Player("Me", 0f, 0f, 100, local: true);
            // completed: 0 shows as level 1.
            RunManager run = Host.Run("Swiftbroom Academy", completed: 0);
            // An empty localized text falls back to the narrative name given to Host.Run.
            run.levelCurrent.NarrativeNameLocalized = new LocalizedString { Text = "" };
            Assert.Equal("◆ 第 1 关 · 学院", Host.Frame()[0]);

            run.levelIsShop = true;
            Assert.Equal("◆ 第 1 关 · 商店", Host.Frame()[0]);

            run.levelIsShop = false;
            // The shop flag replaces the name, and with no current level the unknown-level text
            // appears.
            run.levelCurrent = null;
            Assert.Equal("◆ 第 1 关 · 未知关卡", Host.Frame()[0]);
        }

        [Fact]
        public void Settings_from_the_file_place_and_size_the_overlay_and_hide_sections()
        {
            Host.Start("[1.显示]\n横向位置(像素) = 30\n纵向位置(像素) = 50\n字号像素-0自动 = 20\n背景不透明度 = 0.5\n" +
                       "[2.内容]\n显示关卡名 = false\n显示血量 = false\n显示距离 = false\n显示剩余价值 = false\n");
            Host.Run("Headman Manor");
            Host.Player("Me", 0f, 0f, 90, local: true);
            Host.Player("Mate", 0f, 9f, 40);

            string[] lines = Host.Frame();

            // Level name, health, distance and the value section are gone; the monster section
            // stays and the local player keeps its suffix.
            Assert.Equal(new[] { "◆ 第 3 关", "── 队伍 ──", "Me（我）", "Mate", "── 怪物 ──", "附近没有怪物" }, lines);
            GUI.Drawn level = Host.Labels().First();
            Assert.Equal(30f, level.Rect.x);
            Assert.Equal(50f, level.Rect.y);
            Assert.Equal(22f + 4f + 2f, level.Rect.height);            // font 20, level line + 2
            // The background is the one drawn entry without text; it takes the 0.5 opacity and the
            // label width.
            GUI.Drawn box = GUI.Frame.First(d => d.Text == null);
            Assert.Equal(0.5f, box.Color.a);
            Assert.Equal(level.Rect.width, box.Rect.width);
        }

        [Fact]
        public void Without_a_font_size_the_text_scale_sizes_the_text()
        {
            Host.Start("[1.显示]\n字号缩放 = 2\n");
            Host.Run("Headman Manor");

            Host.Frame();

            // 1080 / 78 * 2 = 27.7, rounded to 28, and 30 on the level line.
            Assert.Equal(30f + 4f + 2f, Host.Labels().First().Rect.height);
            // With default settings no background rectangle is drawn.
            Assert.DoesNotContain(GUI.Frame, d => d.Text == null);
        }

        [Fact]
        public void Names_come_from_the_game_tables_by_value_or_key_else_the_built_in_pairs_without_article()
        {
            Host.Start();
            Host.Run("Mansion");
            Host.Player("Me", 0f, 0f, 100, local: true);
            Host.Enemy("Trudge Giant", 0f, 1f);
            Host.Enemy("Slow Walker", 0f, 2f);
            // Trudge Giant and Slow Walker both resolve to the same name, The and A are dropped
            // before lookup, and Nobody, found nowhere, is shown unchanged.
            Host.Enemy("The Reaper", 0f, 3f);
            Host.Enemy("A Gnome", 0f, 4f);
            Host.Enemy("Nobody", 0f, 5f);

            string[] lines = Host.Frame();

            Assert.Equal("◆ 第 3 关 · 庄园", lines[0]);
            Assert.Equal(new[] { "跋涉巨人  1m", "跋涉巨人  2m", "死神  3m", "地精  4m", "Nobody  5m" },
                lines.Skip(System.Array.IndexOf(lines, "── 怪物 ──") + 1).Take(5));
        }
    }
}
