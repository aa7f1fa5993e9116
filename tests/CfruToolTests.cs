/*
 * Drives the main window end to end, filling its text boxes, clicking its buttons and waiting on
 * the log text, then checks the files the CFRU and DPE builds leave on disk. Cfru() lays out the
 * small CFRU folder the build tests start from. The DPE build runs on the CFRU build's test.gba,
 * so its output must hold both inserted binaries and the CFRU hook.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>The CFRU build and clean from the window, and the DPE build on top of it.</summary>
public class CfruToolTests {
    /// <summary>
    /// The hooks line asks for a hook to CfruFunc at ROM offset 0x2000 through register 0.
    /// </summary>
    static string Cfru() {
        string dir = Folders.Temp();
        Folders.Write(dir, "src/cfru.c", "int CfruFunc(int a) { return a - 1; }\n");
        Folders.Write(dir, "assembly/cfru.s", ".align 2\n.global CfruData\nCfruData:\n.word 7\n");
        // [TRAINER1_CLASS] is known to CFRU's string converter only; the include resolves against
        // the folder.
        Folders.Write(dir, "include/cfru.h", "#define CFRU_NAMES\n");
        // The text between #ifdef and #endif is emitted only if the define from the included
        // header is seen.
        Folders.Write(dir, "strings/cfru.string", "#include \"include/cfru.h\"\n#org @gText_Cfru\n#ifdef CFRU_NAMES\n[TRAINER1_CLASS]\n#endif\n");
        Folders.Write(dir, "hooks", "CfruFunc 2000 0\n");
        return dir;
    }

    /// <summary>
    /// The DPE build must start from the CFRU output rather than the base ROM, as the last log
    /// check shows.
    /// </summary>
    [Fact]
    public void Cfru_build_then_dpe_build_on_top_of_it() {
        string cfru = Cfru();
        string dpe = Folders.Dpe();
        string rom = Folders.BaseRom();
        Ui.Run(form => {
            Ui.Find<TextBox>(form, "txtRomPath").Text = rom;
            Ui.Find<TextBox>(form, "txtCfruPath").Text = cfru;
            Ui.Find<TextBox>(form, "txtDpePath").Text = dpe;
            ProgressBar progress = Ui.Find<ProgressBar>(form, "progressBar");
            int highest = 0;
            Ui.Click(form, "btnBuildCfru");
            // The progress value is taken on every poll, so a value above zero during the build
            // counts even if the bar is reset before the log shows the output ROM.
            Ui.WaitFor(() => { highest = Math.Max(highest, progress.Value); return Ui.Log(form).Contains("Output ROM:"); }, () => Ui.Log(form));
            Assert.Contains("CFRU build completed successfully!", Ui.Log(form));
            Assert.Contains($"Output ROM: {Path.Combine(cfru, "test.gba")}", Ui.Log(form));
            Assert.True(highest > 0);

            Ui.ClickAndWait(form, "btnBuildDpe", "DPE build completed successfully!");
            Assert.Contains($"Using existing CFRU-applied ROM: {Path.Combine(cfru, "test.gba")}", Ui.Log(form));
        });

        // BPRJ0.gba in the CFRU folder must be exactly 32 MiB, 0x2000000 bytes.
        Assert.Equal(32 * 1024 * 1024, new FileInfo(Path.Combine(cfru, "BPRJ0.gba")).Length);
        Assert.Contains("0xFD, 0x1C", File.ReadAllText(Path.Combine(cfru, "strings", "cfru.s")));
        byte[] test = File.ReadAllBytes(Path.Combine(dpe, "test.gba"));
        byte[] cfruBinary = File.ReadAllBytes(Path.Combine(cfru, "build", "output.bin"));
        byte[] dpeBinary = File.ReadAllBytes(Path.Combine(dpe, "build", "output.bin"));
        // The CFRU binary must sit at file offset 0x1000000 and the DPE binary at 0x1600000, so
        // the second insertion left the first intact.
        Assert.Equal(cfruBinary, test.Skip(0x1000000).Take(cfruBinary.Length));
        Assert.Equal(dpeBinary, test.Skip(0x1600000).Take(dpeBinary.Length));
        // The word after the two hook instructions at 0x2000 holds CfruFunc's address plus one,
        // the Thumb bit. Finding it in the DPE output shows the CFRU hook survived the second
        // build.
        Assert.Equal(Folders.Offsets(cfru)["CfruFunc"] + 1, BitConverter.ToInt32(test, 0x2004));
    }

    /// <summary>
    /// Every file is created empty, because only whether it exists is checked; image and sound
    /// objects and BPRJ0.gba must outlive both cleans.
    /// </summary>
    [Fact]
    public void Clean_removes_the_outputs_but_image_and_audio_objects() {
        string[] outputs = { "test.gba", "generatedrepoints", "offsets.ini", "build/SRC_main.o", "build/output.elf", "build/output.bin" };
        string[] kept = { "build/IMG_icon.o", "build/SND_song.o", "BPRJ0.gba" };
        string cfru = Folders.Temp(), dpe = Folders.Temp();
        foreach (string file in outputs.Concat(kept)) {
            Folders.Write(cfru, file, "");
            Folders.Write(dpe, file, "");
        }
        Ui.Run(form => {
            Ui.Find<TextBox>(form, "txtCfruPath").Text = cfru;
            Ui.Find<TextBox>(form, "txtDpePath").Text = dpe;
            Ui.ClickAndWait(form, "btnCleanCfru", "CFRU build files cleaned successfully.");
            Ui.ClickAndWait(form, "btnCleanDpe", "DPE build files cleaned successfully.");
        });
        foreach (string dir in new[] { cfru, dpe }) {
            Assert.DoesNotContain(outputs, file => File.Exists(Path.Combine(dir, file)));
            Assert.All(kept, file => Assert.True(File.Exists(Path.Combine(dir, file))));
        }
    }

    /// <summary>
    /// An offset that is not hex fails the build, and a missing ROM path is refused; neither run
    /// may create BPRJ0.gba.
    /// </summary>
    [Fact]
    public void A_bad_offset_or_a_missing_rom_is_logged_and_nothing_is_copied() {
        string cfru = Cfru();
        string rom = Folders.BaseRom();
        Ui.Run(form => {
            Ui.Find<TextBox>(form, "txtRomPath").Text = rom;
            Ui.Find<TextBox>(form, "txtCfruPath").Text = cfru;
            Ui.Find<TextBox>(form, "txtCfruOffset").Text = "zz";
            Ui.ClickAndWait(form, "btnBuildCfru", "Build failed: Invalid offset format: zz");
            Ui.Find<TextBox>(form, "txtRomPath").Text = rom + ".missing";
            Ui.ClickAndWait(form, "btnBuildCfru", "Error: Please select a valid ROM file.");
        });
        Assert.False(File.Exists(Path.Combine(cfru, "BPRJ0.gba")));
    }
}
