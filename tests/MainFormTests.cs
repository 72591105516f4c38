/*
 * Helpers work by name. Find looks controls up anywhere under the form, Field and Call reach
 * MainForm's private fields and handlers through reflection, and Tip reads a button's tooltip. A
 * dialog's answer is queued with WhenShown before the click that opens it, because that click
 * returns only once the modal dialog closes; ChooseFile, Open and Trim wrap this. Each test gets
 * its own temporary folder and starts with no settings file, and Start closes the previous form
 * before making a new one.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PhotoPanorama;
using Xunit;

// Each test starts the real MainForm, as Main does, and drives it through its controls, menus and
// handlers. Modal dialogs are answered from a timer that ticks inside their message loop.
public class MainFormTests : IDisposable
{
	/// <summary>
	/// Path of the settings file in the parent of the user data folder; the constructor deletes it
	/// so each test starts from the defaults.
	/// </summary>
	static readonly string configFileName = Directory.GetParent( Application.UserAppDataPath ).FullName
		+ @"\CommonSettings.config";
	/// <summary>
	/// xUnit makes one instance per test, so each test writes into its own random folder.
	/// </summary>
	readonly string folder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
	MainForm form;

	public MainFormTests()
	{
		// File.Delete does nothing for a file that is not there, so no check is needed.
		File.Delete( configFileName );
		Directory.CreateDirectory( folder );
		// Mono's file dialog refuses to start in a missing Desktop folder with a message box.
		Directory.CreateDirectory( Environment.GetFolderPath( Environment.SpecialFolder.Desktop ) );
	}

	public void Dispose()
	{
		form.Close();
		form.Dispose();
		Directory.Delete( folder, true );
	}

	void Start()
	{
		// The earlier form is closed first, so the new one reads whatever settings the earlier one
		// left.
		if ( form != null ) {
			form.Close();
		}
		form = new MainForm();
		form.Show();
	}

	T Find<T>( string name ) where T : Control
	{
		// Searches nested controls too; an unknown name throws from the [0] index instead of
		// returning null.
		return (T)form.Controls.Find( name, true )[0];
	}

	T Field<T>( string name )
	{
		// An unknown field name makes GetField return null, and the call then throws.
		return (T)typeof(MainForm).GetField( name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( form );
	}

	void Call( string handler, EventArgs e )
	{
		// Passes the form itself as sender, as the wired event would.
		typeof(MainForm).GetMethod( handler, BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( form, new object[] { form, e } );
	}

	Size Preview()
	{
		// Measures the preview by its image, not by the picture box.
		return Find<PictureBox>( "pictureBox" ).Image.Size;
	}

	string Tip( string button )
	{
		return Field<ToolTip>( "toolTip" ).GetToolTip( Find<Control>( button ) );
	}

	// A 400x300 photo, red on the left half and blue on the right.
	string Jpeg()
	{
		// The file is rewritten under the same name each call, so a second Open in one test reads
		// an identical photo.
		string fileName = Path.Combine( folder, "photo.jpg" );
		using ( Bitmap bitmap = new Bitmap( 400, 300 ) )
		using ( Graphics graphics = Graphics.FromImage( bitmap ) ) {
			graphics.Clear( Color.Red );
			graphics.FillRectangle( Brushes.Blue, 200, 0, 200, 300 );
			bitmap.Save( fileName, ImageFormat.Jpeg );
		}
		return fileName;
	}

	static bool IsRed( Color color )
	{
		// The loose bounds allow for JPEG compression shifting the colours of the red fill.
		return color.R > 160 && color.G < 96 && color.B < 96;
	}

	static void WhenShown( string dialogType, Action<Form> action )
	{
		Timer timer = new Timer();
		// Ticks arrive through the nested message loop of the modal dialog, so the timer must be
		// started before the click that opens it.
		timer.Interval = 100;
		timer.Tick += ( sender, e ) => {
			// Matches by type name and visibility, so a dialog not yet shown is caught on a later
			// tick.
			Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault( f => f.GetType().Name == dialogType && f.Visible );
			if ( dialog != null ) {
				// The timer is disposed before acting, so a later tick cannot run the action a
				// second time.
				timer.Dispose();
				action( dialog );
			}
		};
		timer.Start();
	}

	static void Press( Form dialog, string text )
	{
		dialog.Controls.OfType<Button>().First( b => b.Text == text ).PerformClick();
	}

	// Types the name into the file dialog that Mono shows and accepts it.
	static void ChooseFile( string fileName, string accept )
	{
		WhenShown( "DialogForm", dialog => {
			// The last ComboBox of exactly that type in Mono's file dialog is its file name box.
			dialog.Controls.OfType<ComboBox>().Last( c => c.GetType() == typeof(ComboBox) ).Text = fileName;
			Press( dialog, accept );
		} );
	}

	void Open( string fileName )
	{
		ChooseFile( fileName, "Open" );
		// The answer is queued first because this click does not return until the file dialog
		// closes.
		Field<MenuItem>( "menuOpen" ).PerformClick();
	}

	void Drop( string fileName )
	{
		DataObject data = new DataObject( DataFormats.FileDrop, new string[] { fileName } );
		Call( "MainForm_DragDrop", new DragEventArgs( data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy ) );
	}

	void Trim( Point from, Point to, string accept )
	{
		WhenShown( "TrimingDialog", dialog => {
			PictureBox pictureBox = (PictureBox)dialog.Controls.Find( "pictureBox", true )[0];
			foreach ( string handler in new string[] { "pictureBox_MouseDown", "pictureBox_MouseMove", "pictureBox_MouseUp" } ) {
				// MouseDown gets the start point, while MouseMove and MouseUp both get the end
				// point.
				Point point = handler.EndsWith( "Down" ) ? from : to;
				dialog.GetType().GetMethod( handler, BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( dialog,
					new object[] { pictureBox, new MouseEventArgs( MouseButtons.Left, 1, point.X, point.Y, 0 ) } );
			}
			Press( dialog, accept );
		} );
		Find<Button>( "trimImage" ).PerformClick();
	}

	[Fact]
	public void StartShowsTheSplashThenTheLockedWindow()
	{
		Stopwatch watch = Stopwatch.StartNew();
		Start();
		// 1.5 s or more inside Start shows the splash was held; the 60 s bound only catches a
		// hang.
		Assert.InRange( watch.ElapsedMilliseconds, 1500, 60000 );
		Assert.Equal( "Photo Panorama", form.Text );
		Assert.False( Find<Button>( "resetButton" ).Enabled );
		// The grid buttons exist but stay hidden until an image is open.
		Assert.False( Find<Button>( "horizonalMgnUpButton0" ).Visible );
		Assert.False( Field<MenuItem>( "menuEdit" ).Enabled );
		Assert.Equal( 200, Find<NumericUpDown>( "sizeUpDown" ).Value );
	}

	[Fact]
	public void OpenDrawsThePreviewWithButtonsOnItsGridAndResetsTheEarlierImage()
	{
		Start();
		Open( Jpeg() );
		// At size 200 the 400x300 photo is shown 3.2 times larger, giving 1280x960.
		Assert.Equal( new Size( 1280, 960 ), Preview() );
		Assert.True( Find<Button>( "resetButton" ).Enabled );
		Assert.True( Field<MenuItem>( "menuEdit" ).Enabled );
		PictureBox pictureBox = Find<PictureBox>( "pictureBox" );
		Assert.Equal( pictureBox.Left, Find<Button>( "horizonalMgnUpButton0" ).Left );
		// The range allows the 32 column widths to add up to slightly less than the box.
		Assert.InRange( Find<Button>( "horizonalMgnUpButton31" ).Right, pictureBox.Right - 2, pictureBox.Right );
		Assert.Equal( pictureBox.Top, Find<Button>( "verticalMgnDownButton0" ).Top );
		Assert.InRange( Find<Button>( "verticalMgnDownButton23" ).Bottom, pictureBox.Bottom - 2, pictureBox.Bottom );

		Find<Button>( "horizonalMgnUpButton3" ).PerformClick();
		Find<CheckBox>( "verticalRockButton2" ).Checked = true;
		// trimRight is set directly so the size check below shows that a new Open also clears a
		// trim.
		typeof(MainForm).GetField( "trimRight", BindingFlags.NonPublic | BindingFlags.Instance ).SetValue( form, 0.5 );
		Open( Jpeg() );
		Assert.Equal( new Size( 1280, 960 ), Preview() );
		Assert.All( Field<double[]>( "horizonalMagnification" ), m => Assert.Equal( 1.0, m ) );
		Assert.False( Find<CheckBox>( "verticalRockButton2" ).Checked );
	}

	[Fact]
	public void DropOpensAJpegAndIgnoresOtherFiles()
	{
		Start();
		// This path was never written, so nothing opens and the reset button stays off.
		Drop( Path.Combine( folder, "photo.png" ) );
		Assert.False( Find<Button>( "resetButton" ).Enabled );

		Drop( Jpeg() );
		Assert.True( Find<Button>( "resetButton" ).Enabled );
		Assert.Equal( new Size( 1280, 960 ), Preview() );
	}

	[Fact]
	public void PlusAndMinusStretchOneColumnOrRow()
	{
		Start();
		Open( Jpeg() );
		int otherWidth = Find<Button>( "horizonalMgnUpButton4" ).Width;
		Find<Button>( "horizonalMgnUpButton3" ).PerformClick();
		// Each column is 1280/32 = 40 preview pixels, so 10 percent more adds 4 and the preview
		// becomes 1284 wide.
		Assert.Equal( "110%", Tip( "horizonalMgnUpButton3" ) );
		Assert.Equal( new Size( 1284, 960 ), Preview() );
		Assert.True( Find<Button>( "horizonalMgnUpButton3" ).Width > otherWidth );
		Assert.Equal( otherWidth, Find<Button>( "horizonalMgnUpButton4" ).Width );

		Find<Button>( "horizonalMgnDownButton3" ).PerformClick();
		// Two clicks down from 110% reach 90%, so each click steps by 10 points.
		Find<Button>( "horizonalMgnDownButton3" ).PerformClick();
		Assert.Equal( "90%", Tip( "horizonalMgnDownButton3" ) );
		Assert.True( Find<Button>( "horizonalMgnUpButton3" ).Width < otherWidth );

		Find<Button>( "verticalMgnUpButton5" ).PerformClick();
		Assert.Equal( "110%", Tip( "verticalMgnUpButton5" ) );
		// Rows are 960/24 = 40 pixels, so 10 percent adds 4 to the height.
		Assert.Equal( 964, Preview().Height );
		Find<Button>( "verticalMgnDownButton5" ).PerformClick();
		Assert.Equal( 960, Preview().Height );
	}

	[Fact]
	public void LockedColumnShowsRAndKeepsItsValueThroughNormalize()
	{
		Start();
		Open( Jpeg() );
		CheckBox rock = Find<CheckBox>( "horizonalRockButton3" );
		rock.Checked = true;
		Assert.Equal( "R", rock.Text );
		Assert.Equal( Color.DarkGray, rock.BackColor );
		Find<Button>( "horizonalMgnUpButton3" ).PerformClick();
		Find<Button>( "normalizeButton" ).PerformClick();
		// Column 4 becomes (1.1 + 2*1.0 + 1.0)/4 = 1.025, so a locked cell keeps its own value but
		// still feeds its neighbours.
		Assert.Equal( 1.1, Field<double[]>( "horizonalMagnification" )[3], 9 );
		Assert.Equal( 1.025, Field<double[]>( "horizonalMagnification" )[4], 9 );

		rock.Checked = false;
		Assert.Equal( "U", rock.Text );
	}

	[Fact]
	public void ResetStretchBringsEveryCellBackAndUnlocks()
	{
		Start();
		Open( Jpeg() );
		Find<Button>( "horizonalMgnUpButton0" ).PerformClick();
		Find<Button>( "verticalMgnDownButton1" ).PerformClick();
		Find<CheckBox>( "verticalRockButton1" ).Checked = true;
		Find<Button>( "resetButton" ).PerformClick();

		Assert.All( Field<double[]>( "horizonalMagnification" ).Concat( Field<double[]>( "verticalMagnification" ) ), m => Assert.Equal( 1.0, m ) );
		Assert.False( Find<CheckBox>( "verticalRockButton1" ).Checked );
		Assert.Equal( new Size( 1280, 960 ), Preview() );
	}

	[Fact]
	public void NormalizeSmoothsOneTwoOneAndKeepsTheEnds()
	{
		Start();
		Open( Jpeg() );
		Find<Button>( "horizonalMgnUpButton0" ).PerformClick();
		Find<Button>( "horizonalMgnUpButton2" ).PerformClick();
		Find<Button>( "normalizeButton" ).PerformClick();
		double[] magnification = Field<double[]>( "horizonalMagnification" );
		// The ends keep their values. Cell 1 becomes (1.1 + 2*1.0 + 1.1)/4 = 1.05, cell 2 becomes
		// (1.0 + 2*1.1 + 1.0)/4 = 1.05, and cell 3 becomes (1.1 + 2*1.0 + 1.0)/4 = 1.025, all
		// computed from the old values.
		Assert.Equal( 1.1, magnification[0], 9 );
		Assert.Equal( 1.05, magnification[1], 9 );
		Assert.Equal( 1.05, magnification[2], 9 );
		Assert.Equal( 1.025, magnification[3], 9 );
		Assert.Equal( 1.0, magnification[31], 9 );

		// x2 runs two more passes.
		Field<ContextMenu>( "normalizeMenu" ).MenuItems[0].PerformClick();
		// The next pass gives cell 1 (1.1 + 2*1.05 + 1.05)/4 = 1.0625, and the one after gives
		// 1.0671875.
		Assert.Equal( 1.0671875, Field<double[]>( "horizonalMagnification" )[1], 9 );
		Assert.Equal( 1.1, Field<double[]>( "horizonalMagnification" )[0], 9 );
	}

	[Fact]
	public void ShowGridDrawsLinesOverThePreview()
	{
		Start();
		Open( Jpeg() );
		Find<CheckBox>( "gridCheck" ).Checked = true;
		// x = 40 is the first column boundary of the red half, so a drawn grid line covers this
		// pixel.
		Assert.False( IsRed( ((Bitmap)Find<PictureBox>( "pictureBox" ).Image).GetPixel( 40, 20 ) ) );
		Find<CheckBox>( "gridCheck" ).Checked = false;
		Assert.True( IsRed( ((Bitmap)Find<PictureBox>( "pictureBox" ).Image).GetPixel( 40, 20 ) ) );
	}

	[Fact]
	public void PreviewSizeRedrawsAtThatSize()
	{
		Start();
		Open( Jpeg() );
		Find<NumericUpDown>( "sizeUpDown" ).Value = 100;
		// Size 100 shows the photo at 1.6 times, half the default.
		Assert.Equal( new Size( 640, 480 ), Preview() );
	}

	[Fact]
	public void EachQualityRedrawsFromItsWidthAtTheSameSize()
	{
		Start();
		Open( Jpeg() );
		// Each quality sets its own working width for originalBitmap, while the preview stays the
		// same size.
		foreach ( var quality in new[] { Tuple.Create( "qualityLowRadio", 160 ), Tuple.Create( "qualityNormalRadio", 320 ),
			Tuple.Create( "qualityLittleGoodRadio", 640 ), Tuple.Create( "qualityVeryLawRadio", 80 ) } ) {
			Find<RadioButton>( quality.Item1 ).PerformClick();
			Assert.Equal( quality.Item2, Field<Bitmap>( "originalBitmap" ).Width );
			Assert.Equal( new Size( 1280, 960 ), Preview() );
		}
	}

	[Fact]
	public void TrimKeepsTheDraggedPartAndCancelChangesNothing()
	{
		Start();
		Open( Jpeg() );
		// Dragged up and left from the middle of the 640x480 picture, past its corner.
		Trim( new Point( 320, 320 ), new Point( -10, -10 ), "OK" );
		// The drag is clamped to 0..320 of the 640x480 box, which is half the width and two thirds
		// of the height: 200x200 of the photo, shown at 3.2 times as 640x640.
		Assert.Equal( new Size( 640, 640 ), Preview() );
		// x = 630 lies in the kept left half, which is all red.
		Assert.True( IsRed( ((Bitmap)Find<PictureBox>( "pictureBox" ).Image).GetPixel( 630, 320 ) ) );

		Trim( new Point( 0, 0 ), new Point( 100, 100 ), "Cancel" );
		Assert.Equal( new Size( 640, 640 ), Preview() );
	}

	[Fact]
	public void TrimClickWithoutAreaKeepsTheWholePicture()
	{
		Start();
		Open( Jpeg() );
		// A click encloses no area, so the whole picture stays selected.
		Trim( new Point( 100, 100 ), new Point( 100, 100 ), "OK" );
		Assert.Equal( new Size( 1280, 960 ), Preview() );
	}

	[Fact]
	public void ViewOriginalAspectShowsTheUnstretchedPictureWhileHeld()
	{
		Start();
		Open( Jpeg() );
		Find<Button>( "verticalMgnUpButton0" ).PerformClick();
		MouseEventArgs mouse = new MouseEventArgs( MouseButtons.Left, 1, 5, 5, 0 );
		// While the button is held, a separate picture box shows the unstretched image in the
		// preview's place.
		Call( "viewOriginalAspectButton_MouseDown", mouse );
		PictureBox original = Field<PictureBox>( "originalAspectPictureBox" );
		Assert.True( original.Visible );
		Assert.Equal( new Size( 1280, 960 ), original.Size );
		Assert.Equal( Find<PictureBox>( "pictureBox" ).Location, original.Location );
		Assert.False( Find<PictureBox>( "pictureBox" ).Visible );

		Call( "viewOriginalAspectButton_MouseUp", mouse );
		// Release disposes that box rather than hiding it.
		Assert.True( original.IsDisposed );
		Assert.True( Find<PictureBox>( "pictureBox" ).Visible );
	}

	[Fact]
	public void SaveWritesTheStretchedPictureAtTheChosenWidth()
	{
		Start();
		Open( Jpeg() );
		Find<Button>( "horizonalMgnUpButton0" ).PerformClick();
		string saved = Path.Combine( folder, "saved.jpg" );
		decimal offered = 0;
		ChooseFile( saved, "Save" );
		WhenShown( "SaveOptionDialog", dialog => {
			NumericUpDown width = (NumericUpDown)dialog.Controls.Find( "horizonalSizeUpDown", true )[0];
			offered = width.Value;
			width.Value = 200;
			Press( dialog, "OK" );
		} );
		Field<MenuItem>( "menuSave" ).PerformClick();
		// The stretched width is offered: column 0 at 110% of 400/32 = 12.5 adds 1.25 to 400.
		Assert.Equal( 401.25m, offered );
		using ( Image image = Image.FromFile( saved ) ) {
			// The aspect is kept: 300*200/401.25 ≈ 149.5, stored as 149.
			Assert.Equal( new Size( 200, 149 ), image.Size );
		}

		string cancelled = Path.Combine( folder, "cancelled.jpg" );
		ChooseFile( cancelled, "Save" );
		WhenShown( "SaveOptionDialog", dialog => Press( dialog, "Cancel" ) );
		Field<MenuItem>( "menuSave" ).PerformClick();
		// Cancel in the size dialog writes nothing even though a file name was chosen.
		Assert.False( File.Exists( cancelled ) );
	}

	[Fact]
	public void CopyPutsTheFullSizeStretchedPictureOnTheClipboard()
	{
		Start();
		Open( Jpeg() );
		Find<Button>( "horizonalMgnUpButton0" ).PerformClick();
		Field<MenuItem>( "menuCopyToClipboard" ).PerformClick();
		// Mono keeps the copied image for the X clipboard but cannot hand it back through
		// Clipboard.GetImage, so it is read where Mono keeps it.
		object clipboard = typeof(Form).Assembly.GetType( "System.Windows.Forms.XplatUIX11" )
			.GetField( "Clipboard", BindingFlags.NonPublic | BindingFlags.Static ).GetValue( null );
		Image image = (Image)clipboard.GetType().GetField( "image_source", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( clipboard );
		// The clipboard gets the stretched photo at its own 401.25x300 scale, not at the preview
		// size.
		Assert.Equal( new Size( 401, 300 ), image.Size );
	}

	[Fact]
	public void OptionsSetTheGridForTheNextStartAndCancelKeepsIt()
	{
		Start();
		foreach ( string accept in new string[] { "OK", "Cancel" } ) {
			WhenShown( "OptionDialog", dialog => {
				((NumericUpDown)dialog.Controls.Find( "verticalCountUpDown", true )[0]).Value = accept == "OK" ? 10 : 5;
				((NumericUpDown)dialog.Controls.Find( "horizonalCountUpDown", true )[0]).Value = accept == "OK" ? 12 : 5;
				// OK stores 10 and 12, and the Cancel pass must leave those counts in place.
				Press( dialog, accept );
			} );
			Field<MenuItem>( "menuOption" ).PerformClick();
			Start();
			Assert.Equal( 10, Find<Panel>( "bodyPanel" ).Controls.OfType<Button>().Count( b => b.Name.StartsWith( "verticalMgnUpButton" ) ) );
			Assert.Equal( 12, Find<Panel>( "bodyPanel" ).Controls.OfType<Button>().Count( b => b.Name.StartsWith( "horizonalMgnUpButton" ) ) );
		}
	}

	[Fact]
	public void VersionShowsTheDialogThatOkCloses()
	{
		Start();
		Form shown = null;
		bool okVisible = false;
		WhenShown( "VersionDialog", dialog => {
			shown = dialog;
			// Read while the dialog is still shown, since it is hidden afterwards.
			okVisible = ((VersionDialog)dialog).okButton.Visible;
			((VersionDialog)dialog).okButton.PerformClick();
		} );
		Field<MenuItem>( "menuVersion" ).PerformClick();
		Assert.True( okVisible );
		Assert.Equal( DialogResult.OK, shown.DialogResult );
		Assert.False( shown.Visible );
	}

	[Fact]
	public void SettingsAreKeptAcrossStartsAndDefaultWhenDamaged()
	{
		Start();
		Find<NumericUpDown>( "sizeUpDown" ).Value = 300;
		Find<CheckBox>( "gridCheck" ).Checked = true;
		Start();
		Assert.Equal( 300, Find<NumericUpDown>( "sizeUpDown" ).Value );
		Assert.True( Find<CheckBox>( "gridCheck" ).Checked );

		form.Close();
		// Truncated XML makes LoadFromFile return null, and the next start shows the defaults:
		// size 200, no grid and 24 rows.
		File.WriteAllText( configFileName, "<ApplicationConfigration><Size>" );
		Start();
		Assert.Equal( 200, Find<NumericUpDown>( "sizeUpDown" ).Value );
		Assert.False( Find<CheckBox>( "gridCheck" ).Checked );
		Assert.Equal( 24, Field<double[]>( "verticalMagnification" ).Length );
	}
}
