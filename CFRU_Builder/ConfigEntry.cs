using System.Text.RegularExpressions;

namespace CFRU_Builder {
    /// <summary>
    /// config.hの#define一行分の設定項目
    /// </summary>
    public class ConfigEntry {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Comment { get; set; }
        // 行頭が//でコメントアウトされているか
        public bool IsCommented { get; set; }
        public bool IsValueType { get; set; }
        public string Category { get; set; }
        // コメントがない項目は既定で表示しない
        public bool IsHiddenByDefault => string.IsNullOrWhiteSpace(Comment);

        // 保存時に行を組み立て直すための、元の行の番号とその分解結果
        internal int LineIndex;
        internal Match Line;
    }
}
