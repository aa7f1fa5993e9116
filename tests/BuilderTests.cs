using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DPE_Tool;
using Xunit;

/// <summary>Compiling and linking a folder.</summary>
public class BuilderTests {
    [Fact]
    public void Dpe_build_from_the_window_compiles_every_kind_and_links_at_the_offset() {
        string dpe = Folders.Dpe();
        string rom = Folders.BaseRom();
        Ui.Run(form => {
            Ui.Find<TextBox>(form, "txtRomPath").Text = rom;
            Ui.Find<TextBox>(form, "txtDpePath").Text = dpe;
            Ui.ClickAndWait(form, "btnBuildDpe", "Output ROM:");
        });

        string[] objects = Directory.GetFiles(Path.Combine(dpe, "build"), "*.o").Select(Path.GetFileName).OrderBy(name => name).ToArray();
        Assert.Equal(new[] { "ASM_generated_tm_compatibility.o", "ASM_generated_tutor_compatibility.o", "ASM_table.o", "IMG_icon.o",
            "SND_song.o", "SRC_battle_helper.o", "SRC_main.o", "STR_text.o" }, objects);
        // Rows are species; TM 1 is bit 0 and tutor 2 is bit 1 of the first byte.
        string[] tm = File.ReadAllLines(Path.Combine(dpe, "assembly", "generated", "tm_compatibility.s"));
        Assert.StartsWith(".byte 0x01,", tm[7 + 1]);
        Assert.StartsWith(".byte 0x01,", tm[7 + 25]);
        Assert.StartsWith(".byte 0x00,", tm[7 + 2]);
        Assert.StartsWith(".byte 0x02,", File.ReadAllLines(Path.Combine(dpe, "assembly", "generated", "tutor_compatibility.s"))[7 + 25]);

        Assert.Contains("0xC2, 0xBF, 0xC6, 0xC6, 0xC9, 0xFF", File.ReadAllText(Path.Combine(dpe, "strings", "text.s")));

        var symbols = Folders.Offsets(dpe);
        Assert.Equal(0x08000101, symbols["GameFunc"]);
        foreach (string name in new[] { "NewFunc", "Helper", "AsmTable", "gSong", "gText_Hello", "iconTiles", "iconPal", "gTMHMLearnsets" }) {
            Assert.InRange(symbols[name], 0x09600000, 0x09700000);
        }
        byte[] binary = File.ReadAllBytes(Path.Combine(dpe, "build", "output.bin"));
        Assert.Equal(binary, File.ReadAllBytes(Path.Combine(dpe, "test.gba")).Skip(0x1600000).Take(binary.Length));
    }

    [Fact]
    public void Objects_newer_than_their_source_are_reused_and_older_ones_rebuilt() {
        string dpe = Folders.Dpe();
        Folders.Write(dpe, "linker.ld", "SECTIONS { . = 0x09000000; .text : { *(.text) *(.rodata) } }\n");
        new Builder(dpe).Build();
        string main = Path.Combine(dpe, "build", "SRC_main.o");
        string helper = Path.Combine(dpe, "build", "SRC_battle_helper.o");
        File.WriteAllText(main, "not an object");
        File.SetLastWriteTime(Path.Combine(dpe, "src", "battle", "helper.c"), DateTime.Now.AddMinutes(1));
        byte[] oldHelper = File.ReadAllBytes(helper);
        File.WriteAllBytes(helper, new byte[0]);

        // SRC_main.o is newer than main.c, so it is kept as it is and the link fails on it.
        Assert.Throws<Exception>(() => new Builder(dpe).Build());
        Assert.Equal("not an object", File.ReadAllText(main));
        Assert.Equal(oldHelper, File.ReadAllBytes(helper));
    }

    [Fact]
    public void A_failing_tool_puts_its_message_into_the_log_and_the_build_fails() {
        string dpe = Folders.Dpe();
        Folders.Write(dpe, "src/main.c", "int NewFunc(int a) { return a +; }\n");
        string rom = Path.Combine(dpe, "BPRJ0.gba");
        Folders.Rom(rom, 0x1000, 0);
        StringBuilder log = new StringBuilder();
        DPETool.LogMessage = message => log.AppendLine(message);
        try {
            Assert.False(DPETool.Build(dpe, rom, 0x800));
        } finally {
            DPETool.LogMessage = null;
        }
        Assert.Contains("main.c:1:", log.ToString());
        Assert.Contains("error", log.ToString());
        Assert.Contains("Error during DPE build: arm-none-eabi-gcc failed", log.ToString());
        Assert.False(File.Exists(Path.Combine(dpe, "test.gba")));
    }
}
