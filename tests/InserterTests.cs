/*
 * Runs the DPE build and Inserter directly on a made-up ROM. Folder writes every table file and a
 * ROM whose 0xFF bytes start at 0x80002. Build routes the static log callback into a
 * StringBuilder. The checks read test.gba word by word against the symbol addresses from the
 * link's offsets.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DPE_Tool;
using Xunit;

/// <summary>Putting the build into the ROM with the table files.</summary>
public class InserterTests {
    /// <summary>
    /// The old table's GBA address: file offset 0x1000 in the ROM mapped at 0x08000000.
    /// </summary>
    const int OldTable = 0x08001000;

    static int Word(byte[] rom, int at) => BitConverter.ToInt32(rom, at);

    static int Half(byte[] rom, int at) => BitConverter.ToUInt16(rom, at);

    /// <summary>A DPE folder with every table file, and its base ROM: zeros, the old table's
    /// pointer at 0x100, 0x204 and (not 4-aligned) 0x302, and 0xFF from 0x80002 on.</summary>
    static string Folder(out string rom) {
        string dpe = Folders.Dpe();
        // The hooks file mixes a comment, a blank line, a plain file offset and a 0x08-prefixed
        // address.
        Folders.Write(dpe, "hooks", "# a comment\n\nNewFunc 2000 3\nHelper 0x08002012 1\n");
        Folders.Write(dpe, "repoints", "AsmTable 3000\nAsmTable 3004 8\n");
        Folders.Write(dpe, "routinepointers", "NewFunc 08003008\n");
        Folders.Write(dpe, "functionrewrites", "Helper 4000 2 True\ngSong 4010 1 0\n");
        Folders.Write(dpe, "repointall", "gSong 1000\n");
        rom = Path.Combine(dpe, "BPRJ0.gba");
        byte[] bytes = Folders.Rom(rom, 0x100000, 0xFF);
        Array.Clear(bytes, 0, 0x80002);
        foreach (int at in new[] { 0x100, 0x204, 0x302 }) BitConverter.GetBytes(OldTable).CopyTo(bytes, at);
        File.WriteAllBytes(rom, bytes);
        return dpe;
    }

    /// <summary>
    /// LogMessage is static, so it is cleared in finally to keep later builds from writing into
    /// this log.
    /// </summary>
    static bool Build(string dpe, string rom, int offset, bool searchFreeSpace, StringBuilder log) {
        DPETool.LogMessage = message => log.AppendLine(message);
        try {
            return DPETool.Build(dpe, rom, offset, searchFreeSpace);
        } finally {
            DPETool.LogMessage = null;
        }
    }

    [Fact]
    public void Insertion_goes_to_the_free_space_found_and_applies_every_table() {
        string dpe = Folder(out string rom);
        byte[] before = File.ReadAllBytes(rom);
        StringBuilder log = new StringBuilder();
        Assert.True(Build(dpe, rom, 0x40000, true, log), log.ToString());

        // The search starts at 0x40000. The first 0xFF byte is 0x80002, so the first 4-aligned
        // free offset is 0x80004, where the lowest linked symbol must land, at 0x08080004.
        Assert.Contains("Found free space at offset: 0x00080004", log.ToString());
        // The base ROM stays unchanged; only test.gba receives the patches.
        Assert.Equal(before, File.ReadAllBytes(rom));
        byte[] test = File.ReadAllBytes(Path.Combine(dpe, "test.gba"));
        byte[] binary = File.ReadAllBytes(Path.Combine(dpe, "build", "output.bin"));
        Assert.Equal(binary, test.Skip(0x80004).Take(binary.Length));
        var symbols = Folders.Offsets(dpe);
        Assert.Equal(0x08080004, symbols.Values.Where(address => address >= 0x08080000).Min());

        // 4-aligned hook: ldr r3, [pc, #0]; bx r3; the word.
        Assert.Equal(new[] { 0x4B00, 0x4718 }, new[] { Half(test, 0x2000), Half(test, 0x2002) });
        Assert.Equal(symbols["NewFunc"] + 1, Word(test, 0x2004));
        // Hook at 2 (mod 4): ldr r1, [pc, #4]; bx r1; filler; the word 4-aligned.
        Assert.Equal(new[] { 0x4901, 0x4708 }, new[] { Half(test, 0x2012), Half(test, 0x2014) });
        // Trace: at 0x2012 the Thumb pc reads as (0x2012 + 4) rounded down to 4, which is 0x2014,
        // and 0x2014 + 4 is 0x2018.
        Assert.Equal(symbols["Helper"] + 1, Word(test, 0x2018));
        Assert.Equal(symbols["AsmTable"], Word(test, 0x3000));
        Assert.Equal(symbols["AsmTable"] + 8, Word(test, 0x3004));
        Assert.Equal(symbols["NewFunc"] + 1, Word(test, 0x3008));
        // The Helper rewrite marked True gets an r2 stub with the Thumb bit set. The gSong line
        // ending in 0 gets the plain address, 4 bytes past its offset.
        Assert.Equal(new[] { 0x4A00, 0x4710 }, new[] { Half(test, 0x4000), Half(test, 0x4002) });
        Assert.Equal(symbols["Helper"] + 1, Word(test, 0x4004));
        Assert.Equal(symbols["gSong"], Word(test, 0x4014));
        // Each 4-aligned word equal to OldTable becomes gSong's address, while the unaligned copy
        // at 0x302 stays. The places changed are written to generatedrepoints as hex offsets.
        Assert.Equal(new[] { symbols["gSong"], symbols["gSong"], OldTable }, new[] { 0x100, 0x204, 0x302 }.Select(at => Word(test, at)));
        Assert.Equal(new[] { "gSong 100", "gSong 204" }, File.ReadAllLines(Path.Combine(dpe, "generatedrepoints")));
    }

    [Fact]
    public void Repointall_reads_the_places_from_generatedrepoints_once_they_are_there() {
        string dpe = Folder(out string rom);
        Assert.True(Build(dpe, rom, 0x80004, false, new StringBuilder()));
        File.WriteAllText(Path.Combine(dpe, "generatedrepoints"), "gSong 308\n");
        new Inserter(dpe, 0x80004, rom).Insert(0);
        byte[] test = File.ReadAllBytes(Path.Combine(dpe, "test.gba"));
        Assert.Equal(new[] { OldTable, OldTable, Folders.Offsets(dpe)["gSong"] }, new[] { 0x100, 0x204, 0x308 }.Select(at => Word(test, at)));
    }

    [Fact]
    public void Free_space_is_the_first_4_aligned_run_of_0xFF_or_none() {
        string dpe = Folder(out string rom);
        Inserter inserter = new Inserter(dpe, 0, rom);
        // Trace: from 0x40001 the first fit is 0x80004. 0x90000 is already free and aligned. A
        // 0x80000-byte run can't fit, since 0x100000 - 0x80004 is only 0x7FFFC, so 0 means none.
        Assert.Equal(0x80004, inserter.FindFreeSpace(0x100, 0x40001));
        Assert.Equal(0x90000, inserter.FindFreeSpace(0x100, 0x90000));
        Assert.Equal(0, inserter.FindFreeSpace(0x80000, 0));

        StringBuilder log = new StringBuilder();
        Assert.False(Build(dpe, rom, 0xF0000, true, log));
        Assert.Contains("Error: Could not find enough free space.", log.ToString());
    }

    [Fact]
    public void A_table_line_with_an_unknown_symbol_stops_the_insertion() {
        string dpe = Folder(out string rom);
        Folders.Write(dpe, "routinepointers", "NewFunc 3008\nMissingFunc 300C\n");
        StringBuilder log = new StringBuilder();
        Assert.False(Build(dpe, rom, 0x80004, false, log));
        // The error names the table file and its line counted from 1, and no test.gba is written.
        Assert.Contains("Error during DPE build: routinepointers line 2: the link has no symbol MissingFunc", log.ToString());
        Assert.False(File.Exists(Path.Combine(dpe, "test.gba")));
    }
}
