/*
 * Lets the user drag a rectangle over a bitmap to choose the part to keep. The caller sets bitmap
 * before showing the dialog, and Load fits the picture box to it. The mouse handlers track a drag
 * clamped to the box and, on release, turn it into fractions of the box size. Paint outlines
 * either the live drag or the stored selection. The caller then reads bOk together with the four
 * trim fractions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PhotoPanorama
{
	/// <summary>
	/// トリミング範囲を指定するダイアログ
	/// </summary>
	public class TrimingDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Outer bound of the displayed picture; Load shrinks the box inside it to keep the
		/// bitmap's aspect.
		/// </summary>
		private const int PICTURE_AREA_WIDTH = 640;
		private const int PICTURE_AREA_HEIGHT = 480;
		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Load reads this bitmap's size and displays it, so it must be set before the dialog is
		/// shown.
		/// </summary>
		public Bitmap bitmap;
		/// <summary>
		/// Set only in the OK handler, so any other way of closing leaves it false.
		/// </summary>
		public bool bOk = false;

		/// <summary>
		/// Trim values are fractions of the bitmap size from 0 to 1, taken from the drag over the
		/// displayed picture.
		/// </summary>
		public double trimLeft = 0.0;
		public double trimTop = 0.0;
		public double trimRight = 1.0;
		public double trimBottom = 1.0;

		/// <summary>
		/// True only between a press and a release on the box; dragStart and dragEnd are box
		/// pixels, already clamped.
		/// </summary>
		private bool dragging = false;
		private Point dragStart;
		private Point dragEnd;

		public TrimingDialog()
		{
			InitializeComponent();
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
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// pictureBox
			// 
			this.pictureBox.Cursor = System.Windows.Forms.Cursors.Cross;
			this.pictureBox.Location = new System.Drawing.Point(8, 8);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(640, 480);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox.TabIndex = 0;
			this.pictureBox.TabStop = false;
			this.pictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox_Paint);
			this.pictureBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
			this.pictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseMove);
			this.pictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(464, 496);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(80, 24);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(568, 496);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(80, 24);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			// 
			// TrimingDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(656, 528);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cancelButton,
																		  this.okButton,
																		  this.pictureBox});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TrimingDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Trim Image";
			this.Load += new System.EventHandler(this.TrimingDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void TrimingDialog_Load(object sender, System.EventArgs e)
		{
			// The bitmap is enlarged to fit the picture area with its aspect kept, so the drag
			// over the displayed size gives the same fractions as over the bitmap.
			double scale = Math.Min( (double)PICTURE_AREA_WIDTH/bitmap.Width, (double)PICTURE_AREA_HEIGHT/bitmap.Height );
			// For a 400x300 bitmap, scale is min(1.6, 1.6) = 1.6, giving a 640x480 box. A 300x400
			// bitmap gives min(2.133, 1.2) = 1.2 and a 360x480 box.
			pictureBox.Size = new Size( (int)(bitmap.Width*scale), (int)(bitmap.Height*scale) );
			pictureBox.Image = bitmap;
		}

		/// <summary>
		/// Clamps to 0..Width and 0..Height inclusive, so a drag leaving the picture stops at its
		/// edge; for example (-10, -10) becomes (0, 0).
		/// </summary>
		private Point ClampToPicture( int x, int y )
		{
			return new Point( Math.Max( 0, Math.Min( x, pictureBox.Width ) ),
				Math.Max( 0, Math.Min( y, pictureBox.Height ) ) );
		}

		/// <summary>
		/// ドラッグした範囲。どの方向にドラッグしても左上が始点になる
		/// </summary>
		private Rectangle DragRectangle()
		{
			return Rectangle.FromLTRB( Math.Min( dragStart.X, dragEnd.X ), Math.Min( dragStart.Y, dragEnd.Y ),
				Math.Max( dragStart.X, dragEnd.X ), Math.Max( dragStart.Y, dragEnd.Y ) );
		}

		private void pictureBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			dragging = true;
			dragStart = ClampToPicture( e.X, e.Y );
			// Start and end coincide until the mouse moves, so an immediate release gives an empty
			// rectangle.
			dragEnd = dragStart;
		}

		private void pictureBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ( dragging ) {
				dragEnd = ClampToPicture( e.X, e.Y );
				pictureBox.Invalidate();
			}
		}

		private void pictureBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A release without a press on the box changes nothing.
			if ( !dragging ) {
				return;
			}
			dragging = false;
			dragEnd = ClampToPicture( e.X, e.Y );
			Rectangle rectangle = DragRectangle();
			// A drag that encloses no area (a plain click) leaves the selection as it was, since
			// an empty trim would make CreateStretchBitmap ask for a zero-size bitmap.
			if ( rectangle.Width > 0 && rectangle.Height > 0 ) {
				// With a 640x480 box, a drag from (320, 320) to (0, 0) gives left 0, top 0, right
				// 0.5 and bottom 320/480 ≈ 0.667.
				trimLeft = (double)rectangle.Left/pictureBox.Width;
				trimTop = (double)rectangle.Top/pictureBox.Height;
				trimRight = (double)rectangle.Right/pictureBox.Width;
				trimBottom = (double)rectangle.Bottom/pictureBox.Height;
			}
			pictureBox.Invalidate();
		}

		private void pictureBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Rectangle rectangle;
			if ( dragging ) {
				rectangle = DragRectangle();
			} else {
				// Maps the stored fractions back to box pixels. One pixel comes off the right and
				// bottom so that a full selection of 1.0 is outlined on the box's last pixel,
				// Width-1, and not past it.
				rectangle = Rectangle.FromLTRB( (int)(trimLeft*pictureBox.Width), (int)(trimTop*pictureBox.Height),
					(int)(trimRight*pictureBox.Width)-1, (int)(trimBottom*pictureBox.Height)-1 );
			}
			// A white dashed line over a black one shows on any picture.
			using ( Pen pen = new Pen( Color.White ) ) {
				pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				e.Graphics.DrawRectangle( Pens.Black, rectangle );
				e.Graphics.DrawRectangle( pen, rectangle );
			}
		}

		/// <summary>
		/// The button's DialogResult.OK closes the dialog after this handler runs.
		/// </summary>
		private void okButton_Click(object sender, System.EventArgs e)
		{
			bOk = true;
		}
	}
}
