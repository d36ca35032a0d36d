/*
 * Checks the config file and log left by the first plugin load, without calling Host.Start: the
 * language entry, the Chinese section titles and defaults, and every key bound under its Chinese
 * name.
 */
using Xunit;

namespace DaldaLia.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Awake_binds_the_language_and_the_settings_under_their_chinese_titles_and_logs_the_load()
        {
            string file = Host.FirstFile.Replace("\r", "");
            Assert.Contains("[0.Language]\n", file);
            Assert.Contains("\nLanguage = 中文\n", file);
            Assert.Contains("[1.显示]\n", file);
            Assert.Contains("\n显示HUD = true\n", file);
            Assert.Contains("[2.内容]\n", file);
            Assert.Contains("\n显示怪物列表 = true\n", file);
            foreach (string[] row in Lang.TranslationTable)
                Assert.Contains("\n" + row[3] + " = ", file);
            Assert.Contains("Team member monitoring list v1.1.0 loaded", Host.FirstLog);
        }
    }
}
