using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DPE_Tool
{
    /// <summary>
    /// Puts build/output.bin into a copy of the ROM at the offset, applies the table files of the
    /// folder with the symbols of the link, and writes test.gba and offsets.ini.
    /// </summary>
    public class Inserter
    {
        public static Action<string> LogMessage;
        public static Action<int> ProgressUpdate;

        private const int RomBase = 0x08000000;
        // The table files, in the order they are applied.
        private static readonly string[] TableFiles = { "hooks", "repoints", "routinepointers", "functionrewrites", "repointall" };

        private readonly string workingDirectory;
        private readonly string romPath;
        private int offset;

        public Inserter(string workingDirectory, int offset, string romPath)
        {
            this.workingDirectory = workingDirectory;
            this.offset = offset;
            this.romPath = romPath;
        }

        /// <summary>
        /// The binary, each table file, and the output files.
        /// </summary>
        public int GetTotalSteps()
        {
            return TableFiles.Length + 2;
        }

        /// <summary>
        /// Returns the first 4-aligned offset at or after start where size bytes of the ROM are
        /// all 0xFF, and inserts there from then on; 0 where there is none.
        /// </summary>
        public int FindFreeSpace(int size, int start)
        {
            byte[] rom = File.ReadAllBytes(romPath);
            for (int candidate = (start + 3) & ~3; candidate + size <= rom.Length; candidate += 4)
            {
                int end = candidate;
                while (end < candidate + size && rom[end] == 0xFF)
                {
                    end++;
                }
                if (end == candidate + size)
                {
                    offset = candidate;
                    return candidate;
                }
                // The next candidate is the first 4-aligned offset after the byte that isn't 0xFF.
                candidate = end & ~3;
            }
            return 0;
        }

        public void Insert(int progressBase)
        {
            int step = 0;
            Action nextStep = () => ProgressUpdate?.Invoke(progressBase + (1000 - progressBase) * ++step / GetTotalSteps());

            byte[] rom = File.ReadAllBytes(romPath);
            byte[] binary = File.ReadAllBytes(Path.Combine(workingDirectory, "build", "output.bin"));
            LogMessage?.Invoke($"Inserting build/output.bin ({binary.Length} bytes) at 0x{offset:X8}...");
            Array.Copy(binary, 0, rom, offset, binary.Length);
            nextStep();

            Dictionary<string, int> symbols = ReadSymbols();
            foreach (string table in TableFiles)
            {
                string path = Path.Combine(workingDirectory, table);
                if (File.Exists(path))
                {
                    LogMessage?.Invoke($"Applying {table}...");
                    ApplyTable(rom, table, File.ReadAllLines(path), symbols);
                }
                nextStep();
            }

            File.WriteAllBytes(Path.Combine(workingDirectory, "test.gba"), rom);
            File.WriteAllLines(Path.Combine(workingDirectory, "offsets.ini"),
                symbols.OrderBy(symbol => symbol.Value).Select(symbol => $"{symbol.Key}=0x{symbol.Value:X8}"));
            LogMessage?.Invoke("test.gba and offsets.ini written.");
            nextStep();
        }

        /// <summary>
        /// The symbols of the link, from lines such as "09000000 T NewFunc".
        /// </summary>
        private Dictionary<string, int> ReadSymbols()
        {
            Dictionary<string, int> symbols = new Dictionary<string, int>();
            string output = Builder.Run(workingDirectory, "arm-none-eabi-nm", "build/output.elf");
            foreach (string line in output.Split('\n'))
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 3)
                {
                    symbols[parts[2]] = (int)uint.Parse(parts[0], NumberStyles.HexNumber);
                }
            }
            return symbols;
        }

        private void ApplyTable(byte[] rom, string table, string[] lines, Dictionary<string, int> symbols)
        {
            // repointall keeps the places it found in generatedrepoints and reads them from there
            // on the next build.
            string cachePath = Path.Combine(workingDirectory, "generatedrepoints");
            List<string> cache = table == "repointall" && File.Exists(cachePath) ? File.ReadAllLines(cachePath).ToList() : new List<string>();
            int cached = cache.Count;

            for (int i = 0; i < lines.Length; i++)
            {
                string[] words = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    if (!symbols.TryGetValue(words[0], out int symbol))
                    {
                        throw new Exception($"the link has no symbol {words[0]}");
                    }
                    int address = ParseAddress(words[1]);
                    switch (table)
                    {
                        case "hooks":
                            WriteHook(rom, address, int.Parse(words[2]), symbol + 1);
                            break;
                        case "repoints":
                            WriteWord(rom, address, symbol + (words.Length > 2 ? ParseNumber(words[2]) : 0));
                            break;
                        case "routinepointers":
                            WriteWord(rom, address, symbol + 1);
                            break;
                        case "functionrewrites":
                            bool isThumb = words[3] == "1" || words[3].Equals("True", StringComparison.OrdinalIgnoreCase);
                            WriteHook(rom, address, int.Parse(words[2]), symbol + (isThumb ? 1 : 0));
                            break;
                        case "repointall":
                            List<string> places = cache.Where(place => place.Split(' ')[0] == words[0]).ToList();
                            if (places.Count == 0)
                            {
                                places = FindPointers(rom, RomBase + address).Select(place => $"{words[0]} {place:X}").ToList();
                                cache.AddRange(places);
                            }
                            foreach (string place in places)
                            {
                                WriteWord(rom, ParseAddress(place.Split(' ')[1]), symbol);
                            }
                            LogMessage?.Invoke($"{words[0]}: {places.Count} pointers repointed.");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception($"{table} line {i + 1}: {ex.Message}");
                }
            }

            if (cache.Count > cached)
            {
                File.WriteAllLines(cachePath, cache);
            }
        }

        /// <summary>
        /// A Thumb jump through register rN: ldr rN, [pc, #x]; bx rN; the word 4-aligned after it.
        /// </summary>
        private static void WriteHook(byte[] rom, int address, int register, int target)
        {
            if (register < 0 || register > 7)
            {
                throw new FormatException($"register r{register} is not one of r0 to r7");
            }
            address &= ~1;
            bool aligned = (address & 3) == 0;
            WriteHalfword(rom, address, 0x4800 | register << 8 | (aligned ? 0 : 1));
            WriteHalfword(rom, address + 2, 0x4700 | register << 3);
            if (!aligned)
            {
                WriteHalfword(rom, address + 4, 0);
            }
            WriteWord(rom, address + (aligned ? 4 : 6), target);
        }

        /// <summary>
        /// The 4-aligned places of the ROM that hold the pointer.
        /// </summary>
        private static IEnumerable<int> FindPointers(byte[] rom, int pointer)
        {
            for (int i = 0; i + 4 <= rom.Length; i += 4)
            {
                if (BitConverter.ToInt32(rom, i) == pointer)
                {
                    yield return i;
                }
            }
        }

        private static void WriteHalfword(byte[] rom, int address, int value)
        {
            rom[address] = (byte)value;
            rom[address + 1] = (byte)(value >> 8);
        }

        private static void WriteWord(byte[] rom, int address, int value)
        {
            WriteHalfword(rom, address, value);
            WriteHalfword(rom, address + 2, value >> 16);
        }

        /// <summary>
        /// Hex, with or without 0x, as a ROM address (08012345) or a file offset (12345).
        /// </summary>
        private static int ParseAddress(string text)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }
            int address = int.Parse(text, NumberStyles.HexNumber);
            return address >= RomBase ? address - RomBase : address;
        }

        private static int ParseNumber(string text)
        {
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToInt32(text, 16) : int.Parse(text);
        }
    }
}
