/*
 * Exercises the Config tab through the window. Selecting tab index 1 loads src/config.h from the
 * CFRU path into a category tree and a panel of checkboxes. Each value's text box hangs off its
 * checkbox's Tag. Tests pick a category by selecting its tree node, edit the controls, and compare
 * the saved file with the original text, where only the edited lines are replaced.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CFRU_Builder;
using Xunit;

/// <summary>The Config tab's jobs, in the window, on a CFRU folder's src/config.h.</summary>
public class ConfigTabTests {
    const string Config =
        "#pragma once\r\n" +
        "#define TIME_ENABLED //!Day and night\r\n" +
        "#define NO_COMMENT_TOP\r\n" +
        "/*===== Battle Options =====*/\r\n" +
        "//#define OLD_GEN_EXP //Older experience formula\r\n" +
        "#define MAX_LEVEL 100 //Highest level\r\n" +
        "#define FAST_BATTLES //Faster battles\r\n" +
        "#define NO_COMMENT_FLAG\r\n" +
        "/*===== Overworld Options =====*/\r\n" +
        "// A plain comment\r\n" +
        "#define BAG_SIZE 0x20 //Bag size\r\n";

    static string CfruFolder(string config = Config) {
        string dir = Folders.Temp();
        Directory.CreateDirectory(Path.Combine(dir, "src"));
        File.WriteAllText(Path.Combine(dir, "src", "config.h"), config);
        return dir;
    }

    /// <summary>
    /// The path is set before the tab is selected, since selecting the tab is what loads config.h
    /// from the path box.
    /// </summary>
    static void OpenConfigTab(Form1 form, string cfru) {
        Ui.Find<TextBox>(form, "txtCfruPath").Text = cfru;
        Ui.Find<TabControl>(form, "tabControl").SelectedIndex = 1;
    }

    static TreeView Tree(Form1 form) => Ui.Find<TreeView>(form, "treeViewCategories");

    static void Select(Form1 form, string category) {
        // After the node is selected, Items reflects that category's entries.
        Tree(form).SelectedNode = Tree(form).Nodes.Cast<TreeNode>().First(node => node.Text == category);
    }

    static Control[] Items(Form1 form) => Ui.Find<Panel>(form, "panelConfigItems").Controls.Cast<Control>().ToArray();

    /// <summary>
    /// Single throws when no box or several boxes carry the name, so an entry hidden from the panel
    /// can't be fetched this way.
    /// </summary>
    static CheckBox Box(Form1 form, string name) => Items(form).OfType<CheckBox>().Single(box => box.Text == name);

    static string[] Shown(Form1 form) => Items(form).OfType<CheckBox>().Select(box => box.Text).ToArray();

    [Fact]
    public void Opening_the_tab_lists_the_categories_and_shows_the_first() {
        Ui.Run(form => {
            OpenConfigTab(form, CfruFolder());
            Assert.Equal(new[] { "(未分類)", "Battle Options", "Overworld Options" }, Tree(form).Nodes.Cast<TreeNode>().Select(node => node.Text));
            Assert.Equal("(未分類)", Tree(form).SelectedNode.Text);
            Assert.Equal(new[] { "TIME_ENABLED" }, Shown(form));
        });
    }

    [Fact]
    public void A_category_shows_its_entries_values_and_comments() {
        Ui.Run(form => {
            OpenConfigTab(form, CfruFolder());
            // The label shows the comment without the ! it has in the file.
            Assert.Contains("Day and night", Items(form).OfType<Label>().Select(label => label.Text));
            Select(form, "Battle Options");
            Assert.False(Box(form, "OLD_GEN_EXP").Checked);
            CheckBox maxLevel = Box(form, "MAX_LEVEL");
            // Unticking the checkbox must disable its value box.
            TextBox value = (TextBox)maxLevel.Tag;
            Assert.True(maxLevel.Checked);
            Assert.Equal("100", value.Text);
            Assert.True(value.Enabled);
            maxLevel.Checked = false;
            Assert.False(value.Enabled);
            Label comment = Items(form).OfType<Label>().Single(label => label.Text == "Highest level");
            Assert.Equal(System.Drawing.Color.Gray, comment.ForeColor);
        });
    }

    [Fact]
    public void Entries_without_a_comment_show_only_while_the_box_is_ticked() {
        Ui.Run(form => {
            OpenConfigTab(form, CfruFolder());
            Select(form, "Battle Options");
            Assert.DoesNotContain("NO_COMMENT_FLAG", Shown(form));
            Ui.Find<CheckBox>(form, "chkShowHiddenConfig").Checked = true;
            Assert.Contains("NO_COMMENT_FLAG", Shown(form));
        });
    }

    [Fact]
    public void Saving_rewrites_exactly_the_changed_lines_and_reload_reads_the_file_again() {
        string cfru = CfruFolder();
        string path = Path.Combine(cfru, "src", "config.h");
        Ui.Run(form => {
            OpenConfigTab(form, cfru);
            Select(form, "Battle Options");
            Box(form, "OLD_GEN_EXP").Checked = true;
            Box(form, "FAST_BATTLES").Checked = false;
            ((TextBox)Box(form, "MAX_LEVEL").Tag).Text = "250";
            // The edits of a category that was left are saved with those on screen.
            Select(form, "Overworld Options");
            ((TextBox)Box(form, "BAG_SIZE").Tag).Text = "0x40";
            Ui.ClickAndWait(form, "btnSaveConfig", "config.hを保存しました。");
            Assert.Equal(Config
                .Replace("//#define OLD_GEN_EXP", "#define OLD_GEN_EXP")
                .Replace("#define MAX_LEVEL 100", "#define MAX_LEVEL 250")
                .Replace("#define FAST_BATTLES", "//#define FAST_BATTLES")
                .Replace("#define BAG_SIZE 0x20", "#define BAG_SIZE 0x40"), File.ReadAllText(path));

            File.WriteAllText(path, "/* Only */\n#define ONLY 1 //The one\n");
            Ui.Click(form, "btnLoadConfig");
            Assert.Equal(new[] { "Only" }, Tree(form).Nodes.Cast<TreeNode>().Select(node => node.Text));
            Assert.Equal(new[] { "ONLY" }, Shown(form));
        });
    }

    [Fact]
    public void A_missing_config_is_logged_and_a_new_cfru_path_loads_its_own() {
        string other = CfruFolder("/* Other */\n#define OTHER //Other one\n");
        Ui.Run(form => {
            string empty = Folders.Temp();
            OpenConfigTab(form, empty);
            Ui.WaitFor(() => Ui.Log(form).Contains($"Error: config.hファイルが見つかりません: {Path.Combine(empty, "src", "config.h")}"));

            Ui.Find<TabControl>(form, "tabControl").SelectedIndex = 0;
            OpenConfigTab(form, CfruFolder());
            Assert.Equal(3, Tree(form).Nodes.Count);
            Ui.Find<TabControl>(form, "tabControl").SelectedIndex = 0;
            Ui.Find<TextBox>(form, "txtCfruPath").Text = other;
            Assert.Empty(Tree(form).Nodes);
            Ui.Find<TabControl>(form, "tabControl").SelectedIndex = 1;
            Assert.Equal(new[] { "Other" }, Tree(form).Nodes.Cast<TreeNode>().Select(node => node.Text));
        });
    }
}
