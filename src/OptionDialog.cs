/*
 * Lets the user edit the grid row and column counts held in an ApplicationConfigration. Setting
 * Config copies the counts into the two up-down controls. OK writes them back into that same
 * object and closes with DialogResult.OK, while Cancel closes without touching it. Config must be
 * set before the dialog is shown, because the OK handler writes through it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PhotoPanorama
{
	/// <summary>
	/// オプション設定ダイアログ
	/// </summary>
	public class OptionDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label verticalCountLabel;
		private System.Windows.Forms.NumericUpDown verticalCountUpDown;
		private System.Windows.Forms.Label horizonalCountLabel;
		private System.Windows.Forms.NumericUpDown horizonalCountUpDown;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;
		private ApplicationConfigration config;

		public OptionDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 編集する設定。OK の時だけ値を書き込む
		/// </summary>
		public ApplicationConfigration Config
		{
			get {
				return config;
			}
			// NumericUpDown throws when Value is set outside its range, and that range is a
			// minimum of 1 and the default maximum. A stored count outside that range therefore
			// fails here.
			set {
				config = value;
				verticalCountUpDown.Value = config.VerticalCount;
				horizonalCountUpDown.Value = config.HorizonalCount;
			}
		}

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。この箇所の内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.verticalCountLabel = new System.Windows.Forms.Label();
			this.verticalCountUpDown = new System.Windows.Forms.NumericUpDown();
			this.horizonalCountLabel = new System.Windows.Forms.Label();
			this.horizonalCountUpDown = new System.Windows.Forms.NumericUpDown();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.verticalCountUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.horizonalCountUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// verticalCountLabel
			// 
			this.verticalCountLabel.Location = new System.Drawing.Point(16, 16);
			this.verticalCountLabel.Name = "verticalCountLabel";
			this.verticalCountLabel.Size = new System.Drawing.Size(96, 24);
			this.verticalCountLabel.TabIndex = 0;
			this.verticalCountLabel.Text = "Grid rows";
			// 
			// verticalCountUpDown
			// 
			// Normalize needs at least one row and one column.
			this.verticalCountUpDown.Location = new System.Drawing.Point(120, 16);
			this.verticalCountUpDown.Minimum = new System.Decimal(new int[] {
																				1,
																				0,
																				0,
																				0});
			this.verticalCountUpDown.Name = "verticalCountUpDown";
			this.verticalCountUpDown.Size = new System.Drawing.Size(64, 19);
			this.verticalCountUpDown.TabIndex = 1;
			// 
			// horizonalCountLabel
			// 
			this.horizonalCountLabel.Location = new System.Drawing.Point(16, 48);
			this.horizonalCountLabel.Name = "horizonalCountLabel";
			this.horizonalCountLabel.Size = new System.Drawing.Size(96, 24);
			this.horizonalCountLabel.TabIndex = 2;
			this.horizonalCountLabel.Text = "Grid columns";
			// 
			// horizonalCountUpDown
			// 
			this.horizonalCountUpDown.Location = new System.Drawing.Point(120, 48);
			this.horizonalCountUpDown.Minimum = new System.Decimal(new int[] {
																				 1,
																				 0,
																				 0,
																				 0});
			this.horizonalCountUpDown.Name = "horizonalCountUpDown";
			this.horizonalCountUpDown.Size = new System.Drawing.Size(64, 19);
			this.horizonalCountUpDown.TabIndex = 3;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(16, 88);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(80, 24);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(112, 88);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(80, 24);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			// 
			// OptionDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(208, 128);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cancelButton,
																		  this.okButton,
																		  this.horizonalCountUpDown,
																		  this.horizonalCountLabel,
																		  this.verticalCountUpDown,
																		  this.verticalCountLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Option";
			((System.ComponentModel.ISupportInitialize)(this.verticalCountUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.horizonalCountUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// The counts take effect at the next start, when MainForm builds its buttons.
			config.VerticalCount = (int)verticalCountUpDown.Value;
			config.HorizonalCount = (int)horizonalCountUpDown.Value;
			this.DialogResult = DialogResult.OK;
		}
	}
}
