using System.Windows.Forms;

namespace CFRU_Builder {
    /// <summary>
    /// フォルダ選択ダイアログ。FolderBrowserDialogを使う。
    /// </summary>
    public class FolderSelectDialog {
        public string Title { get; set; }
        public string Path { get; set; }

        public DialogResult ShowDialog(IWin32Window owner) {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
                dialog.Description = Title;
                dialog.SelectedPath = Path ?? "";
                DialogResult result = dialog.ShowDialog(owner);
                if (result == DialogResult.OK) {
                    Path = dialog.SelectedPath;
                }
                return result;
            }
        }
    }
}
