using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>The Build tab's own jobs: start, settings, Browse and Open.</summary>
public class BuildTabTests {
    [Fact]
    public void Window_opens_on_the_build_tab_with_the_defaults() {
        Ui.Run(form => {
            Assert.Equal("tabPageBuild", Ui.Find<TabControl>(form, "tabControl").SelectedTab.Name);
            Assert.Equal("", Ui.Find<TextBox>(form, "txtRomPath").Text);
            Assert.Equal("0x1000000", Ui.Find<TextBox>(form, "txtCfruOffset").Text);
            Assert.Equal("0x1600000", Ui.Find<TextBox>(form, "txtDpeOffset").Text);
        });
    }

    [Fact]
    public void Closing_saves_the_fields_and_the_next_start_shows_them() {
        string[] names = { "txtRomPath", "txtCfruPath", "txtDpePath", "txtCfruOffset", "txtDpeOffset" };
        string[] values = { "/r/base.gba", "/r/cfru", "/r/dpe", "0x1100000", "0x1700000" };
        Ui.Run(form => {
            for (int i = 0; i < names.Length; i++) Ui.Find<TextBox>(form, names[i]).Text = values[i];
            Ui.Find<CheckBox>(form, "chkSearchFreeSpace").Checked = true;
        });
        Ui.Run(form => {
            Assert.Equal(values, names.Select(name => Ui.Find<TextBox>(form, name).Text));
            Assert.True(Ui.Find<CheckBox>(form, "chkSearchFreeSpace").Checked);
        }, keepSettings: true);
    }

    [Fact]
    public void Browse_sets_the_rom_path_and_the_folders() {
        // Mono's folder dialog finds folders below the home folder only.
        string home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "cfru-builder-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "cfru"));
        Directory.CreateDirectory(Path.Combine(home, "dpe"));
        File.WriteAllText(Path.Combine(home, "base.gba"), "");
        try {
            Ui.Run(form => {
                Ui.WhenDialogOpens(dialog => {
                    dialog.Controls.OfType<ComboBox>().First(box => box.Text == "").Text = Path.Combine(home, "base.gba");
                    dialog.Controls.OfType<Button>().First(button => button.Text == "Open").PerformClick();
                });
                Ui.Click(form, "btnBrowseRom");
                Assert.Equal(Path.Combine(home, "base.gba"), Ui.Find<TextBox>(form, "txtRomPath").Text);

                foreach (string folder in new[] { "Cfru", "Dpe" }) {
                    Ui.WhenDialogOpens(dialog => {
                        TreeView tree = dialog.Controls.OfType<TreeView>().First();
                        tree.GetType().GetProperty("SelectedPath").SetValue(tree, Path.Combine(home, folder.ToLower()));
                        dialog.Controls.OfType<Button>().First(button => button.Text == "OK").PerformClick();
                    });
                    Ui.Click(form, "btnBrowse" + folder);
                    Assert.Equal(Path.Combine(home, folder.ToLower()), Ui.Find<TextBox>(form, "txt" + folder + "Path").Text);
                }
            });
        } finally {
            Directory.Delete(home, true);
        }
    }

    [Fact]
    public void Open_starts_explorer_or_logs_what_is_missing() {
        string dir = Folders.Temp();
        string record = Path.Combine(dir, "opened");
        // An explorer.exe of the test's own, ahead of stubs/ on PATH, writes down what it was given.
        File.WriteAllText(Path.Combine(dir, "explorer.exe"), $"#!/bin/sh\nprintf '%s\\n' \"$*\" >> '{record}'\n");
        Folders.Chmod(Path.Combine(dir, "explorer.exe"));
        string rom = Path.Combine(dir, "base.gba");
        File.WriteAllText(rom, "");
        string path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + path);
        try {
            Ui.Run(form => {
                Ui.Find<TextBox>(form, "txtRomPath").Text = rom;
                Ui.Find<TextBox>(form, "txtCfruPath").Text = dir;
                Ui.Find<TextBox>(form, "txtDpePath").Text = Path.Combine(dir, "missing");
                Ui.Click(form, "btnOpenRom");
                Ui.Click(form, "btnOpenCfru");
                Ui.ClickAndWait(form, "btnOpenDpe", "Error: DPE directory not found or not selected.");
                Ui.WaitFor(() => File.Exists(record) && File.ReadAllLines(record).Length == 2, () => Ui.Log(form));
                string[] opened = File.ReadAllLines(record);
                Assert.Contains($"/select,{rom}", opened);
                Assert.Contains(dir, opened);
            });
        } finally {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
