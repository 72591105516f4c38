/*
 * Loads a JPEG, splits the trimmed image into a grid of horizonalCount columns and verticalCount
 * rows, and lets the user scale each column and row on its own, then previews, saves or copies the
 * stretched result. The per-column and per-row factors live in horizonalMagnification and
 * verticalMagnification; the +/- buttons change one entry, normalizeMagnification smooths them,
 * and each such change ends in DrawControl. DrawControl renders the reduced originalBitmap through
 * CreateStretchBitmap and then repositions every cell control with SetMgnButtonLayout. Loading
 * replaces fullSizeOriginalBitmap, resets trim and factors, and calls SetOffscreenBitmap to
 * rebuild the reduced copy, while saving and copying render fullSizeOriginalBitmap at scale 1.
 * Grid counts, preview size and grid flag are read from the config in the constructor, and the
 * last two are written back when the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace PhotoPanorama
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Top-left of the preview inside bodyPanel; the 32-pixel margin holds the two 16-pixel
		/// strips of + and - buttons above and to the left of the image.
		/// </summary>
		private const int PICTURE_BOX_OFFSET_X = 32;
		private const int PICTURE_BOX_OFFSET_Y = 32;
		// One press of a +/- button multiplies or divides the magnification by this factor, so a
		// cell never reaches zero.
		private const double MAGNIFICATION_STEP = 1.1;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.Panel toolbarPanel;
		private System.Windows.Forms.Panel bodyPanel;

		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.PictureBox originalAspectPictureBox;
		/// <summary>
		/// One factor per row (and per column below); only a factor's share of the sum sets its
		/// cell size, while the mean of the factors scales the whole output, so all 1.0 renders the
		/// trimmed image unstretched.
		/// </summary>
		private double[] verticalMagnification;
		private double[] horizonalMagnification;

		/// <summary>
		/// Each array is indexed in step with the matching magnification array, and every control's
		/// Tag holds that index for the click handlers.
		/// </summary>
		private System.Windows.Forms.Button[] verticalMgnUpButton;
		private System.Windows.Forms.Button[] horizonalMgnUpButton;
		private System.Windows.Forms.Button[] verticalMgnDownButton;
		private System.Windows.Forms.Button[] horizonalMgnDownButton;
		private System.Windows.Forms.CheckBox[] verticalRockButton;
        private System.Windows.Forms.CheckBox[] horizonalRockButton;
        /// <summary>
        /// The constructor overwrites these from the config before any array is allocated, so all
        /// factor and control arrays share the config's counts.
        /// </summary>
        private static int verticalCount = 24;
        private static int horizonalCount = 32;
		private System.Windows.Forms.Button resetButton;
		private System.Windows.Forms.Button normalizeButton;
		private System.Windows.Forms.CheckBox gridCheck;
		private System.Windows.Forms.Label PreviewSizeLabel;
		private System.Windows.Forms.NumericUpDown sizeUpDown;
		private System.Windows.Forms.MenuItem menuOpen;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.MenuItem menuSave;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.Button trimImage;
		/// <summary>
		/// The reduced preview copy and the loaded image; both start as blank bitmaps so the
		/// Dispose calls in the load path and in SetOffscreenBitmap always have an object to
		/// release.
		/// </summary>
		private Bitmap originalBitmap = new Bitmap( 64, 48 );
		private Bitmap fullSizeOriginalBitmap = new Bitmap( 128, 96 );

		/// <summary>
		/// Taking the parent of UserAppDataPath puts the settings file one folder above the
		/// application's user data folder.
		/// </summary>
		private string configFileName = Directory.GetParent( System.Windows.Forms.Application.UserAppDataPath ).FullName
			+ @"\CommonSettings.config";
		private ApplicationConfigration config = null;

		/// <summary>
		/// Trim edges are fractions of the source width and height, from 0 to 1;
		/// CreateStretchBitmap, the save width and the original-aspect view all multiply them by
		/// the bitmap in use, so the same values apply to the reduced and the full-size image.
		/// </summary>
		private double trimTop = 0.0;
		private double trimLeft = 0.0;
		private double trimRight = 1.0;
		private double trimBottom = 1.0;
		private System.Windows.Forms.GroupBox qualityGroup;
		private System.Windows.Forms.RadioButton qualityVeryLawRadio;
		private System.Windows.Forms.RadioButton qualityLowRadio;
		private System.Windows.Forms.RadioButton qualityNormalRadio;
		private System.Windows.Forms.RadioButton qualityLittleGoodRadio;
		private System.Windows.Forms.ContextMenu normalizeMenu;
		private System.Windows.Forms.MenuItem menuNormalize2;
		private System.Windows.Forms.MenuItem menuNormalize4;
		private System.Windows.Forms.MenuItem menuNormalize8;
		private System.Windows.Forms.MenuItem menuNormalize16;
		private System.Windows.Forms.MenuItem menuNormalize32;
		private System.Windows.Forms.MenuItem menuNormalize64;
		private System.Windows.Forms.MenuItem menuNormalize128;
		private System.Windows.Forms.MenuItem menuEdit;
		private System.Windows.Forms.MenuItem menuCopyToClipboard;
		private System.Windows.Forms.MenuItem menuNormalize4096;
		private System.Windows.Forms.MenuItem menuVersion;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Button viewOriginalAspectButton;

		/// <summary>
		/// Preview size in percent, copied from sizeUpDown (25 to 1000).
		/// </summary>
		private int fShowSize = 12;
		private System.Windows.Forms.MenuItem menuEditSeparator1;
		private System.Windows.Forms.MenuItem menuOption;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The order matters: InitializeComponent creates bodyPanel and pictureBox, the config
		/// supplies the counts, the arrays and controls are built from those counts, and only then
		/// are gridCheck and sizeUpDown set, because their change handlers call DrawControl, which
		/// walks every array.
		/// </summary>
		public MainForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			config = ApplicationConfigration.LoadFromFile( configFileName );

			// A null result from LoadFromFile falls back to a freshly constructed configuration
			// with its own defaults.
			if ( config == null ) {
				config = new ApplicationConfigration();
			}
			verticalCount = config.VerticalCount;
			horizonalCount = config.HorizonalCount;
			// 画像操作ボタンを配置する
			verticalMagnification = new double[verticalCount];
			horizonalMagnification = new double[horizonalCount];
			for ( int i=0; i<verticalMagnification.Length; i++ ) {
				verticalMagnification[i] = 1.0;
			}
			for ( int i=0; i<horizonalMagnification.Length; i++ ) {
				horizonalMagnification[i] = 1.0;
			}

			verticalMgnUpButton = new Button[verticalCount];
			horizonalMgnUpButton = new Button[horizonalCount];
			verticalMgnDownButton = new Button[verticalCount];
			horizonalMgnDownButton = new Button[horizonalCount];
			verticalRockButton = new CheckBox[verticalCount];
			horizonalRockButton = new CheckBox[horizonalCount];
			// The version dialog is shown modelessly as a splash while the controls are built; its
			// OK button is hidden and Invalidate plus Update paint it at once.
			VersionDialog versionDialog = new VersionDialog();
			versionDialog.Show();
			versionDialog.okButton.Visible = false;
			versionDialog.Invalidate();
			versionDialog.Update();
			// Under Mono a window is mapped and painted only when its messages are processed.
			Application.DoEvents();

			// Only the Y of these buttons (0 for +, 16 for -) is kept; SetMgnButtonLayout
			// recomputes X and Width from the factors on every draw.
			for ( int i=0; i<horizonalMgnUpButton.Length; i++ ) {
				Button button = new Button();
				button.Location = new Point( i*32, 0 );
				button.Name = "horizonalMgnUpButton" + i.ToString();
				button.Size = new System.Drawing.Size(32, 16);
				button.TabIndex = 0;
				button.TabStop = false;
				button.Text = "+";
				button.Tag = i;
				button.Click += new System.EventHandler( this.horizonalMagnUpButton_Click );
				button.FlatStyle = FlatStyle.Popup;
				horizonalMgnUpButton[i] = button;
				bodyPanel.Controls.Add( button );
			}
			for ( int i=0; i<horizonalMgnDownButton.Length; i++ ) {
				Button button = new Button();
				button.Location = new Point( i*32, 16 );
				button.Name = "horizonalMgnDownButton" + i.ToString();
				button.Size = new System.Drawing.Size(32, 16);
				button.TabIndex = 0;
				button.TabStop = false;
				button.Text = "-";
				button.Tag = i;
				button.Click += new System.EventHandler( this.horizonalMagnDownButton_Click );
				button.FlatStyle = FlatStyle.Popup;
				horizonalMgnDownButton[i] = button;
				bodyPanel.Controls.Add( button );
			}

			// No location is set here; SetMgnButtonLayout places these check boxes in a row just
			// below the picture and a column just to its right.
			for ( int i=0; i<horizonalRockButton.Length; i++ ) {
				CheckBox button = new CheckBox();
				button.Name = "horizonalRockButton" + i.ToString();
				button.Size = new System.Drawing.Size(32, 32);
				button.TabIndex = 0;
				button.TabStop = false;
				button.Text = "U";
				button.Tag = i;
				button.CheckedChanged += new System.EventHandler( this.rockButton_CheckedChanged );
				button.BackColor = Color.LightGray;
				button.Appearance = Appearance.Button;
				horizonalRockButton[i] = button;
				bodyPanel.Controls.Add( button );
			}

			// Here the X (0 for +, 16 for -) stays fixed and SetMgnButtonLayout recomputes Y and
			// Height.
			for ( int i=0; i<verticalMgnUpButton.Length; i++ ) {
				Button button = new Button();
				button.Location = new Point( 0, i*32 );
				button.Name = "verticalMgnUpButton" + i.ToString();
				button.Size = new System.Drawing.Size(16, 32);
				button.TabIndex = 0;
				button.TabStop = false;
				button.Text = "+";
				button.Tag = i;
				button.Click += new System.EventHandler( this.verticalMagnUpButton_Click );
				button.FlatStyle = FlatStyle.Popup;
				verticalMgnUpButton[i] = button;
				bodyPanel.Controls.Add( button );
			}
			for ( int i=0; i<verticalMgnDownButton.Length; i++ ) {
				Button button = new Button();
				button.Location = new Point( 16, i*32 );
				button.Name = "verticalMgnDownButton" + i.ToString();
				button.Size = new System.Drawing.Size(16, 32);
				button.TabIndex = 0;
				button.TabStop = false;
				button.Text = "-";
				button.Tag = i;
				button.Click += new System.EventHandler( this.verticalMagnDownButton_Click );
				button.FlatStyle = FlatStyle.Popup;
				verticalMgnDownButton[i] = button;
				bodyPanel.Controls.Add( button );
			}

			for ( int i=0; i<verticalRockButton.Length; i++ ) {
				CheckBox button = new CheckBox();
				button.Name = "verticalRockButton" + i.ToString();
				button.Size = new System.Drawing.Size(32, 32);
				button.TabIndex = 0;
				button.TabStop = false;
				button.Text = "U";
				button.Tag = i;
				button.CheckedChanged += new System.EventHandler( this.rockButton_CheckedChanged );
				button.BackColor = Color.LightGray;
				button.Appearance = Appearance.Button;
				verticalRockButton[i] = button;
				bodyPanel.Controls.Add( button );
			}

			// ビットマップの左上に移動する
			pictureBox.Location = new Point( PICTURE_BOX_OFFSET_X, PICTURE_BOX_OFFSET_Y );

			// とりあえずコントロールにロックをかける
			LockControls();
			// Holds the splash on screen for 1.5 seconds before it is disposed at the end of the
			// constructor.
			Thread.Sleep( 1500 );
			// These assignments may raise CheckedChanged and ValueChanged and so run DrawControl
			// on the blank bitmap; config.Size must lie between 25 and 1000, since NumericUpDown
			// throws for a value outside Minimum and Maximum.
			gridCheck.Checked = config.ShowGrid;
			sizeUpDown.Value = config.Size;
			versionDialog.Dispose();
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

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。この箇所の内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuOpen = new System.Windows.Forms.MenuItem();
			this.menuSave = new System.Windows.Forms.MenuItem();
			this.menuEdit = new System.Windows.Forms.MenuItem();
			this.menuCopyToClipboard = new System.Windows.Forms.MenuItem();
			this.menuEditSeparator1 = new System.Windows.Forms.MenuItem();
			this.menuOption = new System.Windows.Forms.MenuItem();
			this.menuVersion = new System.Windows.Forms.MenuItem();
			this.toolbarPanel = new System.Windows.Forms.Panel();
			this.qualityGroup = new System.Windows.Forms.GroupBox();
			this.qualityLittleGoodRadio = new System.Windows.Forms.RadioButton();
			this.qualityNormalRadio = new System.Windows.Forms.RadioButton();
			this.qualityLowRadio = new System.Windows.Forms.RadioButton();
			this.qualityVeryLawRadio = new System.Windows.Forms.RadioButton();
			this.trimImage = new System.Windows.Forms.Button();
			this.PreviewSizeLabel = new System.Windows.Forms.Label();
			this.sizeUpDown = new System.Windows.Forms.NumericUpDown();
			this.gridCheck = new System.Windows.Forms.CheckBox();
			this.normalizeButton = new System.Windows.Forms.Button();
			this.normalizeMenu = new System.Windows.Forms.ContextMenu();
			this.menuNormalize2 = new System.Windows.Forms.MenuItem();
			this.menuNormalize4 = new System.Windows.Forms.MenuItem();
			this.menuNormalize8 = new System.Windows.Forms.MenuItem();
			this.menuNormalize16 = new System.Windows.Forms.MenuItem();
			this.menuNormalize32 = new System.Windows.Forms.MenuItem();
			this.menuNormalize64 = new System.Windows.Forms.MenuItem();
			this.menuNormalize128 = new System.Windows.Forms.MenuItem();
			this.menuNormalize4096 = new System.Windows.Forms.MenuItem();
			this.resetButton = new System.Windows.Forms.Button();
			this.viewOriginalAspectButton = new System.Windows.Forms.Button();
			this.bodyPanel = new System.Windows.Forms.Panel();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.toolbarPanel.SuspendLayout();
			this.qualityGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sizeUpDown)).BeginInit();
			this.bodyPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuFile,
																					  this.menuEdit,
																					  this.menuVersion});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuOpen,
																					  this.menuSave});
			this.menuFile.Text = "&File";
			// 
			// menuOpen
			// 
			this.menuOpen.Index = 0;
			this.menuOpen.Text = "&Open JPEG image";
			this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
			// 
			// menuSave
			// 
			this.menuSave.Index = 1;
			this.menuSave.Text = "&Save to JPEG image";
			this.menuSave.Click += new System.EventHandler(this.menuSave_Click);
			// 
			// menuEdit
			// 
			this.menuEdit.Index = 1;
			this.menuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuCopyToClipboard,
																					  this.menuEditSeparator1,
																					  this.menuOption});
			this.menuEdit.Text = "&Edit";
			// 
			// menuCopyToClipboard
			// 
			this.menuCopyToClipboard.Index = 0;
			this.menuCopyToClipboard.Text = "&Copy to Clipboard";
			this.menuCopyToClipboard.Click += new System.EventHandler(this.menuCopyToClipboard_Click);
			// 
			// menuEditSeparator1
			// 
			this.menuEditSeparator1.Index = 1;
			this.menuEditSeparator1.Text = "-";
			// 
			// menuOption
			// 
			this.menuOption.Index = 2;
			this.menuOption.Text = "&Option";
			this.menuOption.Click += new System.EventHandler(this.menuOption_Click);
			// 
			// menuVersion
			// 
			this.menuVersion.Index = 2;
			this.menuVersion.Text = "&Version";
			this.menuVersion.Click += new System.EventHandler(this.menuVersion_Click);
			// 
			// toolbarPanel
			// 
			this.toolbarPanel.AllowDrop = true;
			this.toolbarPanel.BackColor = System.Drawing.SystemColors.ControlLight;
			this.toolbarPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.toolbarPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.qualityGroup,
																					   this.trimImage,
																					   this.PreviewSizeLabel,
																					   this.sizeUpDown,
																					   this.gridCheck,
																					   this.normalizeButton,
																					   this.resetButton,
																					   this.viewOriginalAspectButton});
			this.toolbarPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.toolbarPanel.Location = new System.Drawing.Point(0, 0);
			this.toolbarPanel.Name = "toolbarPanel";
			this.toolbarPanel.Size = new System.Drawing.Size(608, 80);
			this.toolbarPanel.TabIndex = 0;
			this.toolbarPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
			this.toolbarPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
			// 
			// qualityGroup
			// 
			this.qualityGroup.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.qualityLittleGoodRadio,
																					   this.qualityNormalRadio,
																					   this.qualityLowRadio,
																					   this.qualityVeryLawRadio});
			this.qualityGroup.Location = new System.Drawing.Point(336, 8);
			this.qualityGroup.Name = "qualityGroup";
			this.qualityGroup.Size = new System.Drawing.Size(232, 56);
			this.qualityGroup.TabIndex = 6;
			this.qualityGroup.TabStop = false;
			this.qualityGroup.Text = "Preview quality";
			// 
			// qualityLittleGoodRadio
			// 
			this.qualityLittleGoodRadio.Location = new System.Drawing.Point(168, 24);
			this.qualityLittleGoodRadio.Name = "qualityLittleGoodRadio";
			this.qualityLittleGoodRadio.Size = new System.Drawing.Size(56, 24);
			this.qualityLittleGoodRadio.TabIndex = 3;
			this.qualityLittleGoodRadio.Text = "Little good";
			this.qualityLittleGoodRadio.CheckedChanged += new System.EventHandler(this.qualityLittleGoodRadio_CheckedChanged);
			// 
			// qualityNormalRadio
			// 
			this.qualityNormalRadio.Location = new System.Drawing.Point(104, 28);
			this.qualityNormalRadio.Name = "qualityNormalRadio";
			this.qualityNormalRadio.Size = new System.Drawing.Size(64, 16);
			this.qualityNormalRadio.TabIndex = 2;
			this.qualityNormalRadio.Text = "Normal";
			this.qualityNormalRadio.CheckedChanged += new System.EventHandler(this.qualityNormalRadio_CheckedChanged);
			// 
			// qualityLowRadio
			// 
			this.qualityLowRadio.Location = new System.Drawing.Point(56, 28);
			this.qualityLowRadio.Name = "qualityLowRadio";
			this.qualityLowRadio.Size = new System.Drawing.Size(48, 16);
			this.qualityLowRadio.TabIndex = 1;
			this.qualityLowRadio.Text = "Low";
			this.qualityLowRadio.CheckedChanged += new System.EventHandler(this.qualityLowRadio_CheckedChanged);
			// 
			// qualityVeryLawRadio
			// 
			this.qualityVeryLawRadio.Checked = true;
			this.qualityVeryLawRadio.Location = new System.Drawing.Point(8, 24);
			this.qualityVeryLawRadio.Name = "qualityVeryLawRadio";
			this.qualityVeryLawRadio.Size = new System.Drawing.Size(48, 24);
			this.qualityVeryLawRadio.TabIndex = 0;
			this.qualityVeryLawRadio.TabStop = true;
			this.qualityVeryLawRadio.Text = "Very low";
			this.qualityVeryLawRadio.CheckedChanged += new System.EventHandler(this.qualityVeryLawRadio_CheckedChanged);
			// 
			// trimImage
			// 
			this.trimImage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.trimImage.Location = new System.Drawing.Point(168, 8);
			this.trimImage.Name = "trimImage";
			this.trimImage.Size = new System.Drawing.Size(70, 32);
			this.trimImage.TabIndex = 5;
			this.trimImage.TabStop = false;
			this.trimImage.Text = "&Trim Image";
			this.trimImage.Click += new System.EventHandler(this.trimImage_Click);
			// 
			// PreviewSizeLabel
			// 
			this.PreviewSizeLabel.Location = new System.Drawing.Point(8, 48);
			this.PreviewSizeLabel.Name = "PreviewSizeLabel";
			this.PreviewSizeLabel.Size = new System.Drawing.Size(48, 24);
			this.PreviewSizeLabel.TabIndex = 4;
			this.PreviewSizeLabel.Text = "Preview Size(%)";
			// 
			// sizeUpDown
			// 
			this.sizeUpDown.Increment = new System.Decimal(new int[] {
																		 25,
																		 0,
																		 0,
																		 0});
			this.sizeUpDown.Location = new System.Drawing.Point(64, 48);
			this.sizeUpDown.Maximum = new System.Decimal(new int[] {
																	   1000,
																	   0,
																	   0,
																	   0});
			this.sizeUpDown.Minimum = new System.Decimal(new int[] {
																	   25,
																	   0,
																	   0,
																	   0});
			this.sizeUpDown.Name = "sizeUpDown";
			this.sizeUpDown.Size = new System.Drawing.Size(48, 19);
			this.sizeUpDown.TabIndex = 3;
			this.sizeUpDown.TabStop = false;
			this.sizeUpDown.Value = new System.Decimal(new int[] {
																	 200,
																	 0,
																	 0,
																	 0});
			this.sizeUpDown.ValueChanged += new System.EventHandler(this.sizeUpDown_ValueChanged);
			// 
			// gridCheck
			// 
			this.gridCheck.Location = new System.Drawing.Point(144, 48);
			this.gridCheck.Name = "gridCheck";
			this.gridCheck.Size = new System.Drawing.Size(88, 16);
			this.gridCheck.TabIndex = 2;
			this.gridCheck.TabStop = false;
			this.gridCheck.Text = "Show &grid";
			this.gridCheck.CheckedChanged += new System.EventHandler(this.gridCheck_CheckedChanged);
			// 
			// normalizeButton
			// 
			this.normalizeButton.ContextMenu = this.normalizeMenu;
			this.normalizeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.normalizeButton.Location = new System.Drawing.Point(88, 8);
			this.normalizeButton.Name = "normalizeButton";
			this.normalizeButton.Size = new System.Drawing.Size(70, 32);
			this.normalizeButton.TabIndex = 1;
			this.normalizeButton.TabStop = false;
			this.normalizeButton.Text = "&Normalize Stretch";
			this.normalizeButton.Click += new System.EventHandler(this.normalizeButton_Click);
			// 
			// normalizeMenu
			// 
			this.normalizeMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.menuNormalize2,
																						   this.menuNormalize4,
																						   this.menuNormalize8,
																						   this.menuNormalize16,
																						   this.menuNormalize32,
																						   this.menuNormalize64,
																						   this.menuNormalize128,
																						   this.menuNormalize4096});
			this.normalizeMenu.Popup += new System.EventHandler(this.normalizeMenu_Popup);
			// 
			// menuNormalize2
			// 
			this.menuNormalize2.Index = 0;
			this.menuNormalize2.Text = "x2";
			this.menuNormalize2.Click += new System.EventHandler(this.menuNormalize2_Click);
			// 
			// menuNormalize4
			// 
			this.menuNormalize4.Index = 1;
			this.menuNormalize4.Text = "x4";
			this.menuNormalize4.Click += new System.EventHandler(this.menuNormalize4_Click);
			// 
			// menuNormalize8
			// 
			this.menuNormalize8.Index = 2;
			this.menuNormalize8.Text = "x8";
			this.menuNormalize8.Click += new System.EventHandler(this.menuNormalize8_Click);
			// 
			// menuNormalize16
			// 
			this.menuNormalize16.Index = 3;
			this.menuNormalize16.Text = "x16";
			this.menuNormalize16.Click += new System.EventHandler(this.menuNormalize16_Click);
			// 
			// menuNormalize32
			// 
			this.menuNormalize32.Index = 4;
			this.menuNormalize32.Text = "x32";
			this.menuNormalize32.Click += new System.EventHandler(this.menuNormalize32_Click);
			// 
			// menuNormalize64
			// 
			this.menuNormalize64.Index = 5;
			this.menuNormalize64.Text = "x64";
			this.menuNormalize64.Click += new System.EventHandler(this.menuNormalize64_Click);
			// 
			// menuNormalize128
			// 
			this.menuNormalize128.Index = 6;
			this.menuNormalize128.Text = "x128";
			this.menuNormalize128.Click += new System.EventHandler(this.menuNormalize128_Click);
			// 
			// menuNormalize4096
			// 
			this.menuNormalize4096.Index = 7;
			this.menuNormalize4096.Text = "x4096";
			this.menuNormalize4096.Click += new System.EventHandler(this.menuNormalize4096_Click);
			// 
			// resetButton
			// 
			this.resetButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.resetButton.Location = new System.Drawing.Point(8, 8);
			this.resetButton.Name = "resetButton";
			this.resetButton.Size = new System.Drawing.Size(70, 32);
			this.resetButton.TabIndex = 0;
			this.resetButton.TabStop = false;
			this.resetButton.Text = "&Reset stretch";
			this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
			// 
			// viewOriginalAspectButton
			// 
			this.viewOriginalAspectButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.viewOriginalAspectButton.Location = new System.Drawing.Point(248, 8);
			this.viewOriginalAspectButton.Name = "viewOriginalAspectButton";
			this.viewOriginalAspectButton.Size = new System.Drawing.Size(70, 56);
			this.viewOriginalAspectButton.TabIndex = 6;
			this.viewOriginalAspectButton.TabStop = false;
			this.viewOriginalAspectButton.Text = "&View original aspect";
			this.viewOriginalAspectButton.Click += new System.EventHandler(this.viewOriginalAspectButton_Click);
			this.viewOriginalAspectButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.viewOriginalAspectButton_MouseUp);
			this.viewOriginalAspectButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.viewOriginalAspectButton_MouseDown);
			// 
			// bodyPanel
			// 
			this.bodyPanel.AllowDrop = true;
			this.bodyPanel.AutoScroll = true;
			this.bodyPanel.BackColor = System.Drawing.SystemColors.ControlDark;
			this.bodyPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.bodyPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.pictureBox});
			this.bodyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bodyPanel.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(128)));
			this.bodyPanel.Location = new System.Drawing.Point(0, 80);
			this.bodyPanel.Name = "bodyPanel";
			this.bodyPanel.Size = new System.Drawing.Size(608, 313);
			this.bodyPanel.TabIndex = 2;
			this.bodyPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
			this.bodyPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.bodyPanel_Paint);
			this.bodyPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
			// 
			// pictureBox
			// 
			this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox.Location = new System.Drawing.Point(8, 8);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(216, 104);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox.TabIndex = 0;
			this.pictureBox.TabStop = false;
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "*.jpg";
			this.openFileDialog.Filter = "JPEG | *.JPG;*.JPEG";
			this.openFileDialog.ReadOnlyChecked = true;
			this.openFileDialog.Title = "Select JPEG image";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "*.jpg";
			this.saveFileDialog.Filter = "JPEG | *.jpg;*.jpeg";
			// 
			// toolTip
			// 
			this.toolTip.AutomaticDelay = 100;
			this.toolTip.ShowAlways = true;
			// 
			// MainForm
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(608, 393);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.bodyPanel,
																		  this.toolbarPanel});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Photo Panorama";
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
			this.Closed += new System.EventHandler(this.MainForm_Closed);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
			this.toolbarPanel.ResumeLayout(false);
			this.qualityGroup.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.sizeUpDown)).EndInit();
			this.bodyPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Renders the preview from originalBitmap with the current factors, trim and grid flag,
		/// then lays out the cell controls around it.
		/// </summary>
		public void DrawControl()
		{
			// The quality factor offsets the width SetOffscreenBitmap gives originalBitmap (80,
			// 160, 320, 640), so width times factor is 640 in each case and the preview's screen
			// size does not change with quality. Example: size 200 on Very low gives 200*8/100 =
			// 16, and 80*16 = 1280 pixels wide; Little good gives 2, and 640*2 = 1280.
			double quality = 1.0;
			if ( qualityVeryLawRadio.Checked ) {
				quality = 8.0;
			} else if ( qualityLowRadio.Checked ) {
				quality = 4.0;
			} else if ( qualityNormalRadio.Checked ) {
				quality = 2.0;
			} else if ( qualityLittleGoodRadio.Checked ) {
				quality = 1.0;
			}

			double magnification = fShowSize*quality/100;
			// The old image is disposed only after the new one is assigned, so the picture box
			// never shows a disposed image.
			Image previousImage = pictureBox.Image;
			pictureBox.Image = CreateStretchBitmap( originalBitmap, horizonalMagnification, verticalMagnification,
				CompositingQuality.HighSpeed, gridCheck.Checked, magnification );
			if ( previousImage != null ) {
				previousImage.Dispose();
			}
			// pictureBox is AutoSize, so its Width and Height already follow the new image when
			// the layout reads them.
			this.SetMgnButtonLayout();
		}

		// ストレッチのリセット
		private void resetButton_Click(object sender, System.EventArgs e)
		{
			// Unchecking the check boxes also fires rockButton_CheckedChanged, which restores
			// their unchecked look.
			for ( int i=0; i<verticalMagnification.Length; i++ ) {
				verticalMagnification[i] = 1.0;
			}
			for ( int i=0; i<verticalRockButton.Length; i++ ) {
				verticalRockButton[i].Checked = false;
			}
			for ( int i=0; i<horizonalMagnification.Length; i++ ) {
				horizonalMagnification[i] = 1.0;
			}
			for ( int i=0; i<horizonalRockButton.Length; i++ ) {
				horizonalRockButton[i].Checked = false;
			}
			this.DrawControl();
		}

		// 倍率の標準化
		private void normalizeButton_Click(object sender, System.EventArgs e)
		{
			// One smoothing pass; the context menu offers repeated passes.
			this.normalizeMagnification();
			this.DrawControl();
		}

		private void gridCheck_CheckedChanged(object sender, System.EventArgs e)
		{
			this.DrawControl();
		}

		private void sizeUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			fShowSize = (int)sizeUpDown.Value;
			DrawControl();
		}

		/// <summary>
		/// Trim, factors and check boxes are reset because they describe the previous image.
		/// </summary>
		private void menuOpen_Click(object sender, System.EventArgs e)
		{
			if ( DialogResult.OK == openFileDialog.ShowDialog( this ) ) {
				trimTop = 0.0;
				trimLeft = 0.0;
				trimRight = 1.0;
				trimBottom = 1.0;
				for ( int i = 0; i < verticalMagnification.Length; i++ ) {
					verticalMagnification[i] = 1.0;
				}
				for ( int i = 0; i < horizonalMagnification.Length; i++ ) {
					horizonalMagnification[i] = 1.0;
				}
				for ( int i = 0; i < verticalRockButton.Length; i++ ) {
					verticalRockButton[i].Checked = false;
				}
				for ( int i = 0; i < horizonalRockButton.Length; i++ ) {
					horizonalRockButton[i].Checked = false;
				}
				// The previous bitmap is disposed only after the new one is constructed, so if the
				// file cannot be read the old image is still intact.
				Bitmap previousBitmap = fullSizeOriginalBitmap;
				fullSizeOriginalBitmap = new Bitmap( openFileDialog.FileName );
				previousBitmap.Dispose();
				// SetOffscreenBitmap already draws once while the controls are hidden;
				// UnlockControls then shows them and the final DrawControl lays them out visibly.
				SetOffscreenBitmap();
				fShowSize = (int)sizeUpDown.Value;
				UnlockControls();
				DrawControl();
			}
		}

		private void menuSave_Click(object sender, System.EventArgs e)
		{
			if ( DialogResult.OK == saveFileDialog.ShowDialog( this ) ) {
				// Sum of the column factors; divided by the column count below it gives their
				// mean.
				double horizonalScale = 0;
				for ( int i=0; i<horizonalMagnification.Length; i++ ) {
					horizonalScale += horizonalMagnification[i];
				}

				SaveOptionDialog saveOptionDialog = new SaveOptionDialog();
				// The suggested width is the trimmed full-size width times the mean horizontal
				// magnification. It is clamped because assigning a value outside Minimum or
				// Maximum to a NumericUpDown throws.
				decimal suggestedWidth = (decimal)(fullSizeOriginalBitmap.Width*( trimRight - trimLeft )*horizonalScale/horizonalMagnification.Length);

				if ( suggestedWidth > saveOptionDialog.horizonalSizeUpDown.Maximum) {
					suggestedWidth = saveOptionDialog.horizonalSizeUpDown.Maximum;
				} else if ( suggestedWidth < saveOptionDialog.horizonalSizeUpDown.Minimum) {
					suggestedWidth = saveOptionDialog.horizonalSizeUpDown.Minimum;
				}

				saveOptionDialog.horizonalSizeUpDown.Value = suggestedWidth;

				// Cancelling disposes the option dialog and returns before any rendering.
				if ( DialogResult.OK != saveOptionDialog.ShowDialog( this ) ) {
					saveOptionDialog.Dispose();
					return;
				}

				// 保存を開始する前に画面の表示を更新する
				this.Invalidate();
				this.Update();

				// The full-size image is rendered at scale 1 with high-quality compositing and no
				// grid lines, so its width is the suggested width before clamping.
				Bitmap bitmap = CreateStretchBitmap( fullSizeOriginalBitmap, horizonalMagnification, verticalMagnification,
					CompositingQuality.HighQuality, false, 1.0 );
				// A different requested width rescales both axes by one factor to keep the aspect.
				// Example: a 2400x1800 render with 1200 requested gives scale 0.5 and a 1200x900
				// result; the int casts round each side down.
				if ( saveOptionDialog.horizonalSizeUpDown.Value != bitmap.Width ) {
					double scale = (double)saveOptionDialog.horizonalSizeUpDown.Value/bitmap.Width;
					Bitmap scaleBitmap = new Bitmap( (int)(bitmap.Width*scale), (int)(bitmap.Height*scale), System.Drawing.Imaging.PixelFormat.Format24bppRgb );
					Graphics scaleGraphics = Graphics.FromImage( scaleBitmap );
					scaleGraphics.DrawImage( bitmap,
						0, 0,
						scaleBitmap.Width, scaleBitmap.Height );
					scaleGraphics.Dispose();
					bitmap.Dispose();
                    bitmap = scaleBitmap;
				}

				// The file is always written as JPEG, whatever extension the user typed.
				bitmap.Save( saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Jpeg );
				bitmap.Dispose();
				saveOptionDialog.Dispose();
			}
		}

		// 列の拡大
		private void horizonalMagnUpButton_Click(object sender, System.EventArgs e)
		{
			// Each press multiplies the column's factor by 1.1, so three presses give 1.331, and a
			// - press divides by the same step.
			horizonalMagnification[(int)((Button)sender).Tag] *= MAGNIFICATION_STEP;
			this.DrawControl();
		}

		// 列の縮小
		private void horizonalMagnDownButton_Click(object sender, System.EventArgs e)
		{
			horizonalMagnification[(int)((Button)sender).Tag] /= MAGNIFICATION_STEP;
			this.DrawControl();
		}

		// 行の拡大
		private void verticalMagnUpButton_Click(object sender, System.EventArgs e)
		{
			verticalMagnification[(int)((Button)sender).Tag] *= MAGNIFICATION_STEP;
			this.DrawControl();
		}

		// 行の縮小
		private void verticalMagnDownButton_Click(object sender, System.EventArgs e)
		{
			verticalMagnification[(int)((Button)sender).Tag] /= MAGNIFICATION_STEP;
			this.DrawControl();
		}

		/// <summary>
		/// The dialog works on the reduced preview bitmap; because trim values are fractions, they
		/// apply unchanged to the full-size image when saving.
		/// </summary>
		private void trimImage_Click(object sender, System.EventArgs e)
		{
			TrimingDialog dialog = new TrimingDialog();
			dialog.bitmap = originalBitmap;
			dialog.ShowDialog();
			// Only when the dialog reports bOk are the new trim edges taken; otherwise the
			// previous trim stays.
			if ( dialog.bOk ) {
				trimLeft = dialog.trimLeft;
				trimRight = dialog.trimRight;
				trimTop = dialog.trimTop;
				trimBottom = dialog.trimBottom;
				this.DrawControl();
			}
			dialog.Dispose();
		}

		/// <summary>
		///画像操作ボタンのサイズ・位置を決める
		/// </summary>
		private void SetMgnButtonLayout()
		{
			// The running sums stay in double and are cast only per control, so rounding does not
			// pile up along a row of buttons.
			double totalVMgn = 0;
			double totalHMgn = 0;
			// The picture box moves with the scrolled panel (AutoScrollPosition is zero or negative
			// when it is scrolled) and with the form's font scaling. Taking the offset from it keeps
			// the controls along its edges.
			double bodyPanelOffsetX = pictureBox.Left - PICTURE_BOX_OFFSET_X;
			double bodyPanelOffsetY = pictureBox.Top - PICTURE_BOX_OFFSET_Y;
			bodyPanel.SuspendLayout();
			for ( int i=0; i<verticalMagnification.Length; i++ ) {
				totalVMgn += verticalMagnification[i];
			}
			for ( int i=0; i<horizonalMagnification.Length; i++ ) {
				totalHMgn += horizonalMagnification[i];
			}

			double sumOfHeight;
			double sumOfWidth;

			sumOfHeight = 0;
			for ( int i=0; i<verticalMgnUpButton.Length; i++ ) {
				verticalMgnUpButton[i].Location = new Point( verticalMgnUpButton[i].Location.X,
					(int)(sumOfHeight + PICTURE_BOX_OFFSET_Y + bodyPanelOffsetY ));
				verticalMgnUpButton[i].Height = (int)(verticalMagnification[i]*pictureBox.Height/totalVMgn);
				// The tooltip shows the factor as a truncated percentage, e.g. 1.331 becomes
				// "133%".
				this.toolTip.SetToolTip( verticalMgnUpButton[i], ((int)(verticalMagnification[i]*100)).ToString() + "%" );
				sumOfHeight += verticalMagnification[i]*pictureBox.Height/totalVMgn;
			}
			sumOfHeight = 0;
			for ( int i=0; i<verticalMgnDownButton.Length; i++ ) {
				verticalMgnDownButton[i].Location = new Point( verticalMgnDownButton[i].Location.X,
					(int)(sumOfHeight + PICTURE_BOX_OFFSET_Y + bodyPanelOffsetY ));
				this.toolTip.SetToolTip( verticalMgnDownButton[i], ((int)(verticalMagnification[i]*100)).ToString() + "%" );
				verticalMgnDownButton[i].Height = (int)(verticalMagnification[i]*pictureBox.Height/totalVMgn);
				sumOfHeight += verticalMagnification[i]*pictureBox.Height/totalVMgn;
			}

			sumOfWidth = 0;
			for ( int i=0; i<horizonalMgnUpButton.Length; i++ ) {
				horizonalMgnUpButton[i].Location = new Point( (int)(sumOfWidth + PICTURE_BOX_OFFSET_X + bodyPanelOffsetX),
					horizonalMgnUpButton[i].Location.Y );
				this.toolTip.SetToolTip( horizonalMgnUpButton[i], ((int)(horizonalMagnification[i]*100)).ToString() + "%" );
				horizonalMgnUpButton[i].Width = (int)(horizonalMagnification[i]*pictureBox.Width/totalHMgn);
				sumOfWidth += horizonalMagnification[i]*pictureBox.Width/totalHMgn;
			}
			sumOfWidth = 0;
			for ( int i=0; i<horizonalMgnDownButton.Length; i++ ) {
				horizonalMgnDownButton[i].Location = new Point( (int)(sumOfWidth + PICTURE_BOX_OFFSET_X + bodyPanelOffsetX),
					horizonalMgnDownButton[i].Location.Y );
				this.toolTip.SetToolTip( horizonalMgnDownButton[i], ((int)(horizonalMagnification[i]*100)).ToString() + "%" );
				horizonalMgnDownButton[i].Width = (int)(horizonalMagnification[i]*pictureBox.Width/totalHMgn);
				sumOfWidth += horizonalMagnification[i]*pictureBox.Width/totalHMgn;
			}

			sumOfHeight = 0;
			for ( int i=0; i<verticalRockButton.Length; i++ ) {
				// The row check boxes sit in a column at the picture's right edge, each matching
				// its row's height.
				verticalRockButton[i].Location = new Point( (int)(PICTURE_BOX_OFFSET_X + pictureBox.Width + bodyPanelOffsetX),
					(int)(sumOfHeight + PICTURE_BOX_OFFSET_Y + bodyPanelOffsetY ));
				verticalRockButton[i].Height = (int)(verticalMagnification[i]*pictureBox.Height/totalVMgn);
				sumOfHeight += verticalMagnification[i]*pictureBox.Height/totalVMgn;
			}
			sumOfWidth = 0;
			// The bound comes from horizonalMgnUpButton, which has the same length as
			// horizonalRockButton since both are created from horizonalCount.
			for ( int i=0; i<horizonalMgnUpButton.Length; i++ ) {
				horizonalRockButton[i].Location = new Point( (int)(sumOfWidth + PICTURE_BOX_OFFSET_X + bodyPanelOffsetX),
					(int)(PICTURE_BOX_OFFSET_Y + pictureBox.Height + bodyPanelOffsetY) );
				horizonalRockButton[i].Width = (int)(horizonalMagnification[i]*pictureBox.Width/totalHMgn);
				sumOfWidth += horizonalMagnification[i]*pictureBox.Width/totalHMgn;
			}
			bodyPanel.ResumeLayout();
		}

		/// <summary>
		/// Builds a new bitmap where each source cell is an equal tile of the trimmed area, drawn
		/// into a destination rectangle sized by its row and column factors. The output width is
		/// trimmed width times mean column factor times magnification. Example: trimmed width 800,
		/// 32 columns, scale 1, all factors 1 except column 0 at 2: total 33, width 800*33/32 =
		/// 825, column 0 gets 825*2/33 = 50 pixels and the others 25.
		/// </summary>
		public Bitmap CreateStretchBitmap( Bitmap source, double[] horizonalMagnification, double[] verticalMagnification,
			System.Drawing.Drawing2D.CompositingQuality quality, bool drawGrid, double magnification )
		{
			double srcWidth;
			double srcHeight;
			srcWidth = ( trimRight - trimLeft )*source.Width;
			srcHeight = ( trimBottom - trimTop )*source.Height;
			Pen pen = new Pen( Color.Black, 1.0f );
			double totalVMgn = 0;
			double totalHMgn = 0;
			double thisWidth=0;
			double nextHeight = 0;
			Bitmap synthesisBitmap;
			Graphics synthesisGraphics;

			// The progress bar steps once per column; Invalidate and Update repaint it because
			// this loop holds the UI thread.
			ProgressDialog progressDialog = new ProgressDialog();
			progressDialog.label.Text = "Creating bitmap";
			progressDialog.Show();
			progressDialog.progressBar.Maximum = horizonalMagnification.Length;
			progressDialog.Invalidate();

			for ( int i=0; i<verticalMagnification.Length; i++ ) {
				totalVMgn += verticalMagnification[i];
			}
			for ( int i=0; i<horizonalMagnification.Length; i++ ) {
				totalHMgn += horizonalMagnification[i];
			}

			srcWidth *= totalHMgn/horizonalMagnification.Length*magnification;
			srcHeight *= totalVMgn/verticalMagnification.Length*magnification;

			// A trimmed size that truncates to zero in either direction makes the Bitmap
			// constructor throw.
			synthesisBitmap = new Bitmap( (int)srcWidth, (int)srcHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb );
			synthesisGraphics = Graphics.FromImage( synthesisBitmap );
			synthesisGraphics.CompositingQuality = quality;

			for ( int i=0; i<horizonalMagnification.Length; i++ ) {
				progressDialog.progressBar.Value = i;
				progressDialog.Invalidate();
				progressDialog.Update();
				// Destination width of column i: its share of the total factor times the output
				// width.
				double thisScrRectWidth = synthesisBitmap.Width*horizonalMagnification[i]/totalHMgn;
				nextHeight = 0;
				for ( int j=0; j<verticalMagnification.Length; j++ ) {
					double thisScrRectHeight = synthesisBitmap.Height*verticalMagnification[j]/totalVMgn;

					// Every source tile has the same size; only the destination size varies with
					// the factors.
					double partWidth = source.Width*(trimRight-trimLeft)/horizonalMagnification.Length;
					double partHeight = source.Height*(trimBottom-trimTop)/verticalMagnification.Length;

					double thisSrcRectLeft = trimLeft*source.Width + i*partWidth;
					double thisSrcRectTop = trimTop*source.Height + j*partHeight;

					// Both rectangles are one pixel larger than their truncated size so
					// neighbouring tiles overlap instead of leaving gaps from rounding down; the
					// next tile is drawn over the overlap.
					Rectangle screenRectangle = new Rectangle( (int)thisWidth, (int)nextHeight,
						(int)thisScrRectWidth+1, (int)thisScrRectHeight+1 );
					Rectangle sourceRectangle = new Rectangle( (int)thisSrcRectLeft, (int)thisSrcRectTop,
						(int)partWidth+1, (int)partHeight+1 );

					synthesisGraphics.DrawImage( source, screenRectangle, sourceRectangle, GraphicsUnit.Pixel );
					// A grid line is drawn at the top of each row and, after each column, at its
					// left edge, so the lines lie over the tiles already drawn.
					if ( drawGrid ) {
						synthesisGraphics.DrawLine( pen, 0, (int)nextHeight, synthesisBitmap.Width, (int)nextHeight );
					}

					nextHeight += synthesisBitmap.Height*verticalMagnification[j]/totalVMgn;
				}
				if ( drawGrid ) {
					synthesisGraphics.DrawLine( pen, (int)thisWidth, 0, (int)thisWidth, synthesisBitmap.Height );
				}
				thisWidth += synthesisBitmap.Width*horizonalMagnification[i]/totalHMgn;
			}

			// The caller owns the returned bitmap and must dispose it.
			progressDialog.Dispose();
			synthesisGraphics.Dispose();
			pen.Dispose();
			return synthesisBitmap;
		}

		/// <summary>
		/// Rebuilds originalBitmap at a width set by the quality radio and a height that keeps the
		/// source aspect. Example: a 4000x3000 image on Normal gives 320x240; then redraws the
		/// preview.
		/// </summary>
		protected internal void SetOffscreenBitmap()
		{
			double size;
			if ( qualityVeryLawRadio.Checked ) {
				size = 80;
			} else if ( qualityLowRadio.Checked ) {
				size = 160;
			} else if ( qualityNormalRadio.Checked ) {
				size = 320;
			} else if ( qualityLittleGoodRadio.Checked ) {
				size = 640;
			} else {
				size = 160;
			}

			originalBitmap.Dispose();
			originalBitmap = new Bitmap( (int)size, (int)(fullSizeOriginalBitmap.Height*size/fullSizeOriginalBitmap.Width) );
			Graphics g = Graphics.FromImage( originalBitmap );
			g.DrawImage( fullSizeOriginalBitmap, new Rectangle( 0, 0, originalBitmap.Width, originalBitmap.Height ), 
				new Rectangle( 0, 0, fullSizeOriginalBitmap.Width, fullSizeOriginalBitmap.Height ), GraphicsUnit.Pixel );
			g.Dispose();

			this.DrawControl();
		}

		/// <summary>
		/// CheckedChanged fires on both the radio being checked and the one being cleared; testing
		/// Checked makes only the newly checked radio rebuild the bitmap, once per switch.
		/// </summary>
		private void qualityVeryLawRadio_CheckedChanged(object sender, System.EventArgs e)
		{
			if ( qualityVeryLawRadio.Checked ) {
				SetOffscreenBitmap();
			}
		}

		private void qualityLowRadio_CheckedChanged(object sender, System.EventArgs e)
		{
			if ( qualityLowRadio.Checked ) {
				SetOffscreenBitmap();
			}
		}

		private void qualityNormalRadio_CheckedChanged(object sender, System.EventArgs e)
		{
			if ( qualityNormalRadio.Checked ) {
				SetOffscreenBitmap();
			}
		}

		private void qualityLittleGoodRadio_CheckedChanged(object sender, System.EventArgs e)
		{
			if ( qualityLittleGoodRadio.Checked ) {
				SetOffscreenBitmap();
			}
		}

		/// <summary>
		/// This only changes the look; normalizeMagnification reads Checked to keep that row or
		/// column factor as it is.
		/// </summary>
		private void rockButton_CheckedChanged(object sender, System.EventArgs e)
		{
			CheckBox checkBox = (CheckBox)sender;
			if ( checkBox.Checked ) {
				checkBox.BackColor = Color.DarkGray;
				checkBox.Text = "R";
			} else {
				checkBox.BackColor = Color.LightGray;
				checkBox.Text = "U";
			}
		}

		/// <summary>
		/// Two smoothing passes followed by a single redraw; the other multiple-pass items differ
		/// only in the count.
		/// </summary>
		private void menuNormalize2_Click(object sender, System.EventArgs e)
		{
			for ( int i = 0; i < 2; i++ ) {
				this.normalizeMagnification();
			}
			this.DrawControl();
		}

		/// <summary>
		/// One smoothing pass: each interior factor becomes a 1-2-1 weighted average of itself and
		/// its neighbours. The first and last entries and entries whose check box is checked are
		/// copied unchanged. Example: 1, 1, 2, 1, 1 becomes 1, 1.25, 1.5, 1.25, 1. Each array needs
		/// at least one element.
		/// </summary>
		public void normalizeMagnification()
		{
			// New arrays are filled from the old ones, so every average uses pre-pass values
			// rather than neighbours already updated in this pass.
			double[] verticalTmpMultiple = verticalMagnification;
			double[] horizonalTmpMultiple = horizonalMagnification;
			verticalMagnification = new double[verticalTmpMultiple.Length];
			horizonalMagnification = new double[horizonalTmpMultiple.Length];	
			verticalMagnification[0] = verticalTmpMultiple[0];
			verticalMagnification[verticalMagnification.Length-1] = verticalTmpMultiple[verticalMagnification.Length-1];
			horizonalMagnification[0] = horizonalTmpMultiple[0];
			horizonalMagnification[horizonalMagnification.Length-1] = horizonalTmpMultiple[horizonalMagnification.Length-1];
			for ( int i=1; i<verticalMagnification.Length-1; i++ ) {
				if ( !verticalRockButton[i].Checked ) {
					verticalMagnification[i] = ( 
						verticalTmpMultiple[i-1] 
						+ 2* verticalTmpMultiple[i] 
						+ verticalTmpMultiple[i+1] )/4;
				} else {
					verticalMagnification[i] = verticalTmpMultiple[i];
				}
			}
			for ( int i=1; i<horizonalMagnification.Length-1; i++ ) {
				if ( !horizonalRockButton[i].Checked ) {
					horizonalMagnification[i] = ( 
						horizonalTmpMultiple[i-1] 
						+ 2* horizonalTmpMultiple[i] 
						+ horizonalTmpMultiple[i+1] )/4;
				} else {
					horizonalMagnification[i] = horizonalTmpMultiple[i];
				}
			}
		}

		private void menuNormalize4_Click(object sender, System.EventArgs e)
		{
			for ( int i = 0; i < 4; i++ ) {
				this.normalizeMagnification();
			}
			this.DrawControl();
		}

		private void menuNormalize8_Click(object sender, System.EventArgs e)
		{
			for ( int i = 0; i < 8; i++ ) {
				this.normalizeMagnification();
			}
			this.DrawControl();
		}

		private void menuNormalize16_Click(object sender, System.EventArgs e)
		{
			for ( int i = 0; i < 16; i++ ) {
				this.normalizeMagnification();
			}
			this.DrawControl();
		}

		private void menuNormalize32_Click(object sender, System.EventArgs e)
		{
			for ( int i = 0; i < 32; i++ ) {
				this.normalizeMagnification();
			}
			this.DrawControl();
		}

		private void menuNormalize64_Click(object sender, System.EventArgs e)
		{
			for ( int i = 0; i < 64; i++ ) {
				this.normalizeMagnification();
			}
			this.DrawControl();
		}

		private void menuNormalize128_Click(object sender, System.EventArgs e)
		{
			for ( int i = 0; i < 128; i++ ) {
				this.normalizeMagnification();
			}
			this.DrawControl();
		}

		/// <summary>
		/// Renders the full-size image at scale 1 without grid lines and places it on the
		/// clipboard.
		/// </summary>
		private void menuCopyToClipboard_Click(object sender, System.EventArgs e)
		{
			Bitmap bitmap = CreateStretchBitmap( fullSizeOriginalBitmap, horizonalMagnification, verticalMagnification,
				CompositingQuality.HighQuality, false, 1.0 );
			Clipboard.SetDataObject( bitmap );
		}

		/// <summary>
		/// Any file drop is accepted here; the JPEG extension check happens on drop.
		/// </summary>
		private void MainForm_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if ( e.Data.GetDataPresent(DataFormats.FileDrop) ) {
				e.Effect = DragDropEffects.Copy;
			} else {
				e.Effect = DragDropEffects.None;
			}
		}

		private void MainForm_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only the first dropped file is used, and its extension is compared in upper case, so
			// .jpg and .JPEG both pass; other files are ignored.
			string [] sFile  = (string [])e.Data.GetData(DataFormats.FileDrop, false);
			if (
				( Path.GetExtension( sFile[0] ).ToUpper() == ".JPEG" )
				|| ( Path.GetExtension(	sFile[0] ).ToUpper() == ".JPG" ) ) {
				trimTop = 0.0;
				trimLeft = 0.0;
				trimRight = 1.0;
				trimBottom = 1.0;
				// Unlike menuOpen_Click, the controls are unlocked before the image is loaded.
				this.UnlockControls();
				for ( int i = 0; i < verticalMagnification.Length; i++ ) {
					verticalMagnification[i] = 1.0;
				}
				for ( int i = 0; i < horizonalMagnification.Length; i++ ) {
					horizonalMagnification[i] = 1.0;
				}
				for ( int i = 0; i < verticalRockButton.Length; i++ ) {
					verticalRockButton[i].Checked = false;
				}
				for ( int i = 0; i < horizonalRockButton.Length; i++ ) {
					horizonalRockButton[i].Checked = false;
				}
				Bitmap previousBitmap = fullSizeOriginalBitmap;
				fullSizeOriginalBitmap = new Bitmap( sFile[0] );
				previousBitmap.Dispose();
				SetOffscreenBitmap();
				fShowSize = (int)sizeUpDown.Value;
				DrawControl();
			}
		}

		private void statusBar_PanelClick(object sender, System.Windows.Forms.StatusBarPanelClickEventArgs e)
		{
	
		}

		/// <summary>
		/// Hides every control in bodyPanel, the picture and all cell controls included, and
		/// disables the toolbar and the Edit menu; the File menu stays usable so an image can be
		/// opened.
		/// </summary>
		public void LockControls()
		{
			for ( int i = 0; i < bodyPanel.Controls.Count; i++ ) {
				bodyPanel.Controls[i].Visible = false;
			}
			for ( int i = 0; i < toolbarPanel.Controls.Count; i++ ) {
				toolbarPanel.Controls[i].Enabled = false;
			}
			this.menuEdit.Enabled = false;
		}

		/// <summary>
		/// Reverses LockControls; called once an image has been loaded.
		/// </summary>
		public void UnlockControls()
		{
			for ( int i = 0; i < bodyPanel.Controls.Count; i++ ) {
				bodyPanel.Controls[i].Visible = true;
			}
			for ( int i = 0; i < toolbarPanel.Controls.Count; i++ ) {
				toolbarPanel.Controls[i].Enabled = true;
			}
			this.menuEdit.Enabled = true;
		}

		private void normalizeMenu_Popup(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Many passes draw each run of free interior factors toward a straight line between the
		/// fixed values around it (the two ends and any checked entries).
		/// </summary>
		private void menuNormalize4096_Click(object sender, System.EventArgs e)
		{
			for ( int i = 0; i < 4096; i++ ) {
				this.normalizeMagnification();
			}
			this.DrawControl();
		}

		/// <summary>
		/// Shown modally this time, with its OK button left visible.
		/// </summary>
		private void menuVersion_Click(object sender, System.EventArgs e)
		{
			VersionDialog versionDialog = new VersionDialog();
			versionDialog.ShowDialog( this );
			versionDialog.Dispose();
		}

		/// <summary>
		/// While the button is held, shows the trimmed image unstretched in place of the preview;
		/// MouseUp restores the preview.
		/// </summary>
		private void viewOriginalAspectButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			double quality = 1.0;
			double bodyPanelOffsetX = pictureBox.Left - PICTURE_BOX_OFFSET_X;
			double bodyPanelOffsetY = pictureBox.Top - PICTURE_BOX_OFFSET_Y;

			if ( qualityVeryLawRadio.Checked ) {
				quality = 8.0;
			} else if ( qualityLowRadio.Checked ) {
				quality = 4.0;
			} else if ( qualityNormalRadio.Checked ) {
				quality = 2.0;
			} else if ( qualityLittleGoodRadio.Checked ) {
				quality = 1.0;
			}

			originalAspectPictureBox = new PictureBox();
			bodyPanel.Controls.Add( originalAspectPictureBox );
			originalAspectPictureBox.Location = new Point( 
				(int)(PICTURE_BOX_OFFSET_X + bodyPanelOffsetX),
				(int)(PICTURE_BOX_OFFSET_Y + bodyPanelOffsetY) );
			originalAspectPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
			// This uses the same trim and scale as DrawControl, so the unstretched view lines up
			// with the stretched preview.
			originalAspectPictureBox.Width= (int)(originalBitmap.Width*(trimRight-trimLeft)*fShowSize*quality/100);
			// Example: an 80-pixel originalBitmap with no trim, size 200 and Very low gives
			// 80*200*8/100 = 1280, the width DrawControl produces with all factors 1.
			originalAspectPictureBox.Height = (int)(originalBitmap.Height*(trimBottom-trimTop)*fShowSize*quality/100);
			// Only the trimmed region of originalBitmap is drawn, scaled to fill the new bitmap.
			Bitmap trimmedBitmap = new Bitmap( originalAspectPictureBox.Width, originalAspectPictureBox.Height );
			Graphics g = Graphics.FromImage( trimmedBitmap );
			g.DrawImage( originalBitmap, new RectangleF( 0, 0, trimmedBitmap.Width, trimmedBitmap.Height ),
				new RectangleF( (float)(trimLeft*originalBitmap.Width), (float)(trimTop*originalBitmap.Height),
				(float)((trimRight-trimLeft)*originalBitmap.Width), (float)((trimBottom-trimTop)*originalBitmap.Height) ), GraphicsUnit.Pixel );
			g.Dispose();
			originalAspectPictureBox.Image = trimmedBitmap;
			originalAspectPictureBox.Visible = true;
			originalAspectPictureBox.BringToFront();
			// Hides the stretched preview so only the unstretched view is visible.
			pictureBox.Visible = false;
		}

		private void viewOriginalAspectButton_Click(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Disposes the temporary image and picture box; disposing the box also removes it from
		/// bodyPanel's controls.
		/// </summary>
		private void viewOriginalAspectButton_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ( originalAspectPictureBox != null ) {
				originalAspectPictureBox.Image.Dispose();
				originalAspectPictureBox.Dispose();
			}
			pictureBox.Visible = true;
		}

		private void bodyPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

		/// <summary>
		/// Only the preview size and grid flag are copied from the controls; other settings are
		/// written as they stand, including any accepted from the option dialog.
		/// </summary>
		private void MainForm_Closed(object sender, System.EventArgs e)
		{
			config.Size = sizeUpDown.Value;
			config.ShowGrid = gridCheck.Checked;
			config.SaveToFile( configFileName );
		}

		/// <summary>
		/// The grid counts are read only in the constructor, so a count changed here takes effect
		/// at the next start, after the config is saved on close.
		/// </summary>
		private void menuOption_Click(object sender, System.EventArgs e)
		{
			OptionDialog optionDialog = new OptionDialog();
			optionDialog.Config = config;
			if (  DialogResult.OK == optionDialog.ShowDialog( this ) ) {
				config = optionDialog.Config;
			}
			optionDialog.Dispose();
		}
	}
}
