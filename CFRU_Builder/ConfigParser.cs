using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CFRU_Builder {
    /// <summary>
    /// config.hの#defineを読み込み、変更した項目の行だけを書き戻す
    /// </summary>
    public class ConfigParser {
        // 字下げ、コメントアウトの//、"#define "、名前、空白、値、行末の空白と//コメント
        private static readonly Regex DefineLine = new Regex(@"^(\s*)(//\s*)?(#define\s+)(\w+)(\s*)(.*?)(\s*(?://(.*))?)$");
        // ブロックコメントだけの行はカテゴリの始まり
        private static readonly Regex CategoryLine = new Regex(@"^\s*/\*(.*)\*/\s*$");

        private string filePath;
        // 改行コードは行末に残し、保存時に元のまま戻す
        private string[] lines = new string[0];

        public List<ConfigEntry> Entries { get; } = new List<ConfigEntry>();

        public void LoadConfigFile(string path) {
            filePath = path;
            // UTF-8のBOMは文字として残るので、書き戻しても消えない
            lines = Encoding.UTF8.GetString(File.ReadAllBytes(path)).Split('\n');
            Entries.Clear();

            string category = "";
            for (int i = 0; i < lines.Length; i++) {
                string line = lines[i].TrimEnd('\r').TrimStart('\uFEFF');
                Match categoryMatch = CategoryLine.Match(line);
                if (categoryMatch.Success) {
                    category = categoryMatch.Groups[1].Value.Trim('=', '*', '/', ' ');
                    continue;
                }

                Match match = DefineLine.Match(line);
                if (!match.Success) continue;

                Entries.Add(new ConfigEntry {
                    Name = match.Groups[4].Value,
                    Value = match.Groups[6].Value,
                    Comment = match.Groups[8].Value.Trim(),
                    IsCommented = match.Groups[2].Success,
                    IsValueType = match.Groups[6].Value.Length > 0,
                    Category = category,
                    LineIndex = i,
                    Line = match
                });
            }
        }

        /// <summary>
        /// 項目の行だけをIsCommented、Name、Valueから書き直す。pathがnullなら読み込んだファイルに保存する。
        /// </summary>
        public void SaveConfigFile(string path) {
            string[] output = (string[])lines.Clone();
            foreach (ConfigEntry entry in Entries) {
                GroupCollection parts = entry.Line.Groups;
                // 元からコメントアウトされていた行は、その//をそのまま使う
                string commentOut = entry.IsCommented ? (parts[2].Success ? parts[2].Value : "//") : "";
                string line = parts[1].Value + commentOut + parts[3].Value + entry.Name + parts[5].Value + (entry.IsValueType ? entry.Value : "") + parts[7].Value;
                string original = lines[entry.LineIndex];
                output[entry.LineIndex] = (original.StartsWith("\uFEFF", StringComparison.Ordinal) ? "\uFEFF" : "") + line + (original.EndsWith("\r") ? "\r" : "");
            }
            File.WriteAllBytes(path ?? filePath, Encoding.UTF8.GetBytes(string.Join("\n", output)));
        }

        public List<string> GetCategories() {
            return Entries.Select(entry => entry.Category).Where(category => category != "").Distinct().ToList();
        }

        public List<ConfigEntry> GetEntriesByCategory(string category) {
            return Entries.Where(entry => entry.Category == category).ToList();
        }
    }
}
