using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;

/// <summary>Folders, ROMs and sources that the tests write.</summary>
static class Folders {
    // The ROMs are 32 MB each, so a run removes the folders of the run before it.
    static readonly string Root = Path.Combine(Path.GetTempPath(), "cfru-builder-test");

    // The stand-ins of stubs/ go first on PATH, as the README's commands put them.
    static Folders() {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
        Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        if (Directory.Exists(Root)) Directory.Delete(Root, true);
    }

    public static string Temp() {
        string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static void Write(string dir, string file, string text) {
        string path = Path.Combine(dir, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>A DPE folder with a source of every kind.</summary>
    public static string Dpe() {
        string dir = Temp();
        Write(dir, "include/species.h", "#define SPECIES_NONE 0\n#define SPECIES_BULBASAUR 1\n#define SPECIES_PIKACHU 25\n");
        Write(dir, "src/main.c", "extern void GameFunc(int x);\nint Helper(int a);\nint NewFunc(int a) { GameFunc(a); return Helper(a) + 1; }\n");
        Write(dir, "src/battle/helper.c", "int Helper(int a) { return a * 3; }\n");
        Write(dir, "BPRJ.ld", "GameFunc = 0x08000101;\n");
        Write(dir, "assembly/table.s", ".align 2\n.global AsmTable\nAsmTable:\n.word 0x12345678, 0\n");
        Write(dir, "audio/song.s", ".align 2\n.global gSong\ngSong:\n.byte 1, 2, 3, 4\n");
        // The include resolves against the folder, whatever the current directory.
        Write(dir, "include/strings.h", "#define SAY_HELLO\n");
        Write(dir, "strings/text.string", "#include \"include/strings.h\"\n#org @gText_Hello\n#ifdef SAY_HELLO\nHELLO\n#endif\n");
        Write(dir, "src/tm_compatibility/1.txt", "TM01: Focus Punch\nBULBASAUR\nSPECIES_PIKACHU\n");
        Write(dir, "src/tutor_compatibility/2.txt", "PIKACHU\n");
        Directory.CreateDirectory(Path.Combine(dir, "graphics"));
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "icon.png"), Path.Combine(dir, "graphics", "icon.png"));
        return dir;
    }

    /// <summary>A base ROM of 4 KB of zeros, in a folder of its own.</summary>
    public static string BaseRom() {
        string rom = Path.Combine(Temp(), "base.gba");
        Rom(rom, 0x1000, 0);
        return rom;
    }

    /// <summary>A ROM of size bytes of fill.</summary>
    public static byte[] Rom(string path, int size, byte fill) {
        byte[] rom = Enumerable.Repeat(fill, size).ToArray();
        File.WriteAllBytes(path, rom);
        return rom;
    }

    /// <summary>offsets.ini as NAME to address.</summary>
    public static Dictionary<string, int> Offsets(string dir) {
        return File.ReadAllLines(Path.Combine(dir, "offsets.ini")).Select(line => line.Split('='))
            .ToDictionary(pair => pair[0], pair => Convert.ToInt32(pair[1], 16));
    }

    public static void Chmod(string file) {
        Process.Start("chmod", $"+x \"{file}\"").WaitForExit();
    }
}
