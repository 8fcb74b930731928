/*
 * A three-step dialog that copies TIF images and SHP shape files to a chosen folder, meant for an
 * SD card. Each button handler stores the selected files or the destination folder and enables
 * Execute only when both are set. Execute first asks for the data's coordinate system, then walks
 * the files with a progress bar. Shape sets are copied as .shp, .shx and .dbf plus .trx. Images
 * are copied as an existing .gi4 or converted into one. A MapProject.xml listing the placed data
 * is written when the folder has none.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.Coordinate;

namespace AlnoRex.StdCtrls
{
    /// <summary>
    /// ファイルの配置ダイアログ
    /// </summary>
    public class CopyFilesToSDCardForm : System.Windows.Forms.Form
    {
        #region Windows フォームデザイナで生成されたコード

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Button buttonSelectFiles;
        private System.Windows.Forms.Button buttonSelectDestFolder;
        private System.Windows.Forms.Button buttonExecute;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelStep1;
        private System.Windows.Forms.Label labelStep2;
        private AlnoRex.StdCtrls.SmoothProgress smoothProgress;
        private System.Windows.Forms.Label labelStep3;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlnoRex.StdCtrls.CopyFilesToSDCardForm));
			this.labelTitle = new System.Windows.Forms.Label();
			this.buttonSelectFiles = new System.Windows.Forms.Button();
			this.buttonSelectDestFolder = new System.Windows.Forms.Button();
			this.buttonExecute = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelStep1 = new System.Windows.Forms.Label();
			this.labelStep2 = new System.Windows.Forms.Label();
			this.labelStep3 = new System.Windows.Forms.Label();
			this.smoothProgress = new AlnoRex.StdCtrls.SmoothProgress();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.labelTitle.Font = new System.Drawing.Font("メイリオ", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.labelTitle.Location = new System.Drawing.Point(14, 10);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(458, 47);
			this.labelTitle.TabIndex = 0;
			this.labelTitle.Text = "この機能は、複数の画像ファイルおよびSHAPEファイルをまとめてSDカードに配置するための機能" +
				"です。";
			// 
			// buttonSelectFiles
			// 
			this.buttonSelectFiles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSelectFiles.Font = new System.Drawing.Font("メイリオ", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.buttonSelectFiles.Location = new System.Drawing.Point(12, 80);
			this.buttonSelectFiles.Name = "buttonSelectFiles";
			this.buttonSelectFiles.Size = new System.Drawing.Size(460, 32);
			this.buttonSelectFiles.TabIndex = 1;
			this.buttonSelectFiles.Text = "配置するファイルを選択する";
			this.buttonSelectFiles.UseVisualStyleBackColor = true;
			this.buttonSelectFiles.Click += new System.EventHandler(this.buttonSelectFiles_Click);
			// 
			// buttonSelectDestFolder
			// 
			this.buttonSelectDestFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSelectDestFolder.Font = new System.Drawing.Font("メイリオ", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.buttonSelectDestFolder.Location = new System.Drawing.Point(12, 160);
			this.buttonSelectDestFolder.Name = "buttonSelectDestFolder";
			this.buttonSelectDestFolder.Size = new System.Drawing.Size(460, 32);
			this.buttonSelectDestFolder.TabIndex = 2;
			this.buttonSelectDestFolder.Text = "ファイルの配置先を指定する";
			this.buttonSelectDestFolder.UseVisualStyleBackColor = true;
			this.buttonSelectDestFolder.Click += new System.EventHandler(this.buttonSelectDestFolder_Click);
			// 
			// buttonExecute
			// 
			this.buttonExecute.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonExecute.Enabled = false;
			this.buttonExecute.Font = new System.Drawing.Font("メイリオ", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.buttonExecute.Location = new System.Drawing.Point(12, 240);
			this.buttonExecute.Name = "buttonExecute";
			this.buttonExecute.Size = new System.Drawing.Size(460, 32);
			this.buttonExecute.TabIndex = 3;
			this.buttonExecute.Text = "ファイルを配置する";
			this.buttonExecute.UseVisualStyleBackColor = true;
			this.buttonExecute.Click += new System.EventHandler(this.buttonExecute_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(376, 319);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(96, 32);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "閉じる";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// labelStep1
			// 
			this.labelStep1.AutoSize = true;
			this.labelStep1.Font = new System.Drawing.Font("メイリオ", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.labelStep1.Location = new System.Drawing.Point(12, 57);
			this.labelStep1.Name = "labelStep1";
			this.labelStep1.Size = new System.Drawing.Size(204, 20);
			this.labelStep1.TabIndex = 0;
			this.labelStep1.Text = "①ファイルを選択してください。";
			// 
			// labelStep2
			// 
			this.labelStep2.AutoSize = true;
			this.labelStep2.Font = new System.Drawing.Font("メイリオ", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.labelStep2.Location = new System.Drawing.Point(12, 137);
			this.labelStep2.Name = "labelStep2";
			this.labelStep2.Size = new System.Drawing.Size(325, 20);
			this.labelStep2.TabIndex = 0;
			this.labelStep2.Text = "②ファイルの配置先(SDカード)を選択してください。";
			this.labelStep2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// labelStep3
			// 
			this.labelStep3.AutoSize = true;
			this.labelStep3.Font = new System.Drawing.Font("メイリオ", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.labelStep3.Location = new System.Drawing.Point(12, 217);
			this.labelStep3.Name = "labelStep3";
			this.labelStep3.Size = new System.Drawing.Size(269, 20);
			this.labelStep3.TabIndex = 0;
			this.labelStep3.Text = "③ファイルの変換および配置を実行します。";
			// 
			// smoothProgress
			// 
			this.smoothProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.smoothProgress.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.smoothProgress.GegeColor = System.Drawing.Color.LightGreen;
			this.smoothProgress.IsStopped = false;
			this.smoothProgress.Location = new System.Drawing.Point(12, 278);
			this.smoothProgress.Name = "smoothProgress";
			this.smoothProgress.ShowStopButton = false;
			this.smoothProgress.Size = new System.Drawing.Size(460, 22);
			this.smoothProgress.TabIndex = 0;
			this.smoothProgress.TabStop = false;
			this.smoothProgress.Value = 100;
			this.smoothProgress.Visible = false;
			// 
			// CopyFilesToSDCardForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(484, 363);
			this.Controls.Add(this.smoothProgress);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonExecute);
			this.Controls.Add(this.buttonSelectDestFolder);
			this.Controls.Add(this.buttonSelectFiles);
			this.Controls.Add(this.labelStep3);
			this.Controls.Add(this.labelStep2);
			this.Controls.Add(this.labelStep1);
			this.Controls.Add(this.labelTitle);
			this.Font = new System.Drawing.Font("メイリオ", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CopyFilesToSDCardForm";
			this.ShowInTaskbar = false;
			this.Text = "ファイルの配置";
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion

        private string[] m_files = null;
        private string m_folder = "";

        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public CopyFilesToSDCardForm()
        {
			InitializeComponent();
			// The designer text is Japanese. For other languages every visible caption is replaced
			// here.
			if (!GIS.IsLangJp) {
				this.Text = "Allocation of files";
				this.labelTitle.Text = "This function allocates multiple image files and SHAPE files together in SD card.";
				this.labelStep1.Text = "(1) Please select files.";
				this.labelStep2.Text = "(2) Please select where (SD card) to place the files.";
				this.labelStep3.Text = "(3) Conversion and placement of the file will be done.";
				this.buttonSelectFiles.Text = "Select files to allocate";
				this.buttonSelectDestFolder.Text = "Designate where to allocate the files";
				this.buttonExecute.Text = "Allocate files";
				this.buttonCancel.Text = "Close";
			}
		}

        private void buttonSelectFiles_Click(object sender, System.EventArgs e)
        {
            bool isLangJp = GIS.IsLangJp;
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Multiselect = true;
            dlg.Filter = isLangJp ? "画像ファイル(*.TIF)|*.TIF|SHAPEファイル(*.SHP)|*.SHP" : "image file(*.TIF)|*.TIF|shape file(*.SHP)|*.SHP";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Cancelling the dialog keeps the previous selection.
                m_files = dlg.FileNames;
            }
            dlg.Dispose();

            // Execute stays disabled until at least one file and a non-empty folder are chosen.
            // The folder handler below uses the same test.
            buttonExecute.Enabled = (m_files != null && m_files.Length > 0 && m_folder != "");
        }

        private void buttonSelectDestFolder_Click(object sender, System.EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                m_folder = dlg.SelectedPath;
            }
            dlg.Dispose();

            buttonExecute.Enabled = (m_files != null && m_files.Length > 0 && m_folder != "");
        }

        private void buttonExecute_Click(object sender, System.EventArgs e)
        {
            CoordSelectForm dlg = new CoordSelectForm();
            // Cancelling the coordinate selection leaves the form unchanged and copies nothing.
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                dlg.Dispose();
                return;
            }

            GeoCoord coord = dlg.SelectedCoord;
            dlg.Dispose();

            Hashtable files = new Hashtable();
            // Each path maps to true, meaning it is still to be processed. Shape handling sets
            // companion files to false.
            foreach (string file in m_files) files.Add(file, true);

            // Disabling every button before the loop's Application.DoEvents keeps their Click
            // handlers from running again mid-copy.
            this.buttonCancel.Enabled = this.buttonExecute.Enabled = this.buttonSelectFiles.Enabled = this.buttonSelectDestFolder.Enabled = false;
            this.smoothProgress.Value = 0;
            this.smoothProgress.Visible = true;

            int currentStep = 0;
            int shpCount = 0;
            int imgCount = 0;

            bool isLangJp = GIS.IsLangJp;

            try
            {
                // The loop walks a clone, so the flag writes below change only the original table
                // that is read back. Hashtable gives no fixed order of files.
                IDictionaryEnumerator it = ((Hashtable)files.Clone()).GetEnumerator();
                while (it.MoveNext())
                {
                    string file = (string)it.Key;
                    Application.DoEvents();

                    ++currentStep;
                    // Progress counts every entry, skipped ones included. With 3 files it shows
                    // 33, 66 and 100.
                    smoothProgress.Value = 100 * currentStep / files.Count;
                    smoothProgress.Text = string.Format("{0}({1}/{2})", Path.GetFileName(file) + " を配置しています...", currentStep, files.Count);

                    // A companion already handled with its .shp is skipped here.
                    if (!(bool)files[file]) continue;

                    string destFullPath = m_folder + "\\" + Path.GetFileName(file);
                    string dirPath = Path.GetDirectoryName(file);
                    string ext = Path.GetExtension(file).ToLower();

                    // When the source folder is the destination, nothing is copied onto itself.
                    // Only the missing-.trx step still runs.
                    bool bSelfFolder = dirPath == m_folder;

                    if (ext == ".shp")
                    {
                        string shxPath = Path.ChangeExtension(file, ".shx");
                        string dbfPath = Path.ChangeExtension(file, ".dbf");
                        string trxPath = file + ".trx";

                        // Only mutates values of existing keys; the loop enumerates a copy, so
                        // the marks are read back from files itself.
                        if (files.Contains(shxPath)) files[shxPath] = false;
                        if (files.Contains(dbfPath)) files[dbfPath] = false;
                        if (files.Contains(trxPath)) files[trxPath] = false;

                        // A shape missing its .shx or .dbf is skipped without being counted.
                        if (!File.Exists(shxPath) || !File.Exists(dbfPath)) continue;

                        if (!bSelfFolder)
                        {
                            File.Copy(file, destFullPath, true);
                            File.Copy(shxPath, Path.ChangeExtension(destFullPath, ".shx"), true);
                            File.Copy(dbfPath, Path.ChangeExtension(destFullPath, ".dbf"), true);
                        }

                        if (File.Exists(trxPath))
                        {
                            if (!bSelfFolder)
                            {
                                File.Copy(trxPath, destFullPath + ".trx", true);
                            }
                        }
                        else
                        {
                            // When there is no .trx, the destination shape is opened and closed
                            // through ShpStorage with the chosen coordinate system instead of
                            // copying one.
                            ShpStorage storage = new ShpStorage();
                            storage.Open(destFullPath, coord);
                            storage.Close();
                        }

                        ++shpCount;
                    }
                    else if (ext == ".tif")
                    {
                        string gi4Path = file + ".gi4";

                        // An image with a .gi4 beside it is placed by copying that file. It is
                        // counted only when it was actually copied.
                        if (File.Exists(gi4Path))
                        {
                            if (!bSelfFolder)
                            {
                                File.Copy(gi4Path, m_folder + "\\" + Path.GetFileName(gi4Path), true);
                                ++imgCount;
                            }
                            continue;
                        }

                        // frame holds four x,y corners in order: origin, origin+w, origin+w+h,
                        // origin+h.
                        double[] frame = new double[8];
                        double[] fwf = GeoBigImageEx.LoadWorldFileForImg(file);
                        // Example world file {0.5, 0, 0, -0.5, 1000, 2000} with a 200×100 image
                        // gives w=100 and h=-50. The corners are (1000,2000), (1100,2000),
                        // (1100,1950) and (1000,1950).
                        if (fwf != null && fwf.Length == 6)
                        {
                            Image img = Image.FromFile(file);
                            double w = fwf[0] * img.Width;
                            double h = fwf[3] * img.Height;
                            frame[0] = fwf[4]; frame[1] = fwf[5];
                            frame[2] = frame[0] + w; frame[3] = frame[1];
                            frame[4] = frame[0] + w; frame[5] = frame[1] + h;
                            frame[6] = frame[0]; frame[7] = frame[1] + h;
                            img.Dispose();
                        }
                        else
                        {
                            short dummy = 0;
                            byte[] pData = GIS.Localizer.CurrentEncoding.GetBytes(file);
                            // Without a six-value world file, the corners are read from GeoTIFF
                            // tags using the path encoded in the current encoding. Images with
                            // neither are skipped.
                            bool bGeoTiff = GeoBigImageEx.GetGeoTiffFrame(pData, ref dummy, frame);
                            if (!bGeoTiff) continue;
                        }

                        GeoBigImageEx image = new GeoBigImageEx();

                        // The corners are converted in place from the chosen system to
                        // GIS.SystemCoord with axes swapped, matching the coordinate system that
                        // PrepareImages receives.
                        GeoTransrator trans = new GeoTransrator(coord, GIS.SystemCoord);
                        trans.AxisSwap = true;
                        trans.Convert(frame.Length / 2, frame); // world frame

                        string tempFolder = GIS.ModulePath;
                        // PrepareImages is expected to leave its output in the module folder as
                        // <image name>.gi4. That file is copied to the destination and then
                        // deleted.
                        string gi4File = tempFolder + "\\" + Path.GetFileName(file) + ".gi4";

                        destFullPath = m_folder + "\\" + Path.GetFileName(file) + ".gi4";

                        image.PrepareImages(file, tempFolder, frame, GIS.SystemCoord, null);

                        File.Copy(gi4File, destFullPath, true);
                        File.Delete(gi4File);

                        ++imgCount;
                    }
                }

				/* MapProjectFile を用意する */
            	string mapprojectFile = m_folder + "\\MapProject.xml";
				// An existing MapProject.xml is never overwritten. A new one lists the shapes in
				// the chosen system and the images in the system coordinate system, each only if
				// any were placed.
				if (!File.Exists(mapprojectFile))
				{
					MapProjectFile mapprojfile = new MapProjectFile();
					mapprojfile.FileName = mapprojectFile;

					if (shpCount > 0) mapprojfile.MapFiles.Add(new MapProjectFile.MapFileInfo("Shape", m_folder, isLangJp ? "図形" : "Fig", "*.shp", "", coord));
					if (imgCount > 0) mapprojfile.MapFiles.Add(new MapProjectFile.MapFileInfo("Image", m_folder, isLangJp ? "画像" : "Img", "*.tif", "", GIS.SystemCoord));
					mapprojfile.Save();
				}

                smoothProgress.Value = 100;
                smoothProgress.Text = isLangJp ? "ファイルの配置が完了しました。" : "File allocation completed.";
            }
            catch (Exception ex)
            {
                smoothProgress.Value = 100;
                smoothProgress.Text = isLangJp ? "ファイルを配置できませんでした。" : "Failed to allocate the file.";
                MessageBox.Show(ex.Message);
            }
            // Buttons are re-enabled after both success and failure.
            this.buttonCancel.Enabled = this.buttonExecute.Enabled = this.buttonSelectFiles.Enabled = this.buttonSelectDestFolder.Enabled = true;
        }

    }
}
