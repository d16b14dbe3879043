/*
 * Window for moving face data between files: the user picks an input file and an output file, each
 * labelled with the type that Module1.GetFileType reports. Transfer loads racial data from the
 * input path and saves it to the output path through Module1.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FaceGenRacial;

namespace FaceGenExchange {
	public partial class Form1 : Form {
		/// <summary>
		/// If InitializeComponent or the folder lookup throws, initialized stays false and the
		/// finally block disposes the form before the exception propagates. Both dialogs start in
		/// the My Games folder under the user's documents.
		/// </summary>
		public Form1() {
			bool initialized = false;
			try {
				InitializeComponent();
				this.SelectInputFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My Games";
				this.SelectOutputFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My Games";
				initialized = true;
			} finally {
				if (!initialized) {
					base.Dispose(true);
				}
			}
		}

		private TextBox InputFileText;
		private OpenFileDialog SelectInputFile;
		private Button InputFileButton;
		private TextBox OutputFileText;
		private Button OutputFileButton;
		private OpenFileDialog SelectOutputFile;
		private Button DoItButton;
		private Button CancelButton;
		private Label InputFileType;
		private Label OutputFileType;
		private GroupBox InputGroup;
		private GroupBox OutputGroup;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Called from Dispose(true); the null check skips the container when none exists.
		/// </summary>
		private void DisposeComponents() {
			if (components != null) {
				components.Dispose();
			}
		}

		/// <summary>
		/// AutoScaleMode.None and equal minimum and maximum sizes keep the fixed pixel layout.
		/// AcceptButton makes Enter run Transfer.
		/// </summary>
		private void InitializeComponent() {
			InputFileText = new TextBox();
			SelectInputFile = new OpenFileDialog();
			InputFileButton = new Button();
			OutputFileText = new TextBox();
			OutputFileButton = new Button();
			SelectOutputFile = new OpenFileDialog();
			DoItButton = new Button();
			CancelButton = new Button();
			InputFileType = new Label();
			OutputFileType = new Label();
			InputGroup = new GroupBox();
			OutputGroup = new GroupBox();
			InputGroup.SuspendLayout();
			OutputGroup.SuspendLayout();
			base.SuspendLayout();
			this.InputFileText.Location = new Point(12, 29);
			this.InputFileText.MaxLength = 260;
			this.InputFileText.Name = "InputFileText";
			this.InputFileText.Size = new Size(629, 20);
			this.InputFileText.TabIndex = 0;
			this.InputFileText.TextChanged += new EventHandler(this.InputFileText_TextChanged);
			this.SelectInputFile.Filter = "All files|*.*|Oblivion Save|*.ess|Fallout Save|*.fos|Facegen File|*.fg";
			this.SelectInputFile.Title = "Input File";
			this.InputFileButton.Location = new Point(690, 18);
			this.InputFileButton.Name = "InputFileButton";
			this.InputFileButton.Size = new Size(152, 40);
			this.InputFileButton.TabIndex = 1;
			this.InputFileButton.Text = "Browse ...";
			this.InputFileButton.UseVisualStyleBackColor = true;
			this.InputFileButton.Click += new EventHandler(this.InputFileButton_Click);
			this.OutputFileText.Location = new Point(13, 31);
			this.OutputFileText.MaxLength = 260;
			this.OutputFileText.Name = "OutputFileText";
			this.OutputFileText.Size = new Size(629, 20);
			this.OutputFileText.TabIndex = 2;
			this.OutputFileButton.Location = new Point(692, 20);
			this.OutputFileButton.Name = "OutputFileButton";
			this.OutputFileButton.Size = new Size(151, 40);
			this.OutputFileButton.TabIndex = 3;
			this.OutputFileButton.Text = "Browse ...";
			this.OutputFileButton.UseVisualStyleBackColor = true;
			this.OutputFileButton.Click += new EventHandler(this.OutputFileButton_Click);
			this.SelectOutputFile.CheckFileExists = false;
			this.SelectOutputFile.Filter = "All files|*.*|Oblivion Save|*.ess|Fallout Save|*.fos|Facegen File|*.fg";
			this.SelectOutputFile.Title = "Output File";
			this.DoItButton.Location = new Point(740, 283);
			this.DoItButton.Name = "DoItButton";
			this.DoItButton.Size = new Size(143, 41);
			this.DoItButton.TabIndex = 4;
			this.DoItButton.Text = "Transfer";
			this.DoItButton.UseVisualStyleBackColor = true;
			this.DoItButton.Click += new EventHandler(this.DoItButton_Click);
			this.CancelButton.DialogResult = DialogResult.Cancel;
			this.CancelButton.Location = new Point(548, 283);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.Size = new Size(143, 41);
			this.CancelButton.TabIndex = 5;
			this.CancelButton.Text = "Cancel";
			this.CancelButton.UseVisualStyleBackColor = true;
			this.CancelButton.Click += new EventHandler(this.CancelButton_Click);
			this.InputFileType.AutoSize = true;
			this.InputFileType.Location = new Point(24, 67);
			this.InputFileType.Name = "InputFileType";
			this.InputFileType.Size = new Size(52, 13);
			this.InputFileType.TabIndex = 6;
			this.InputFileType.Text = "File type :";
			this.OutputFileType.AutoSize = true;
			this.OutputFileType.Location = new Point(25, 66);
			this.OutputFileType.Name = "OutputFileType";
			this.OutputFileType.Size = new Size(52, 13);
			this.OutputFileType.TabIndex = 7;
			this.OutputFileType.Text = "File type :";
			this.InputGroup.Controls.Add(this.InputFileType);
			this.InputGroup.Controls.Add(this.InputFileButton);
			this.InputGroup.Controls.Add(this.InputFileText);
			this.InputGroup.Location = new Point(40, 25);
			this.InputGroup.Name = "InputGroup";
			this.InputGroup.Size = new Size(872, 98);
			this.InputGroup.TabIndex = 8;
			this.InputGroup.TabStop = false;
			this.InputGroup.Text = "Input File";
			this.OutputGroup.Controls.Add(this.OutputFileType);
			this.OutputGroup.Controls.Add(this.OutputFileButton);
			this.OutputGroup.Controls.Add(this.OutputFileText);
			this.OutputGroup.Location = new Point(39, 146);
			this.OutputGroup.Name = "OutputGroup";
			this.OutputGroup.Size = new Size(872, 98);
			this.OutputGroup.TabIndex = 9;
			this.OutputGroup.TabStop = false;
			this.OutputGroup.Text = "OutputFile";
			this.AcceptButton = DoItButton;
			base.AutoScaleMode = AutoScaleMode.None;
			base.ClientSize = new Size(949, 348);
			this.Controls.Add(this.OutputGroup);
			this.Controls.Add(this.InputGroup);
			this.Controls.Add(this.CancelButton);
			this.Controls.Add(this.DoItButton);
			this.MaximizeBox = false;
			base.MaximumSize = new Size(965, 384);
			base.MinimumSize = new Size(965, 384);
			base.Name = "Form1";
			this.ShowIcon = false;
			base.StartPosition = FormStartPosition.CenterScreen;
			base.Text = "FaceGen Exchange v0.3 beta";
			this.InputGroup.ResumeLayout(false);
			this.InputGroup.PerformLayout();
			this.OutputGroup.ResumeLayout(false);
			this.OutputGroup.PerformLayout();
			base.ResumeLayout(false);
		}
		/// <summary>
		/// Cancelling the dialog leaves the path and type label unchanged.
		/// </summary>
		private void InputFileButton_Click(object sender, EventArgs e) {
			if (this.SelectInputFile.ShowDialog() != DialogResult.OK) {
				return;
			}
			this.InputFileText.Text = this.SelectInputFile.FileName;
			switch (Module1.GetFileType(this.SelectInputFile.FileName)) {
				case GetFileEnum.OBLSAVE:
					this.InputFileType.Text = "File type : Oblivion save file";
					break;
				case GetFileEnum.FOSAVE:
					this.InputFileType.Text = "File type : Fallout save file";
					break;
				case GetFileEnum.FGA:
					this.InputFileType.Text = "File type : FG file";
					break;
				default:
					this.InputFileType.Text = "File type : Unknown";
					break;
			}
		}
		private void CancelButton_Click(object sender, EventArgs e) {
			base.Close();
		}
		/// <summary>
		/// The racial data lives on the stack and Module1 gets its address. The &amp;&amp; means
		/// saving runs only after a successful load, and the message appears only when both calls
		/// return true.
		/// </summary>
		private unsafe void DoItButton_Click(object sender, EventArgs e) {
			FaceGenRacial racial = new FaceGenRacial();
			FaceGenRacial* target = &racial;
			Module1.SetDisplayReadErrors(target, true);
			if (Module1.LoadRacialFile(target, this.InputFileText.Text) && Module1.SaveRacialFile(target, this.OutputFileText.Text)) {
				MessageBox.Show("Transfer complete.", "FaceGenExchange", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
		private void InputFileText_TextChanged(object sender, EventArgs e) {
		}
		private void OutputFileButton_Click(object sender, EventArgs e) {
			if (this.SelectOutputFile.ShowDialog() != DialogResult.OK) {
				return;
			}
			this.OutputFileText.Text = this.SelectOutputFile.FileName;
			switch (Module1.GetFileType(this.SelectOutputFile.FileName)) {
				case GetFileEnum.OBLSAVE:
					this.OutputFileType.Text = "File type : Oblivion save file";
					break;
				case GetFileEnum.FOSAVE:
					this.OutputFileType.Text = "File type : Fallout save file";
					break;
				case GetFileEnum.FGA:
					this.OutputFileType.Text = "File type : FG file";
					break;
				default:
					// Unlike the input handler, a .fg name still counts as FG. EndsWith is
					// case-sensitive, so a name ending in .FG shows Unknown.
					if (this.SelectOutputFile.FileName.EndsWith(".fg")) {
						this.OutputFileType.Text = "File type : FG file";
					} else {
						this.OutputFileType.Text = "File type : Unknown";
					}
					break;
			}
		}
		/// <summary>
		/// The finally block makes sure the base form is disposed even if releasing the components
		/// throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				try {
					this.DisposeComponents();
				} finally {
					base.Dispose(true);
				}
			} else {
				base.Dispose(false);
			}
		}
	}
}
