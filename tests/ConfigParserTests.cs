/*
 * Loads a config.h with a byte order mark, one CRLF line, odd spacing and a define after code.
 * Checks how lines become entries, and that saving rewrites only the lines of edited entries.
 */
using System.IO;
using System.Linq;
using System.Text;
using CFRU_Builder;
using Xunit;

/// <summary>The rules of config.h that the Config tab rests on.</summary>
public class ConfigParserTests {
    /// <summary>
    /// Lines before any header fall in the empty category. A header's name drops the =, * and /
    /// around it. A line with code before its // is no entry, so only four entries result.
    /// </summary>
    const string Config =
        "\uFEFF#define FIRST //!First\n" +
        "/* =*= Spaced Name /=*/\r\n" +
        "  // #define INDENTED  (1 << 3)\t// Shifted \n" +
        "#define  ODD_SPACING\t7\n" +
        "/*===== Battle Options =====*/\n" +
        "#define BATTLE //In battle\n" +
        "int notADefine; // #define NOT_AN_ENTRY\n";

    static ConfigParser Load(out string path) {
        path = Path.Combine(Folders.Temp(), "config.h");
        File.WriteAllBytes(path, Encoding.UTF8.GetBytes(Config));
        ConfigParser parser = new ConfigParser();
        parser.LoadConfigFile(path);
        return parser;
    }

    [Fact]
    public void Entries_take_their_category_name_value_comment_and_state_from_their_line() {
        ConfigParser parser = Load(out _);
        Assert.Equal(new[] { "Spaced Name", "Battle Options" }, parser.GetCategories());
        Assert.Equal(new[] { "FIRST" }, parser.GetEntriesByCategory("").Select(entry => entry.Name));
        Assert.Equal(new[] { "INDENTED", "ODD_SPACING" }, parser.GetEntriesByCategory("Spaced Name").Select(entry => entry.Name));

        ConfigEntry first = parser.Entries[0], indented = parser.Entries[1], odd = parser.Entries[2];
        // FIRST has no value, so IsValueType is false, and the parser keeps the comment's leading
        // !.
        Assert.Equal((false, false, "!First"), (first.IsCommented, first.IsValueType, first.Comment));
        Assert.Equal((true, true, "(1 << 3)", "Shifted"), (indented.IsCommented, indented.IsValueType, indented.Value, indented.Comment));
        // ODD_SPACING has no comment, which makes it hidden by default.
        Assert.Equal(("7", true), (odd.Value, odd.IsHiddenByDefault));
        Assert.Equal(4, parser.Entries.Count);
    }

    [Fact]
    public void Saving_rewrites_changed_entries_and_keeps_every_other_byte() {
        ConfigParser parser = Load(out string path);
        // Saving to null writes back to the loaded path, byte for byte when nothing changed, the
        // byte order mark and CRLF included.
        parser.SaveConfigFile(null);
        Assert.Equal(Encoding.UTF8.GetBytes(Config), File.ReadAllBytes(path));

        parser.Entries[0].IsCommented = true;
        parser.Entries[1].IsCommented = false;
        parser.Entries[1].Value = "8";
        parser.Entries[2].IsCommented = true;
        string copy = path + ".copy";
        parser.SaveConfigFile(copy);
        // Commenting prepends // with no space. Uncommenting drops "// " but keeps the
        // indentation. A new value replaces only the old one, keeping the two spaces after the
        // name. Saving to another path leaves the original untouched.
        Assert.Equal(Encoding.UTF8.GetBytes(Config
            .Replace("#define FIRST", "//#define FIRST")
            .Replace("// #define INDENTED  (1 << 3)", "#define INDENTED  8")
            .Replace("#define  ODD_SPACING", "//#define  ODD_SPACING")), File.ReadAllBytes(copy));
        Assert.Equal(Encoding.UTF8.GetBytes(Config), File.ReadAllBytes(path));
    }
}
