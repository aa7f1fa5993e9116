using System.Drawing;
using System.Windows.Forms;

namespace CFRU_Builder {
    partial class Form1 {
        private System.ComponentModel.IContainer components = null;
        private TabControl tabControl;
        private TabPage tabPageBuild;
        private TabPage tabPageConfig;
        private SplitContainer splitContainerConfig;
        private TreeView treeViewCategories;
        private Panel panelConfigItems;
        private CheckBox chkShowHiddenConfig;
        private Button btnLoadConfig;
        private Button btnSaveConfig;
        private GroupBox groupBox1;
        private Button btnBrowseRom;
        private Button btnOpenRom;
        private TextBox txtRomPath;
        private Label label1;
        private Button btnBrowseCfru;
        private Button btnOpenCfru;
        private TextBox txtCfruPath;
        private Label label2;
        private Button btnBrowseDpe;
        private Button btnOpenDpe;
        private TextBox txtDpePath;
        private Label label3;
        private GroupBox groupBox4;
        private CheckBox chkSearchFreeSpace;
        private TextBox txtDpeOffset;
        private Label label5;
        private TextBox txtCfruOffset;
        private Label label4;
        private Button btnBuildCfru;
        private Button btnBuildDpe;
        private Button btnCleanCfru;
        private Button btnCleanDpe;
        private GroupBox groupBox5;
        private TextBox txtLog;
        private ProgressBarWithText progressBar;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            tabControl = new TabControl();
            tabPageBuild = new TabPage();
            groupBox1 = new GroupBox();
            btnBrowseDpe = new Button();
            btnBrowseCfru = new Button();
            btnOpenDpe = new Button();
            btnBrowseRom = new Button();
            txtDpePath = new TextBox();
            label3 = new Label();
            btnOpenCfru = new Button();
            btnOpenRom = new Button();
            txtCfruPath = new TextBox();
            label2 = new Label();
            txtRomPath = new TextBox();
            label1 = new Label();
            groupBox4 = new GroupBox();
            chkSearchFreeSpace = new CheckBox();
            txtDpeOffset = new TextBox();
            label5 = new Label();
            txtCfruOffset = new TextBox();
            label4 = new Label();
            btnBuildCfru = new Button();
            btnBuildDpe = new Button();
            btnCleanCfru = new Button();
            btnCleanDpe = new Button();
            groupBox5 = new GroupBox();
            txtLog = new TextBox();
            progressBar = new ProgressBarWithText();
            tabPageConfig = new TabPage();
            splitContainerConfig = new SplitContainer();
            treeViewCategories = new TreeView();
            panelConfigItems = new Panel();
            chkShowHiddenConfig = new CheckBox();
            btnLoadConfig = new Button();
            btnSaveConfig = new Button();
            tabControl.SuspendLayout();
            tabPageBuild.SuspendLayout();
            groupBox1.SuspendLayout();
            groupBox4.SuspendLayout();
            groupBox5.SuspendLayout();
            tabPageConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)splitContainerConfig).BeginInit();
            splitContainerConfig.Panel1.SuspendLayout();
            splitContainerConfig.Panel2.SuspendLayout();
            splitContainerConfig.SuspendLayout();
            SuspendLayout();
            // 
            // tabControl
            // 
            tabControl.Controls.Add(tabPageBuild);
            tabControl.Controls.Add(tabPageConfig);
            tabControl.Location = new Point(20, 18);
            tabControl.Margin = new Padding(5, 4, 5, 4);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new Size(1293, 891);
            tabControl.TabIndex = 0;
            // 
            // tabPageBuild
            // 
            tabPageBuild.Controls.Add(groupBox1);
            tabPageBuild.Controls.Add(groupBox4);
            tabPageBuild.Controls.Add(btnBuildCfru);
            tabPageBuild.Controls.Add(btnBuildDpe);
            tabPageBuild.Controls.Add(btnCleanCfru);
            tabPageBuild.Controls.Add(btnCleanDpe);
            tabPageBuild.Controls.Add(groupBox5);
            tabPageBuild.Controls.Add(progressBar);
            tabPageBuild.Location = new Point(4, 28);
            tabPageBuild.Margin = new Padding(5, 4, 5, 4);
            tabPageBuild.Name = "tabPageBuild";
            tabPageBuild.Padding = new Padding(5, 4, 5, 4);
            tabPageBuild.Size = new Size(1285, 859);
            tabPageBuild.TabIndex = 0;
            tabPageBuild.Text = "ビルド";
            tabPageBuild.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(btnBrowseDpe);
            groupBox1.Controls.Add(btnBrowseCfru);
            groupBox1.Controls.Add(btnOpenDpe);
            groupBox1.Controls.Add(btnBrowseRom);
            groupBox1.Controls.Add(txtDpePath);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(btnOpenCfru);
            groupBox1.Controls.Add(btnOpenRom);
            groupBox1.Controls.Add(txtCfruPath);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(txtRomPath);
            groupBox1.Controls.Add(label1);
            groupBox1.Location = new Point(10, 9);
            groupBox1.Margin = new Padding(5, 4, 5, 4);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new Padding(5, 4, 5, 4);
            groupBox1.Size = new Size(1260, 147);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "参照設定";
            // 
            // btnBrowseDpe
            // 
            btnBrowseDpe.Location = new Point(992, 99);
            btnBrowseDpe.Margin = new Padding(5, 4, 5, 4);
            btnBrowseDpe.Name = "btnBrowseDpe";
            btnBrowseDpe.Size = new Size(125, 34);
            btnBrowseDpe.TabIndex = 2;
            btnBrowseDpe.Text = "参照...";
            btnBrowseDpe.UseVisualStyleBackColor = true;
            btnBrowseDpe.Click += btnBrowseDpe_Click;
            // 
            // btnBrowseCfru
            // 
            btnBrowseCfru.Location = new Point(992, 62);
            btnBrowseCfru.Margin = new Padding(5, 4, 5, 4);
            btnBrowseCfru.Name = "btnBrowseCfru";
            btnBrowseCfru.Size = new Size(125, 34);
            btnBrowseCfru.TabIndex = 2;
            btnBrowseCfru.Text = "参照...";
            btnBrowseCfru.UseVisualStyleBackColor = true;
            btnBrowseCfru.Click += btnBrowseCfru_Click;
            // 
            // btnOpenDpe
            // 
            btnOpenDpe.Location = new Point(1125, 99);
            btnOpenDpe.Margin = new Padding(5, 4, 5, 4);
            btnOpenDpe.Name = "btnOpenDpe";
            btnOpenDpe.Size = new Size(125, 34);
            btnOpenDpe.TabIndex = 3;
            btnOpenDpe.Text = "開く";
            btnOpenDpe.UseVisualStyleBackColor = true;
            btnOpenDpe.Click += btnOpenDpe_Click;
            // 
            // btnBrowseRom
            // 
            btnBrowseRom.Location = new Point(992, 24);
            btnBrowseRom.Margin = new Padding(5, 4, 5, 4);
            btnBrowseRom.Name = "btnBrowseRom";
            btnBrowseRom.Size = new Size(125, 34);
            btnBrowseRom.TabIndex = 2;
            btnBrowseRom.Text = "参照...";
            btnBrowseRom.UseVisualStyleBackColor = true;
            btnBrowseRom.Click += btnBrowseRom_Click;
            // 
            // txtDpePath
            // 
            txtDpePath.Location = new Point(150, 102);
            txtDpePath.Margin = new Padding(5, 4, 5, 4);
            txtDpePath.Name = "txtDpePath";
            txtDpePath.Size = new Size(829, 25);
            txtDpePath.TabIndex = 1;
            txtDpePath.Text = "DPE-JP-Gen9";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(10, 106);
            label3.Margin = new Padding(5, 0, 5, 0);
            label3.Name = "label3";
            label3.Size = new Size(97, 18);
            label3.TabIndex = 0;
            label3.Text = "DPEフォルダ:";
            // 
            // btnOpenCfru
            // 
            btnOpenCfru.Location = new Point(1125, 62);
            btnOpenCfru.Margin = new Padding(5, 4, 5, 4);
            btnOpenCfru.Name = "btnOpenCfru";
            btnOpenCfru.Size = new Size(125, 34);
            btnOpenCfru.TabIndex = 3;
            btnOpenCfru.Text = "開く";
            btnOpenCfru.UseVisualStyleBackColor = true;
            btnOpenCfru.Click += btnOpenCfru_Click;
            // 
            // btnOpenRom
            // 
            btnOpenRom.Location = new Point(1125, 24);
            btnOpenRom.Margin = new Padding(5, 4, 5, 4);
            btnOpenRom.Name = "btnOpenRom";
            btnOpenRom.Size = new Size(125, 34);
            btnOpenRom.TabIndex = 3;
            btnOpenRom.Text = "開く";
            btnOpenRom.UseVisualStyleBackColor = true;
            btnOpenRom.Click += btnOpenRom_Click;
            // 
            // txtCfruPath
            // 
            txtCfruPath.Location = new Point(150, 64);
            txtCfruPath.Margin = new Padding(5, 4, 5, 4);
            txtCfruPath.Name = "txtCfruPath";
            txtCfruPath.Size = new Size(829, 25);
            txtCfruPath.TabIndex = 1;
            txtCfruPath.Text = "CFRU-JP-dev";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(10, 69);
            label2.Margin = new Padding(5, 0, 5, 0);
            label2.Name = "label2";
            label2.Size = new Size(109, 18);
            label2.TabIndex = 0;
            label2.Text = "CFRUフォルダ:";
            // 
            // txtRomPath
            // 
            txtRomPath.Location = new Point(150, 27);
            txtRomPath.Margin = new Padding(5, 4, 5, 4);
            txtRomPath.Name = "txtRomPath";
            txtRomPath.Size = new Size(829, 25);
            txtRomPath.TabIndex = 1;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(10, 32);
            label1.Margin = new Padding(5, 0, 5, 0);
            label1.Name = "label1";
            label1.Size = new Size(93, 18);
            label1.TabIndex = 0;
            label1.Text = "ベースROM:";
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(chkSearchFreeSpace);
            groupBox4.Controls.Add(txtDpeOffset);
            groupBox4.Controls.Add(label5);
            groupBox4.Controls.Add(txtCfruOffset);
            groupBox4.Controls.Add(label4);
            groupBox4.Location = new Point(10, 165);
            groupBox4.Margin = new Padding(5, 4, 5, 4);
            groupBox4.Name = "groupBox4";
            groupBox4.Padding = new Padding(5, 4, 5, 4);
            groupBox4.Size = new Size(642, 118);
            groupBox4.TabIndex = 3;
            groupBox4.TabStop = false;
            groupBox4.Text = "ビルド設定";
            // 
            // chkSearchFreeSpace
            // 
            chkSearchFreeSpace.AutoSize = true;
            chkSearchFreeSpace.Location = new Point(362, 75);
            chkSearchFreeSpace.Margin = new Padding(5, 4, 5, 4);
            chkSearchFreeSpace.Name = "chkSearchFreeSpace";
            chkSearchFreeSpace.Size = new Size(232, 22);
            chkSearchFreeSpace.TabIndex = 4;
            chkSearchFreeSpace.Text = "自動で空き領域を検索する";
            chkSearchFreeSpace.UseVisualStyleBackColor = true;
            // 
            // txtDpeOffset
            // 
            txtDpeOffset.Location = new Point(150, 70);
            txtDpeOffset.Margin = new Padding(5, 4, 5, 4);
            txtDpeOffset.Name = "txtDpeOffset";
            txtDpeOffset.Size = new Size(164, 25);
            txtDpeOffset.TabIndex = 3;
            txtDpeOffset.Text = "0x1600000";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(10, 75);
            label5.Margin = new Padding(5, 0, 5, 0);
            label5.Name = "label5";
            label5.Size = new Size(109, 18);
            label5.TabIndex = 2;
            label5.Text = "DPEオフセット:";
            // 
            // txtCfruOffset
            // 
            txtCfruOffset.Location = new Point(150, 33);
            txtCfruOffset.Margin = new Padding(5, 4, 5, 4);
            txtCfruOffset.Name = "txtCfruOffset";
            txtCfruOffset.Size = new Size(164, 25);
            txtCfruOffset.TabIndex = 1;
            txtCfruOffset.Text = "0x1000000";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(10, 38);
            label4.Margin = new Padding(5, 0, 5, 0);
            label4.Name = "label4";
            label4.Size = new Size(121, 18);
            label4.TabIndex = 0;
            label4.Text = "CFRUオフセット:";
            // 
            // btnBuildCfru
            // 
            btnBuildCfru.Location = new Point(662, 172);
            btnBuildCfru.Margin = new Padding(5, 4, 5, 4);
            btnBuildCfru.Name = "btnBuildCfru";
            btnBuildCfru.Size = new Size(300, 60);
            btnBuildCfru.TabIndex = 4;
            btnBuildCfru.Text = "CFRUビルド実行";
            btnBuildCfru.UseVisualStyleBackColor = true;
            btnBuildCfru.Click += btnBuildCfru_Click;
            // 
            // btnBuildDpe
            // 
            btnBuildDpe.Location = new Point(972, 172);
            btnBuildDpe.Margin = new Padding(5, 4, 5, 4);
            btnBuildDpe.Name = "btnBuildDpe";
            btnBuildDpe.Size = new Size(300, 60);
            btnBuildDpe.TabIndex = 5;
            btnBuildDpe.Text = "DPEビルド実行";
            btnBuildDpe.UseVisualStyleBackColor = true;
            btnBuildDpe.Click += btnBuildDpe_Click;
            // 
            // btnCleanCfru
            // 
            btnCleanCfru.Location = new Point(662, 242);
            btnCleanCfru.Margin = new Padding(5, 4, 5, 4);
            btnCleanCfru.Name = "btnCleanCfru";
            btnCleanCfru.Size = new Size(300, 34);
            btnCleanCfru.TabIndex = 6;
            btnCleanCfru.Text = "CFRUクリーン";
            btnCleanCfru.UseVisualStyleBackColor = true;
            btnCleanCfru.Click += btnCleanCfru_Click;
            // 
            // btnCleanDpe
            // 
            btnCleanDpe.Location = new Point(972, 242);
            btnCleanDpe.Margin = new Padding(5, 4, 5, 4);
            btnCleanDpe.Name = "btnCleanDpe";
            btnCleanDpe.Size = new Size(300, 34);
            btnCleanDpe.TabIndex = 7;
            btnCleanDpe.Text = "DPEクリーン";
            btnCleanDpe.UseVisualStyleBackColor = true;
            btnCleanDpe.Click += btnCleanDpe_Click;
            // 
            // groupBox5
            // 
            groupBox5.Controls.Add(txtLog);
            groupBox5.Location = new Point(10, 294);
            groupBox5.Margin = new Padding(5, 4, 5, 4);
            groupBox5.Name = "groupBox5";
            groupBox5.Padding = new Padding(5, 4, 5, 4);
            groupBox5.Size = new Size(1260, 516);
            groupBox5.TabIndex = 8;
            groupBox5.TabStop = false;
            groupBox5.Text = "ログ";
            // 
            // txtLog
            // 
            txtLog.Dock = DockStyle.Fill;
            txtLog.Font = new Font("Consolas", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtLog.Location = new Point(5, 22);
            txtLog.Margin = new Padding(5, 4, 5, 4);
            txtLog.Multiline = true;
            txtLog.Name = "txtLog";
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Both;
            txtLog.Size = new Size(1250, 490);
            txtLog.TabIndex = 0;
            // 
            // progressBar
            // 
            progressBar.Location = new Point(10, 814);
            progressBar.Margin = new Padding(5, 4, 5, 4);
            progressBar.Maximum = 1000;
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(1260, 28);
            progressBar.TabIndex = 9;
            // 
            // tabPageConfig
            // 
            tabPageConfig.Controls.Add(splitContainerConfig);
            tabPageConfig.Controls.Add(chkShowHiddenConfig);
            tabPageConfig.Controls.Add(btnLoadConfig);
            tabPageConfig.Controls.Add(btnSaveConfig);
            tabPageConfig.Location = new Point(4, 28);
            tabPageConfig.Margin = new Padding(5, 4, 5, 4);
            tabPageConfig.Name = "tabPageConfig";
            tabPageConfig.Padding = new Padding(5, 4, 5, 4);
            tabPageConfig.Size = new Size(1285, 859);
            tabPageConfig.TabIndex = 1;
            tabPageConfig.Text = "コンフィグ設定";
            tabPageConfig.UseVisualStyleBackColor = true;
            // 
            // splitContainerConfig
            // 
            splitContainerConfig.Location = new Point(10, 52);
            splitContainerConfig.Margin = new Padding(5, 4, 5, 4);
            splitContainerConfig.Name = "splitContainerConfig";
            splitContainerConfig.Orientation = Orientation.Horizontal;
            // 
            // splitContainerConfig.Panel1
            // 
            splitContainerConfig.Panel1.Controls.Add(treeViewCategories);
            // 
            // splitContainerConfig.Panel2
            // 
            splitContainerConfig.Panel2.AutoScroll = true;
            splitContainerConfig.Panel2.Controls.Add(panelConfigItems);
            splitContainerConfig.Size = new Size(1260, 747);
            splitContainerConfig.SplitterDistance = 225;
            splitContainerConfig.SplitterWidth = 6;
            splitContainerConfig.TabIndex = 3;
            // 
            // treeViewCategories
            // 
            treeViewCategories.Dock = DockStyle.Fill;
            treeViewCategories.Location = new Point(0, 0);
            treeViewCategories.Margin = new Padding(5, 4, 5, 4);
            treeViewCategories.Name = "treeViewCategories";
            treeViewCategories.Size = new Size(1260, 225);
            treeViewCategories.TabIndex = 0;
            // 
            // panelConfigItems
            // 
            panelConfigItems.AutoScroll = true;
            panelConfigItems.Dock = DockStyle.Fill;
            panelConfigItems.Location = new Point(0, 0);
            panelConfigItems.Margin = new Padding(5, 4, 5, 4);
            panelConfigItems.Name = "panelConfigItems";
            panelConfigItems.Size = new Size(1260, 516);
            panelConfigItems.TabIndex = 0;
            // 
            // chkShowHiddenConfig
            // 
            chkShowHiddenConfig.AutoSize = true;
            chkShowHiddenConfig.Location = new Point(10, 15);
            chkShowHiddenConfig.Margin = new Padding(5, 4, 5, 4);
            chkShowHiddenConfig.Name = "chkShowHiddenConfig";
            chkShowHiddenConfig.Size = new Size(244, 22);
            chkShowHiddenConfig.TabIndex = 2;
            chkShowHiddenConfig.Text = "コメントがない項目を表示する";
            chkShowHiddenConfig.UseVisualStyleBackColor = true;
            // 
            // btnLoadConfig
            // 
            btnLoadConfig.Location = new Point(908, 9);
            btnLoadConfig.Margin = new Padding(5, 4, 5, 4);
            btnLoadConfig.Name = "btnLoadConfig";
            btnLoadConfig.Size = new Size(140, 34);
            btnLoadConfig.TabIndex = 1;
            btnLoadConfig.Text = "再読み込み";
            btnLoadConfig.UseVisualStyleBackColor = true;
            // 
            // btnSaveConfig
            // 
            btnSaveConfig.Location = new Point(1058, 9);
            btnSaveConfig.Margin = new Padding(5, 4, 5, 4);
            btnSaveConfig.Name = "btnSaveConfig";
            btnSaveConfig.Size = new Size(212, 34);
            btnSaveConfig.TabIndex = 0;
            btnSaveConfig.Text = "設定ファイルの保存";
            btnSaveConfig.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(10F, 18F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1333, 926);
            Controls.Add(tabControl);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Margin = new Padding(5, 4, 5, 4);
            MaximizeBox = false;
            Name = "Form1";
            ShowIcon = false;
            Text = "CFRU/DPE Builder v1.01";
            Load += Form1_Load;
            tabControl.ResumeLayout(false);
            tabPageBuild.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            groupBox5.ResumeLayout(false);
            groupBox5.PerformLayout();
            tabPageConfig.ResumeLayout(false);
            tabPageConfig.PerformLayout();
            splitContainerConfig.Panel1.ResumeLayout(false);
            splitContainerConfig.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainerConfig).EndInit();
            splitContainerConfig.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
