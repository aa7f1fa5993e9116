/*
 * Builds a ROM in two stages and edits the CFRU compile-time config. The CFRU stage copies the
 * chosen base ROM into the CFRU folder as BPRJ0.gba, pads it to 32MB and runs the CFRU build on a
 * worker thread. The DPE stage picks a source ROM (the CFRU test.gba if present, else the base
 * ROM), copies and pads it the same way in the DPE folder, and builds it. Messages from any thread
 * go into a concurrent queue that a UI timer drains into the log box, and progress reports pass
 * through a filter that only moves the bar forward. The config tab parses src/config.h from the
 * CFRU folder, shows one category at a time as check boxes and value boxes, and writes edits back
 * into the parsed entries before saving.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;

namespace CFRU_Builder {
    public partial class Form1: Form {
        /// <summary>
        /// Filled by LoadSettings and written back from the controls by SaveSettings, which runs on
        /// closing and after every build attempt, including failed ones.
        /// </summary>
        private Settings settings;
        /// <summary>
        /// Holds the CFRU folder's test.gba path after a successful CFRU build and is emptied by
        /// CFRU clean; the DPE build uses it as its second choice of source ROM.
        /// </summary>
        private string cfruBuiltRomPath = "";
        /// <summary>
        /// LogMessage fills this from any thread and ProcessLogQueue empties it on the UI thread,
        /// so build threads never touch txtLog directly.
        /// </summary>
        private readonly ConcurrentQueue<string> logQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// A Windows Forms timer, so its Tick handler runs on the UI thread and may update
        /// controls.
        /// </summary>
        private Timer logTimer;
        /// <summary>
        /// Replaced with a fresh instance when the CFRU path changes; an empty Entries list is the
        /// signal that config.h still has to be read.
        /// </summary>
        private ConfigParser configParser;
        // config.hの値を保持する辞書
        private Dictionary<ConfigEntry, CheckBox> configCheckBoxes = new Dictionary<ConfigEntry, CheckBox>();
        // 値を持つ設定項目の値入力用テキストボックスを保持する辞書
        private Dictionary<ConfigEntry, TextBox> configTextBoxes = new Dictionary<ConfigEntry, TextBox>();
        // プログレスバーの表示更新で使用する値、プログレスバーの表示はマルチタスクで更新されるため、表示の後戻りを防ぐためのもの
        private int lastProgressValue = -1;

        /// <summary>
        /// InitializeComponent must run first because LoadSettings writes into the text boxes.
        /// InitializeConfigTab runs after LoadSettings, so filling txtCfruPath from settings does
        /// not fire TxtCfruPath_TextChanged.
        /// </summary>
        public Form1() {
            InitializeComponent();
            LoadSettings();
            InitializeLogTimer();
            // configタブの処理を初期化
            InitializeConfigTab();
        }

        /// <summary>
        /// Each tick moves at most 10 lines, so with a 100 ms interval a backlog drains at about
        /// 100 lines per second.
        /// </summary>
        private void InitializeLogTimer() {
            logTimer = new Timer();
            logTimer.Interval = 100;
            logTimer.Tick += ProcessLogQueue;
            logTimer.Start();
        }

        /// <summary>ログキューに溜まったログを一定幅(10行)分だけメインスレッドで処理</summary>
        private void ProcessLogQueue(object sender, EventArgs e) {
            // Returns at once on most ticks, when no builds are running.
            if (logQueue.IsEmpty) return;

            List<string> logs = new List<string>();
            while (logQueue.TryDequeue(out string log)) {
                logs.Add(log);
                // Caps the batch, so 25 queued lines show up as 10, 10 and 5 over three ticks.
                if (logs.Count >= 10) break;
            }

            if (logs.Count > 0) {
                // Appends the whole batch in one call with a trailing newline, so the next batch
                // starts on its own line.
                txtLog.AppendText(string.Join(Environment.NewLine, logs) + Environment.NewLine);
                txtLog.ScrollToCaret();
            }
        }

        /// <summary>
        /// Null settings fields become empty paths or the default offsets. Paths that are still
        /// blank then fall back to items next to the executable, but only if those exist on disk.
        /// </summary>
        private void LoadSettings() {
            settings = Settings.Load();
            txtRomPath.Text = settings.RomPath ?? "";
            txtCfruPath.Text = settings.CfruPath ?? "";
            txtDpePath.Text = settings.DpePath ?? "";
            // Used only when no offset was ever saved; a saved empty string is kept as it is.
            txtCfruOffset.Text = settings.CfruOffset ?? "0x1000000";
            txtDpeOffset.Text = settings.DpeOffset ?? "0x1600000";
            chkSearchFreeSpace.Checked = settings.SearchFreeSpace;

            // Set default values if empty. Search in the folder of this exe
            string currentDir = Application.StartupPath;
            // Runs only when the saved path is blank, and leaves the box empty if the default
            // folder is absent.
            if (string.IsNullOrWhiteSpace(txtCfruPath.Text)) {
                string defaultCfruPath = Path.Combine(currentDir, "CFRU-JP-dev");
                if (Directory.Exists(defaultCfruPath))
                    txtCfruPath.Text = defaultCfruPath;
            }
            if (string.IsNullOrWhiteSpace(txtDpePath.Text)) {
                string defaultDpePath = Path.Combine(currentDir, "DPE-JP-Gen9");
                if (Directory.Exists(defaultDpePath))
                    txtDpePath.Text = defaultDpePath;
            }
            if (string.IsNullOrWhiteSpace(txtRomPath.Text)) {
                string defaultRomPath = Path.Combine(currentDir, "BPRJ0.gba");
                if (File.Exists(defaultRomPath))
                    txtRomPath.Text = defaultRomPath;
            }
        }

        /// <summary>
        /// Stores the raw text of the boxes, so an invalid offset is saved as typed and fails only
        /// when a build parses it.
        /// </summary>
        private void SaveSettings() {
            settings.RomPath = txtRomPath.Text;
            settings.CfruPath = txtCfruPath.Text;
            settings.DpePath = txtDpePath.Text;
            settings.CfruOffset = txtCfruOffset.Text;
            settings.DpeOffset = txtDpeOffset.Text;
            settings.SearchFreeSpace = chkSearchFreeSpace.Checked;
            settings.Save();
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            // Runs before the base call, so settings are written even when a handler later cancels
            // the close.
            SaveSettings();
            base.OnFormClosing(e);
        }

        private void LogMessage(string message) {
            // Only log non-empty messages
            if (string.IsNullOrWhiteSpace(message)) return;

            // The time is taken when the message is queued, not when the timer shows it, so it
            // reflects when the event happened.
            string timestamp = DateTime.Now.ToString("[HH:mm:ss] ");
            logQueue.Enqueue(timestamp + message);
        }

        /// <summary>
        /// Converts "0x"-prefixed text as hex and anything else as decimal. For example,
        /// "0x1000000" gives 16777216, and "16777216" gives the same value. Null input, bad digits
        /// and values above int.MaxValue all end up as a FormatException, which the build handlers
        /// catch and log.
        /// </summary>
        private int ParseOffset(string offsetText) {
            try {
                if (offsetText.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) {
                    // Convert.ToInt32 with base 16 accepts the leading 0x, so the prefix does not
                    // need to be stripped.
                    return Convert.ToInt32(offsetText, 16);
                } else {
                    return Convert.ToInt32(offsetText);
                }
            } catch {
                throw new FormatException("Invalid offset format: " + offsetText);
            }
        }

        private void btnBrowseRom_Click(object sender, EventArgs e) {
            using (OpenFileDialog dialog = new OpenFileDialog()) {
                dialog.Filter = "GBA ROM files (*.gba)|*.gba|All files (*.*)|*.*";
                dialog.Title = "Select Base ROM";

                // 現在のディレクトリから開始
                if (!string.IsNullOrWhiteSpace(txtRomPath.Text)) {
                    // Opens the dialog in the folder of the current path and preselects its file
                    // name.
                    dialog.InitialDirectory = Path.GetDirectoryName(txtRomPath.Text);
                    dialog.FileName = Path.GetFileName(txtRomPath.Text);
                }

                if (dialog.ShowDialog() == DialogResult.OK) {
                    txtRomPath.Text = dialog.FileName;
                }
            }
        }

        private void btnBrowseCfru_Click(object sender, EventArgs e) {
            // The start folder is only set when the typed path exists, so the dialog never opens
            // on a missing directory.
            FolderSelectDialog dialog = new FolderSelectDialog();
            dialog.Title = "Select CFRU Directory";
            
            // 現在のディレクトリから開始
            if (!string.IsNullOrWhiteSpace(txtCfruPath.Text) && Directory.Exists(txtCfruPath.Text)) {
                dialog.Path = txtCfruPath.Text;
            }

            if (dialog.ShowDialog(this) == DialogResult.OK) {
                txtCfruPath.Text = dialog.Path;
            }
        }

        private void btnBrowseDpe_Click(object sender, EventArgs e) {
            FolderSelectDialog dialog = new FolderSelectDialog();
            dialog.Title = "Select DPE Directory";
            
            // 現在のディレクトリから開始
            if (!string.IsNullOrWhiteSpace(txtDpePath.Text) && Directory.Exists(txtDpePath.Text)) {
                dialog.Path = txtDpePath.Text;
            }

            if (dialog.ShowDialog(this) == DialogResult.OK) {
                txtDpePath.Text = dialog.Path;
            }
        }

        /// <summary>
        /// The tool callbacks are static members, so each CFRU build rebinds them to this form
        /// before running. Any exception inside the try block is logged, and the finally block
        /// always re-enables the controls, resets the bar and saves settings.
        /// </summary>
        private async void btnBuildCfru_Click(object sender, EventArgs e) {

            // Setup log callbacks
            CFRU_Tool.Inserter.LogMessage = (msg) => LogMessage(msg);
            CFRU_Tool.Inserter.ProgressUpdate = (progress) => UpdateProgress(progress);
            CFRU_Tool.Builder.LogMessage = (msg) => LogMessage(msg);
            CFRU_Tool.Builder.ProgressUpdate = (progress) => UpdateProgress(progress);

            if (string.IsNullOrWhiteSpace(txtRomPath.Text) || !File.Exists(txtRomPath.Text)) {
                LogMessage("Error: Please select a valid ROM file.");
                return;
            }

            if (string.IsNullOrWhiteSpace(txtCfruPath.Text) || !Directory.Exists(txtCfruPath.Text)) {
                LogMessage("Error: Please select a valid CFRU directory.");
                return;
            }

            try {
                SetButtonsEnabled(false);
                progressBar.Style = ProgressBarStyle.Blocks;
                progressBar.Value = 0;
                // Resetting the filter lets the new build report progress from zero; otherwise the
                // previous build's highest value would suppress every update.
                lastProgressValue = -1;

                LogMessage("Starting CFRU build...");
                string cfruDir = txtCfruPath.Text;
                string baseRomPath = txtRomPath.Text;
                // Parsed before any file is copied, so a bad offset aborts the build without
                // touching the CFRU folder.
                int offset = ParseOffset(txtCfruOffset.Text);
                bool searchFreeSpace = chkSearchFreeSpace.Checked;

                // Copy ROM to CFRU directory
                string cfruRomPath = Path.Combine(cfruDir, "BPRJ0.gba");
                LogMessage($"Copying ROM to CFRU directory: {cfruRomPath}");
                // Overwrites any BPRJ0.gba left in the folder, so each build starts from the
                // selected base ROM.
                File.Copy(baseRomPath, cfruRomPath, true);

                // Expand ROM to 32MB if it's smaller
                ExpandRomIfNeeded(cfruRomPath);

                // Execute CFRU build as background task to avoid UI freeze
                bool success = await Task.Run(() => {
                    // The await resumes on the UI thread, so the code after it may set controls
                    // and fields directly.
                    return CFRU_Tool.CFRUTool.Build(cfruDir, cfruRomPath, offset, searchFreeSpace);
                });

                if (success) {
                    // The output path is composed from the folder rather than reported by the
                    // build, and it becomes the DPE build's second-choice source.
                    cfruBuiltRomPath = Path.Combine(cfruDir, "test.gba");
                    LogMessage("CFRU build completed successfully!");
                    LogMessage($"Output ROM: {cfruBuiltRomPath}");
                } else {
                    LogMessage("CFRU build failed. Check the log for details.");
                }
            } catch (Exception ex) {
                LogMessage($"Build failed: {ex.Message}");
            } finally {
                SetButtonsEnabled(true);
                // The bar returns to zero even after success, so the final progress is visible
                // only while the build runs.
                progressBar.Value = 0;
                SaveSettings();
            }
        }

        /// <summary>プログレスバーの表示値を後戻りしない形に設定する</summary>
        private void UpdateProgress(int progress) {
            // Drops any report that is not above the last accepted one; for example, after 300 a
            // later 250 is ignored.
            if (progress <= lastProgressValue) return;
            lastProgressValue = progress;

            // ProgressBar.Valueへの値の設定は、minimum <= value <= maximumの制約がある
            // InvokeRequiredはUIスレッド以外でtrueとなるので、Invokeメソッドでアクションを投げる
            if (progressBar.InvokeRequired) {
                // Invoke blocks the worker until the UI thread applies the value, and the clamp
                // keeps it in range. For example, 1200 becomes 1000, the Maximum set in the
                // designer.
                progressBar.Invoke(new Action(() => {
                    if (progressBar.Value < progress) {
                        progressBar.Value = Math.Min(progressBar.Maximum, Math.Max(progressBar.Minimum, progress));
                    }
                }));
                return;
            }

            if (progressBar.Value < progress) {
                progressBar.Value = Math.Min(progressBar.Maximum, Math.Max(progressBar.Minimum, progress));
            }
        }

        /// <summary>
        /// Checks sources in a fixed order. The test.gba on disk in the CFRU folder wins even if it
        /// came from an earlier session, then this session's recorded output, then the base ROM
        /// with a warning. With none of them the build stops before anything is copied.
        /// </summary>
        private async void btnBuildDpe_Click(object sender, EventArgs e) {
            if (string.IsNullOrWhiteSpace(txtDpePath.Text) || !Directory.Exists(txtDpePath.Text)) {
                LogMessage("Error: Please select a valid DPE directory.");
                return;
            }

            string sourceRomPath = "";

            // Try to get ROM from different sources in order of priority
            // 1. First check if CFRU has been built (test.gba in CFRU dir)
            string cfruTestPath = Path.Combine(txtCfruPath.Text, "test.gba");
            if (File.Exists(cfruTestPath)) {
                sourceRomPath = cfruTestPath;
                LogMessage($"Using existing CFRU-applied ROM: {sourceRomPath}");
            }
            // 2. Check if we just built CFRU in this session
            else if (!string.IsNullOrWhiteSpace(cfruBuiltRomPath) && File.Exists(cfruBuiltRomPath)) {
                sourceRomPath = cfruBuiltRomPath;
                LogMessage($"Using CFRU-applied ROM: {sourceRomPath}");
            }
            // 3. Fall back to base ROM if available
            else if (!string.IsNullOrWhiteSpace(txtRomPath.Text) && File.Exists(txtRomPath.Text)) {
                sourceRomPath = txtRomPath.Text;
                LogMessage($"Warning: CFRU has not been built yet. Using base ROM: {sourceRomPath}");
            }
            // 4. No ROM available
            else {
                LogMessage("Error: Please build CFRU first or select a valid ROM file.");
                return;
            }

            try {
                SetButtonsEnabled(false);
                progressBar.Style = ProgressBarStyle.Blocks;
                progressBar.Value = 0;
                lastProgressValue = -1;

                LogMessage("Starting DPE build...");
                string dpeDir = txtDpePath.Text;
                // Parsed inside the try block, so an invalid offset is logged as a build failure
                // and the finally block re-enables the controls.
                int offset = ParseOffset(txtDpeOffset.Text);
                bool searchFreeSpace = chkSearchFreeSpace.Checked;

                // Copy ROM to DPE directory
                string dpeRomPath = Path.Combine(dpeDir, "BPRJ0.gba");
                LogMessage($"Copying ROM to DPE directory: {dpeRomPath}");
                // The source is copied, never moved, so the CFRU output or the base ROM stays
                // untouched for later builds.
                File.Copy(sourceRomPath, dpeRomPath, true);

                // Expand ROM to 32MB if needed
                ExpandRomIfNeeded(dpeRomPath);

                // Setup log callbacks
                DPE_Tool.DPETool.LogMessage = (msg) => LogMessage(msg);
                // Rebinds the static DPE callbacks on every build, as the CFRU handler does for
                // its tools.
                DPE_Tool.Builder.LogMessage = (msg) => LogMessage(msg);
                DPE_Tool.Builder.ProgressUpdate = (progress) => UpdateProgress(progress);
                DPE_Tool.Inserter.LogMessage = (msg) => LogMessage(msg);
                DPE_Tool.Inserter.ProgressUpdate = (progress) => UpdateProgress(progress);
                
                // Execute DPE build as background task to avoid UI freeze
                bool success = await Task.Run(() => {
                    return DPE_Tool.DPETool.Build(dpeDir, dpeRomPath, offset, searchFreeSpace);
                });

                if (success) {
                    string outputRom = Path.Combine(dpeDir, "test.gba");
                    LogMessage("DPE build completed successfully!");
                    LogMessage($"Output ROM: {outputRom}");
                } else {
                    LogMessage("DPE build failed. Check the log for details.");
                }
            } catch (Exception ex) {
                LogMessage($"Build failed: {ex.Message}");
            } finally {
                SetButtonsEnabled(true);
                progressBar.Value = 0;
                SaveSettings();
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread. Clearing cfruBuiltRomPath stops DPE builds from
        /// choosing it, although an existing test.gba in the folder is still checked first.
        /// </summary>
        private void btnCleanCfru_Click(object sender, EventArgs e) {
            if (string.IsNullOrWhiteSpace(txtCfruPath.Text) || !Directory.Exists(txtCfruPath.Text)) {
                LogMessage("Error: Please select a valid CFRU directory.");
                return;
            }

            try {
                LogMessage("Cleaning CFRU build files...");
                CFRU_Tool.CFRUTool.CleanBuild(txtCfruPath.Text);
                cfruBuiltRomPath = "";
                LogMessage("CFRU build files cleaned successfully.");
            } catch (Exception ex) {
                LogMessage($"Clean failed: {ex.Message}");
            }
        }

        private void btnCleanDpe_Click(object sender, EventArgs e) {
            if (string.IsNullOrWhiteSpace(txtDpePath.Text) || !Directory.Exists(txtDpePath.Text)) {
                LogMessage("Error: Please select a valid DPE directory.");
                return;
            }

            try {
                LogMessage("Cleaning DPE build files...");
                DPE_Tool.DPETool.CleanBuild(txtDpePath.Text);
                LogMessage("DPE build files cleaned successfully.");
            } catch (Exception ex) {
                LogMessage($"Clean failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Disabling the group boxes also disables their text boxes and check box. The tab control
        /// stays enabled, so the config tab can still be used during a build.
        /// </summary>
        private void SetButtonsEnabled(bool enabled) {
            btnBuildCfru.Enabled = enabled;
            btnBuildDpe.Enabled = enabled;
            btnCleanCfru.Enabled = enabled;
            btnCleanDpe.Enabled = enabled;
            btnBrowseRom.Enabled = enabled;
            btnBrowseCfru.Enabled = enabled;
            btnBrowseDpe.Enabled = enabled;
            btnOpenRom.Enabled = enabled;
            btnOpenCfru.Enabled = enabled;
            btnOpenDpe.Enabled = enabled;
            groupBox1.Enabled = enabled;
            groupBox4.Enabled = enabled;
        }

        private void btnOpenRom_Click(object sender, EventArgs e) {
            if (string.IsNullOrWhiteSpace(txtRomPath.Text) || !File.Exists(txtRomPath.Text)) {
                LogMessage("Error: ROM file not found or not selected.");
                return;
            }

            try {
                // The /select switch makes Explorer open the containing folder with the ROM file
                // highlighted.
                System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{txtRomPath.Text}\"");
            } catch (Exception ex) {
                LogMessage($"Failed to open ROM location: {ex.Message}");
            }
        }

        private void btnOpenCfru_Click(object sender, EventArgs e) {
            if (string.IsNullOrWhiteSpace(txtCfruPath.Text) || !Directory.Exists(txtCfruPath.Text)) {
                LogMessage("Error: CFRU directory not found or not selected.");
                return;
            }

            try {
                System.Diagnostics.Process.Start("explorer.exe", txtCfruPath.Text);
            } catch (Exception ex) {
                LogMessage($"Failed to open CFRU directory: {ex.Message}");
            }
        }

        private void btnOpenDpe_Click(object sender, EventArgs e) {
            if (string.IsNullOrWhiteSpace(txtDpePath.Text) || !Directory.Exists(txtDpePath.Text)) {
                LogMessage("Error: DPE directory not found or not selected.");
                return;
            }

            try {
                System.Diagnostics.Process.Start("explorer.exe", txtDpePath.Text);
            } catch (Exception ex) {
                LogMessage($"Failed to open DPE directory: {ex.Message}");
            }
        }

        /// <summary>
        /// Expand ROM to 32MB (0x2000000) if it's smaller
        /// ROMを32MBに拡張
        /// </summary>
        private void ExpandRomIfNeeded(string romPath) {
            // Files already at or above 32MB are left as they are, never truncated. Smaller files
            // get 0xFF bytes appended until they reach exactly 33554432 bytes. For example, a 16MB
            // ROM needs 16777216 bytes, written as 2048 full 8KB chunks.
            FileInfo fileInfo = new FileInfo(romPath);
            const long requiredSize = 32 * 1024 * 1024; // 32MB

            if (fileInfo.Length < requiredSize) {
                // Integer division rounds down, so a 16.5MB file is logged as 16MB.
                LogMessage($"Expanding ROM to 32MB (current size: {fileInfo.Length / 1024 / 1024}MB)...");
                
                long currentSize = fileInfo.Length;
                long bytesToAdd = requiredSize - currentSize;

                using (FileStream fs = new FileStream(romPath, FileMode.Append, FileAccess.Write)) {
                    byte[] fillBytes = new byte[8192]; // Process in 8KB chunks
                    for (int i = 0; i < fillBytes.Length; i++) {
                        fillBytes[i] = 0xFF;
                    }

                    while (bytesToAdd > 0) {
                        // The last chunk is shortened when fewer than 8192 bytes remain, so the
                        // file never grows past the target.
                        int bytesToWrite = (int)Math.Min(bytesToAdd, fillBytes.Length);
                        fs.Write(fillBytes, 0, bytesToWrite);
                        bytesToAdd -= bytesToWrite;
                    }
                }

                LogMessage("ROM expansion completed.");
            }
        }
        private void Form1_Load(object sender, EventArgs e) {
            
        }

        /// <summary>
        /// config.hを表示する機能を初期化
        /// </summary>
        private void InitializeConfigTab() {
            // The load, save and show-hidden controls get their handlers here rather than in the
            // designer, so they stay inactive until this runs.
            configParser = new ConfigParser();

            // Configタブのイベントを設定
            btnLoadConfig.Click += BtnLoadConfig_Click;
            btnSaveConfig.Click += BtnSaveConfig_Click;
            chkShowHiddenConfig.CheckedChanged += ChkShowHiddenConfig_CheckedChanged;
            treeViewCategories.AfterSelect += TreeViewCategories_AfterSelect;

            // タブ変更時のイベント
            tabControl.SelectedIndexChanged += TabControl_SelectedIndexChanged;
            // CFRUパスの変更イベントを追加
            txtCfruPath.TextChanged += TxtCfruPath_TextChanged;
        }

        /// <summary>
        /// 再読み込みボタンのイベントハンドラ
        /// </summary>
        private void BtnLoadConfig_Click(object sender, EventArgs e) {
            LoadConfigFile();
        }

        /// <summary>
        /// config.hを読み込む
        /// </summary>
        private bool LoadConfigFile() {
            try {
                if (string.IsNullOrWhiteSpace(txtCfruPath.Text)) {
                    return false;
                }

                string configPath = Path.Combine(txtCfruPath.Text, "src", "config.h");
                if (!File.Exists(configPath)) {
                    return false;
                }

                configParser.LoadConfigFile(configPath);
                LoadConfigCategories();
                LogMessage("config.hを読み込みました。");
                return true;
            } catch (Exception ex) {
                LogMessage($"config.h読み込みエラー: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 保存ボタンのイベントハンドラ
        /// </summary>
        private void BtnSaveConfig_Click(object sender, EventArgs e) {
            // The dictionaries hold only the entries of the category currently on screen.
            // DisplayConfigItems writes the edits of a category into its entries before it leaves it.
            try {
                // 表示中の項目のチェック状態を反映
                foreach (var kvp in configCheckBoxes) {
                    ConfigEntry entry = kvp.Key;
                    CheckBox checkBox = kvp.Value;

                    // チェックボックスの状態をIsCommentedに反映
                    entry.IsCommented = !checkBox.Checked;
                }

                // 値を持つ項目のテキスト入力値を保存
                foreach (var kvp in configTextBoxes) {
                    ConfigEntry entry = kvp.Key;
                    TextBox textBox = kvp.Value;

                    // Mirrors the condition under which DisplayConfigItems creates a value box.
                    if (entry.IsValueType) {
                        entry.Value = textBox.Text;
                    }
                }

                // 保存
                configParser.SaveConfigFile(null);
                LogMessage("config.hを保存しました。");
            } catch (Exception ex) {
                LogMessage($"config.h保存エラー: {ex.Message}");
            }
        }

        /// <summary>
        /// コメント項目表示チェックボックスのイベントハンドラ
        /// </summary>
        private void ChkShowHiddenConfig_CheckedChanged(object sender, EventArgs e) {
            // 表示状態を切り替え
            if (treeViewCategories.SelectedNode != null) {
                // Redraws the same category with the new filter. Edits are kept because
                // DisplayConfigItems writes them back before discarding the controls.
                DisplayConfigItems(treeViewCategories.SelectedNode.Text);
            }
        }

        /// <summary>
        /// カテゴリの選択変更時のイベントハンドラ
        /// </summary>
        private void TreeViewCategories_AfterSelect(object sender, TreeViewEventArgs e) {
            if (e.Node != null) {
                DisplayConfigItems(e.Node.Text);
            }
        }

        /// <summary>
        /// カテゴリ一覧を読み込む
        /// </summary>
        private void LoadConfigCategories() {
            // Uncategorised entries are stored under the empty category name and listed first as
            // "(未分類)". Setting SelectedNode fires AfterSelect, which displays that first category.
            treeViewCategories.Nodes.Clear();
            List<string> categories = configParser.GetCategories();

            // 未分類カテゴリ
            if (configParser.GetEntriesByCategory("").Count > 0) {
                treeViewCategories.Nodes.Add("(未分類)");
            }

            // 他カテゴリ
            foreach (string category in categories) {
                treeViewCategories.Nodes.Add(category);
            }

            // 最初のカテゴリを選択
            if (treeViewCategories.Nodes.Count > 0) {
                treeViewCategories.SelectedNode = treeViewCategories.Nodes[0];
            }
        }

        private void TabControl_SelectedIndexChanged(object sender, EventArgs e) {
            // Loads only on the first visit after start-up or after a path change; while entries
            // exist, switching tabs never re-reads the file.
            if (tabControl.SelectedTab == tabPageConfig) {
                // configタブに切り替わった時
                if (configParser.Entries.Count == 0 && !string.IsNullOrWhiteSpace(txtCfruPath.Text)) {
                    // Logs only the missing-file case here, because LoadConfigFile already logs
                    // exceptions and stays silent about a missing file.
                    if (!LoadConfigFile()) {
                        // ファイルが存在しない場合はエラーを表示
                        string configPath = Path.Combine(txtCfruPath.Text, "src", "config.h");
                        if (!File.Exists(configPath)) {
                            LogMessage($"Error: config.hファイルが見つかりません: {configPath}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fires on every keystroke, but only the first change clears anything, since the new
        /// parser has no entries. Unsaved edits are discarded, and the next visit to the config tab
        /// reads config.h from the new path.
        /// </summary>
        private void TxtCfruPath_TextChanged(object sender, EventArgs e) {
            // CFRUパスが変更されたので、configTabの情報をクリア
            if (configParser != null && configParser.Entries.Count > 0) {
                // フォームの表示をクリア
                treeViewCategories.Nodes.Clear();
                panelConfigItems.Controls.Clear();
                configCheckBoxes.Clear();
                configTextBoxes.Clear();
                configParser = new ConfigParser();
            }
        }

        /// <summary>
        /// テキスト入力と紐づけたチェックボックスのイベントハンドラ
        /// </summary>
        private void CheckBox_CheckedChanged_ForValue(object sender, EventArgs e) {
            // A value-type entry's check box carries its text box in Tag, so ticking it enables
            // the value and unticking it disables the value.
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null && checkBox.Tag != null) {
                TextBox textBox = checkBox.Tag as TextBox;
                if (textBox != null) {
                    textBox.Enabled = checkBox.Checked;
                }
            }
        }

        /// <summary>
        /// 指定カテゴリの設定項目を表示
        /// </summary>
        private void DisplayConfigItems(string category) {
            // The order matters. Edits are read from the old controls into their entries before
            // those controls are cleared and disposed, and the dictionaries are emptied only after
            // that.
            panelConfigItems.SuspendLayout();
            // Scrolling back to the top first makes the Location values of the new controls count
            // from the top of the list rather than from the current scroll position.
            panelConfigItems.AutoScrollPosition = new Point(0, 0);

            
            // イベントハンドラをデタッチ
            foreach (Control control in panelConfigItems.Controls) {
                CheckBox checkBox = control as CheckBox;
                if (checkBox != null && checkBox.Tag is TextBox) {
                    checkBox.CheckedChanged -= CheckBox_CheckedChanged_ForValue;
                }
            }
            // 表示中の項目の編集を、コントロールを破棄する前にエントリへ反映
            foreach (var kvp in configCheckBoxes) {
                kvp.Key.IsCommented = !kvp.Value.Checked;
            }
            foreach (var kvp in configTextBoxes) {
                if (kvp.Key.IsValueType) {
                    kvp.Key.Value = kvp.Value.Text;
                }
            }
            // Controls.Clear removes the controls without disposing them, so they are disposed here.
            Control[] removedControls = new Control[panelConfigItems.Controls.Count];
            panelConfigItems.Controls.CopyTo(removedControls, 0);
            panelConfigItems.Controls.Clear();
            foreach (Control control in removedControls) {
                control.Dispose();
            }
            configCheckBoxes.Clear();
            configTextBoxes.Clear();

            List<ConfigEntry> entries;
            // The display label of the uncategorised node is mapped back to the empty category
            // name used by the parser.
            if (category == "(未分類)") {
                entries = configParser.GetEntriesByCategory("");
            } else {
                entries = configParser.GetEntriesByCategory(category);
            }

            bool showHidden = chkShowHiddenConfig.Checked;
            int yPos = 10;
            List<Control> controlsToAdd = new List<Control>();

            foreach (ConfigEntry entry in entries) {
                // 非表示項目の表示/非表示をフィルタリング
                if (entry.IsHiddenByDefault && !showHidden) {
                    continue;
                }

                // チェックボックスを作成
                CheckBox checkBox = new CheckBox();
                checkBox.Text = entry.Name;
                checkBox.Location = new Point(10, yPos);
                checkBox.Checked = !entry.IsCommented; // コメントされていない場合はチェック
                checkBox.AutoSize = true;
                checkBox.Width = 300;

                controlsToAdd.Add(checkBox);
                configCheckBoxes[entry] = checkBox;

                // 値を持つ場合はテキストボックスも表示
                if (entry.IsValueType) {
                    TextBox textBox = new TextBox();
                    textBox.Text = entry.Value;
                    // Each row has the check box at x 10, the value box at x 320 (2 px higher to
                    // line up with the text) and the comment at x 405.
                    textBox.Location = new Point(320, yPos - 2);
                    textBox.Width = 75;
                    textBox.Enabled = !entry.IsCommented;
                    textBox.Tag = entry;

                    // チェックボックスのCheckedChangedイベントハンドラでテキストボックスの有効状態を制御
                    checkBox.Tag = textBox;
                    checkBox.CheckedChanged += CheckBox_CheckedChanged_ForValue;

                    controlsToAdd.Add(textBox);
                    configTextBoxes[entry] = textBox;
                }

                // コメントを表示
                if (!string.IsNullOrWhiteSpace(entry.Comment)) {
                    Label commentLabel = new Label();
                    string commentText = entry.Comment;
                    // 先頭に!がついている場合は削除
                    if (commentText.StartsWith("!")) {
                        commentText = commentText.Substring(1).TrimStart();
                    }
                    commentLabel.Text = commentText;
                    commentLabel.Location = new Point(405, yPos);
                    commentLabel.AutoSize = true;
                    // Comments wrap at 340 px, but each row still advances a fixed 30 px
                    // regardless of label height.
                    commentLabel.MaximumSize = new Size(340, 0);
                    commentLabel.ForeColor = Color.Gray;
                    controlsToAdd.Add(commentLabel);
                }

                yPos += 30;
            }

            // All new controls are added in one call while layout is suspended, so the panel lays
            // out once instead of once per control.
            panelConfigItems.Controls.AddRange(controlsToAdd.ToArray());
            panelConfigItems.ResumeLayout(true);
            panelConfigItems.PerformLayout();
        }
    }
}
