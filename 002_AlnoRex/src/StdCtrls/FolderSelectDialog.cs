/*
 * Lets the user pick one or more folders in a form with a tree on the left and a list on the
 * right. The tree holds a Computer node with one child per drive, followed by Desktop and My
 * Documents nodes. The list shows the children of whichever tree node is current. Every tree node
 * and list item carries its full path in Tag, and PrepareFolder creates child folder nodes the
 * first time a node is visited. m_selectedNode marks the current node with a back colour instead
 * of the TreeView's own selection, and OK copies the paths of the selected list items into
 * m_selectedFolders for SelectedFolder and SelectedFolders.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace AlnoRex.StdCtrls
{
    /// <summary>
    /// フォルダ選択ダイアログコントロール
    /// (function) 
    ///  ドライブ選択
    ///  フォルダ選択
    ///   複数選択
    /// (UI)
    ///   エクスプローラなみにするのは無理
    /// </summary>
    public class FolderSelectDialog : Form
    {
        /// <summary>
        /// フォルダのアイコンのタイプ
        /// </summary>
        private enum FolderIconTypes
        {
            /// <summary>不明なタイプ</summary>
            Unknown = 0,
            /// <summary>フォルダ</summary>
            Folder = 1,
            /// <summary>コンピュータ</summary>
            Computer = 2,
            /// <summary>ローカルディスク</summary>
            LocalDisk = 3,
            /// <summary>FDDドライブ</summary>
            FDD = 4,
            /// <summary>HDDドライブ</summary>
            HDD = 5,
            /// <summary>CD-ROMドライブ</summary>
            CDROM = 6,
            /// <summary>DVDドライブ</summary>
            DVD = 7,
            /// <summary>リムーバブルディスク</summary>
            RemovalDisk = 8,
            /// <summary>デスクトップ</summary>
            DeskTop = 9,
            /// <summary>ドキュメント</summary>
            Document = 10,
            /// <summary>ネットワークドライブ</summary>
            NetworkDrive = 11,
        }

        /// <summary>
        /// Holds the tree's back colour, used to remove the highlight from a node when another one
        /// becomes current.
        /// </summary>
        System.Drawing.Color m_orgColor;
        /// <summary>
        /// カレントノード
        /// </summary>
        private TreeNode m_selectedNode = null;
        /// <summary>
        /// 選択されたフォルダリスト
        /// </summary>
        private ArrayList m_selectedFolders = new ArrayList();

        /// <summary>
        /// 強調表示のための色間
        /// </summary>
        Color m_selColor = Color.AliceBlue;

        /// <summary>
        /// Controls created in InitializeComponent; the tree and the list share one image list,
        /// indexed by FolderIconTypes values.
        /// </summary>
        private TextBox textBoxPath;
        private Panel panelUpperFolder;
        private Button buttonOK;
        private Button buttonCancel;
        private ListView listViewFolders;
        private TreeView treeView;
        private ImageList imageList;
        private Button buttonSelectAll;
        private Label labelText;
        private IContainer components = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FolderSelectDialog()
        {
            // The designer texts are Japanese. For other languages the title and two button
            // captions are replaced; the OK caption is the same in both.
            InitializeComponent();
            if (GIS.IsLangJp) {
            } else {
                this.Text               = "Selection of folder";
                buttonSelectAll.Text    = "Select all";
                buttonCancel.Text       = "Cancel";
            }
            // Read before CreateRootFolderTree highlights the Computer node, so it holds the
            // unhighlighted colour.
            m_orgColor = this.treeView.BackColor;
            CreateRootFolderTree();
        }

        /// <summary>
        /// 読みこみ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderSelectDialog_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// ガイドテキスト
        /// </summary>
        public string GuideText
        {
            get { return this.labelText.Text; }
            set { this.labelText.Text = value; }
        }

        /// <summary>
        /// デフォルトフォルダ
        /// </summary>
        public string DefaultFolder
        {
            // Returns the path currently shown, not necessarily the value last set. Setting a
            // folder that does not exist changes nothing, later navigation changes the result, and
            // the Computer node shows an empty string.
            get { return this.textBoxPath.Text; }
            set { this.UpdateTargetFolder(value); }
        }


        /// <summary>
        /// 選択されたフォルダ
        /// </summary>
        public string SelectedFolder
        {
            // Stays empty until OK is pressed with at least one list item selected.
            get { return m_selectedFolders.Count > 0 ? (string)m_selectedFolders[0] : ""; }
        }
        /// <summary>
        /// 複数選択
        /// </summary>
        public bool MultiSelect
        {
            get { return this.listViewFolders.MultiSelect; }
            set { this.listViewFolders.MultiSelect = value; }
        }
        /// <summary>
        /// 選択されたフォルダ
        /// </summary>
        public string[] SelectedFolders
        {
            get 
            { 
                // Copies the paths into a new array, so changing the returned array leaves the
                // stored list unchanged.
                string[] fs = new string[m_selectedFolders.Count];
                for (int i = 0; i < m_selectedFolders.Count; i++)
                    fs[i] = (string)m_selectedFolders[i];
                return  fs;
            }
        }

        /// <summary>
        /// フォルダを参照して直接フォルダを指定する
        /// </summary>
        /// <param name="path"></param>
        private void UpdateTargetFolder(string path)
        {
            // A missing path, an empty string or null leaves the dialog unchanged, because
            // Directory.Exists returns false for all of them.
            if (!Directory.Exists(path)) return;

            // ドライブを考慮

            string root = Path.GetPathRoot(path);
            // Looks for the drive node whose Tag equals the path root, for example C:\ for
            // C:\Data\Maps, using an exact, case-sensitive comparison. Expanding and filling that
            // node loads the folders the next step searches. If no drive matches, the search goes
            // on from the Computer node.
            TreeNode top = this.treeView.Nodes[0];
            for (int i = 0; i < top.Nodes.Count; i++) {
                if ((string)top.Nodes[i].Tag == root) {
                    if (!top.IsExpanded) top.Expand();
                    top = top.Nodes[i];
                    PrepareFolder(top);
                    break;
                }
            }

            // 階層ごとにたどってノードを見つける

            string[] names = path.Replace(root, "").Split(new char[] { '\\' });
            // Walks the remaining segments, for example Data and then Maps, matching each one
            // against child node text with any trailing backslash removed. A segment with no match
            // is skipped, and top stays at the deepest node found, which is then listed and
            // highlighted.
            foreach (string name in names) {
                if (name == "") continue;
                for (int i = 0; i < top.Nodes.Count; i++) {
                    if (top.Nodes[i].Text.TrimEnd(new char[] { '\\' }) == name) {
                        if (!top.IsExpanded) top.Expand(); 
                        top = top.Nodes[i];
                        PrepareFolder(top);
                        break;
                    }
                }
            }

            // The old highlight is cleared before the new node becomes current, so only one node
            // is coloured at a time.
            ShowFolders(top);
            if (m_selectedNode != null) m_selectedNode.BackColor = m_orgColor;
            m_selectedNode = top;
            m_selectedNode.BackColor = m_selColor;
        }

        /// <summary>
        /// 決定時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The list is rebuilt from the list view's selection on each OK click. A highlighted
            // tree node with no list item selected gives an empty result.
            m_selectedFolders.Clear();
            for (int i = 0; i < this.listViewFolders.SelectedItems.Count; i++)
                m_selectedFolders.Add((string)this.listViewFolders.SelectedItems[i].Tag);
        }

        /// <summary>
        /// すべて選択
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            // Every listed item is selected, and focus then moves to the list view.
            foreach (ListViewItem item in this.listViewFolders.Items)
                item.Selected = true;
            this.listViewFolders.Focus();
        }

        /// <summary>
        /// 上位フォルダをクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void panelUpperFolder_Click(object sender, EventArgs e)
        {
            // At the Computer node the path box is empty, so nothing happens. At a drive root
            // GetDirectoryName returns null, which UpdateTargetFolder ignores, so going up stops
            // at the drive.
            if (string.IsNullOrEmpty(this.textBoxPath.Text)) return;
            UpdateTargetFolder(Path.GetDirectoryName(this.textBoxPath.Text));
        }


        /// <summary>
        /// フォルダのダブルクリック
        /// </summary>
        private void listViewFolders_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Hit-tests the click point, so a double-click on empty space does nothing. Otherwise
            // the item's Tag path is navigated through UpdateTargetFolder, which locates it again
            // starting from the drive.
            ListViewHitTestInfo info = this.listViewFolders.HitTest(e.X, e.Y);
            if (info.Item != null) UpdateTargetFolder((string)info.Item.Tag);
        }

        /// <summary>
        /// フォルダのトレーの作成
        /// </summary>
        private void CreateRootFolderTree()
        {
            // Rebuilds the whole tree, so any folders loaded lazily before are discarded.
            this.treeView.Nodes.Clear();
            bool jp = GIS.IsLangJp;

            //ノード追加
            TreeNode root = new TreeNode(jp ? "コンピュータ" : "Computer");
            // An empty Tag marks the Computer node: PrepareFolder skips it, and the path box shows
            // nothing while it is current.
            root.Tag = "";
            root.SelectedImageIndex = root.ImageIndex = (int)FolderIconTypes.Computer;
            root.NodeFont = this.treeView.Font;
            this.treeView.Nodes.Add(root);

            DriveInfo[] drive = DriveInfo.GetDrives();

            foreach (DriveInfo d in drive) {
                TreeNode node = new TreeNode(d.ToString());
                node.Tag = d.RootDirectory.FullName;
                string t = "";
                int iconType = 0;
                // The drive type chooses the label and icon. Types not listed here, such as RAM
                // disks or drives with no root directory, get the Unknown label and icon.
                if (d.DriveType == DriveType.Fixed) {
                    t = jp ? "ローカルディスク" : "Local disk";
                    iconType = (int)FolderIconTypes.LocalDisk;
                }
                else if (d.DriveType == DriveType.Removable) {
                    t = jp ? "リムーバブルディスク" : "Removal disk";
                    iconType = (int)FolderIconTypes.RemovalDisk;
                }
                else if (d.DriveType == DriveType.CDRom) {
                    t = jp ? "メディアドライブ" : "CD-ROM";
                    iconType = (int)FolderIconTypes.CDROM;
                }
                else if (d.DriveType == DriveType.Network) {
                    t = jp ? "ネットワーク" : "Network";
                    iconType = (int)FolderIconTypes.NetworkDrive;
                }
                else {
                    t = jp ? "不明なドライブ" : "Unknown drive";
                    iconType = (int)FolderIconTypes.Unknown;
                }
                // Any drive whose name contains A: is relabelled as a floppy drive, whatever type
                // it reports.
                if (d.ToString().Contains("A:")) {
                    t = jp ? "フロッピードライブ" : "FDD drive";
                    iconType = (int)FolderIconTypes.FDD;
                }
                // For example, a fixed drive named C:\ becomes "Local disk (C:)" in English, while
                // Tag keeps the raw root path that UpdateTargetFolder compares against.
                node.Text = t + string.Format(" ({0})", d.ToString().TrimEnd(new char[]{'\\'}));
                node.SelectedImageIndex = node.ImageIndex = iconType;
                root.Nodes.Add(node);
            }
            // The Computer node starts as current with its drives listed. The Desktop and My
            // Documents nodes added after it get child folders only when clicked.
            ShowFolders(root);
            m_selectedNode = root;
            m_selectedNode.BackColor = m_selColor;

            root = new TreeNode(jp ? "デスクトップ" : "Desktop"); ;
            root.Tag = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            root.SelectedImageIndex = root.ImageIndex = (int)FolderIconTypes.DeskTop;
            root.NodeFont = this.treeView.Font;
            this.treeView.Nodes.Add(root);

            root = new TreeNode(jp ? "マイドキュメント" : "My document"); ;
            root.Tag = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            root.SelectedImageIndex = root.ImageIndex = (int)FolderIconTypes.Document;
            root.NodeFont = this.treeView.Font;
            this.treeView.Nodes.Add(root);     
        }


        /// <summary>
        /// フォルダ構造の準備？
        /// </summary>
        /// <param name="node"></param>
        private void PrepareFolder(TreeNode node)
        {
            // Fills child nodes only while the node has none, so each folder is read from disk
            // once and later changes are not picked up. Folders with the System attribute are left
            // out, and a folder that denies access gets no children.
            string path = (string)node.Tag;
            if (path == "") return;
            if (node.Nodes.Count == 0 && Directory.Exists(path)) {
                DirectoryInfo dir = new DirectoryInfo(path);
                DirectoryInfo[] folders;
                try { folders = dir.GetDirectories(); } catch (UnauthorizedAccessException) { return; }
                foreach (DirectoryInfo f in folders) {
                    if ((f.Attributes & FileAttributes.System) != 0) continue;
                    TreeNode n = new TreeNode(f.Name);
                    n.Tag = f.FullName;
                    n.ImageIndex = n.SelectedImageIndex = (int)FolderIconTypes.Folder;
                    node.Nodes.Add(n);
                }
            }
        }

        /// <summary>
        /// マウスイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Restores the old node's colour, highlights the clicked node, loads its children if
            // needed and lists them on the right.
            if (m_selectedNode != null) m_selectedNode.BackColor = m_orgColor;
            this.m_selectedNode = e.Node;
            m_selectedNode.BackColor = m_selColor;
            PrepareFolder(m_selectedNode);
            ShowFolders(m_selectedNode);
        }

        /// <summary>
        /// Replaces the list with one item per child node, copying the text, icon and Tag path, and
        /// shows the node's Tag in the path box. Only nodes already loaded are listed, so the
        /// callers run PrepareFolder first.
        /// </summary>
        private void ShowFolders(TreeNode node)
        {
            this.listViewFolders.Items.Clear();
            foreach (TreeNode n in node.Nodes) {
                ListViewItem item = new ListViewItem(n.Text, n.ImageIndex);
                item.Tag = n.Tag;
                this.listViewFolders.Items.Add(item);
            }
            this.textBoxPath.Text = (string)node.Tag;
        }

        /// <summary>
        /// キー処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_KeyDown(object sender, KeyEventArgs e)
        {
            // Toggles the node highlighted by mouse clicks or path navigation, not the TreeView's
            // keyboard selection; m_selectedNode is set in the constructor, so it is never null
            // here.
            if (e.KeyCode == Keys.Return) m_selectedNode.Toggle();
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposing the container also disposes the image list, which was created inside it.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// Designer layout and event wiring. The image list keys follow the FolderIconTypes order,
        /// so LocalDisk (3) shows DiskDrive16.png. The OK and Cancel buttons carry the DialogResult
        /// values the form takes when they are pressed.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FolderSelectDialog));
            this.textBoxPath = new TextBox();
            this.panelUpperFolder = new Panel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.listViewFolders = new ListView();
            this.imageList = new ImageList(this.components);
            this.treeView = new TreeView();
            this.buttonSelectAll = new Button();
            this.labelText = new Label();
            this.SuspendLayout();
            // 
            // textBoxPath
            // 
            this.textBoxPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxPath.Location = new Point(12, 24);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.ReadOnly = true;
            this.textBoxPath.Size = new Size(527, 19);
            this.textBoxPath.TabIndex = 0;
            // 
            // panelUpperFolder
            // 
            this.panelUpperFolder.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.panelUpperFolder.BackgroundImage = AlnoRex.Properties.Resources.UpperFolder;
            this.panelUpperFolder.Location = new Point(545, 24);
            this.panelUpperFolder.Name = "panelUpperFolder";
            this.panelUpperFolder.Size = new Size(20, 20);
            this.panelUpperFolder.TabIndex = 1;
            this.panelUpperFolder.Click += new EventHandler(this.panelUpperFolder_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(410, 272);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(491, 272);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "キャンセル";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // listViewFolders
            // 
            this.listViewFolders.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listViewFolders.Font = new Font("MS UI Gothic", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.listViewFolders.Location = new Point(211, 49);
            this.listViewFolders.Name = "listViewFolders";
            this.listViewFolders.Size = new Size(355, 217);
            this.listViewFolders.SmallImageList = this.imageList;
            this.listViewFolders.TabIndex = 3;
            this.listViewFolders.UseCompatibleStateImageBehavior = false;
            this.listViewFolders.View = View.List;
            this.listViewFolders.MouseDoubleClick += new MouseEventHandler(this.listViewFolders_MouseDoubleClick);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = Color.Transparent;
            this.imageList.Images.SetKeyName(0, "Unknown16.png");
            this.imageList.Images.SetKeyName(1, "Folder16.png");
            this.imageList.Images.SetKeyName(2, "Computer16.png");
            this.imageList.Images.SetKeyName(3, "DiskDrive16.png");
            this.imageList.Images.SetKeyName(4, "FDDDrive16.png");
            this.imageList.Images.SetKeyName(5, "HDDDrive16.png");
            this.imageList.Images.SetKeyName(6, "DVDDrive16.png");
            this.imageList.Images.SetKeyName(7, "DVDDrive16.png");
            this.imageList.Images.SetKeyName(8, "RemovalDiskDrive16.png");
            this.imageList.Images.SetKeyName(9, "DeskTop16.png");
            this.imageList.Images.SetKeyName(10, "Document16.png");
            this.imageList.Images.SetKeyName(11, "NetworkDrive16.png");
            // 
            // treeView
            // 
            this.treeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.treeView.Font = new Font("MS UI Gothic", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.treeView.ImageIndex = 0;
            this.treeView.ImageList = this.imageList;
            this.treeView.ItemHeight = 20;
            this.treeView.Location = new Point(12, 49);
            this.treeView.Name = "treeView";
            this.treeView.SelectedImageIndex = 0;
            this.treeView.Size = new Size(193, 217);
            this.treeView.TabIndex = 4;
            this.treeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.treeView_NodeMouseClick);
            this.treeView.KeyDown += new KeyEventHandler(this.treeView_KeyDown);
            // 
            // buttonSelectAll
            // 
            this.buttonSelectAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonSelectAll.Location = new Point(211, 272);
            this.buttonSelectAll.Name = "buttonSelectAll";
            this.buttonSelectAll.Size = new Size(75, 23);
            this.buttonSelectAll.TabIndex = 2;
            this.buttonSelectAll.Text = "すべて選択";
            this.buttonSelectAll.UseVisualStyleBackColor = true;
            this.buttonSelectAll.Click += new EventHandler(this.buttonSelectAll_Click);
            // 
            // labelText
            // 
            this.labelText.AutoSize = true;
            this.labelText.Font = new Font("HG丸ｺﾞｼｯｸM-PRO", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.labelText.Location = new Point(12, 9);
            this.labelText.Name = "labelText";
            this.labelText.Size = new Size(0, 12);
            this.labelText.TabIndex = 5;
            // 
            // FolderSelectDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(578, 307);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.listViewFolders);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSelectAll);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.panelUpperFolder);
            this.Controls.Add(this.textBoxPath);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FolderSelectDialog";
            this.Text = "フォルダの選択";
            this.Load += new EventHandler(this.FolderSelectDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }


}
