/*
 * Drives an ink-drawing icon editor around an InkCanvas supplied to the constructor. It sets the
 * pen and canvas background from fixed palettes. After stroke changes, erasing, replacement,
 * background changes, undo or clearing, it renders the canvas into 20, 24, 48 and 128 pixel PNG
 * thumbnails exposed as bindable properties. StrokesAdded records strokes for Undo, and the handle
 * flag turns off that bookkeeping while Undo edits the canvas itself. ConfirmImageCommand can run
 * only once all four previews exist, and it publishes the chosen image as an IconConfirmedMessage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;

namespace DorsaTia.Controls.ViewModels
{
	using Helpers;
	using Commands;
	using Messages;

	public class IconEditorViewModel : ViewModelBase
	{
		// names of content controls (radio buttons in template) on the left side
		// used for the XAML bindings of the Drawingattributes
		private const string BrushWhite = "brushWhite";
		private const string BrushGray = "brushGray";
		private const string BrushBlack = "brushBlack";
		private const string BrushRed = "brushRed";
		private const string BrushYellow = "brushYellow";
		private const string BrushGreen = "brushGreen";
		private const string BrushBlue = "brushBlue";

		// content controls on the right
		// used for the XAML bindings of the Background of the inkcanvas
		private const string BackgroundBrushWhite = "backgroundBrushWhite";
		private const string BackgroundBrushDarkGray = "backgroundBrushDarkGray";
		private const string BackgroundBrushBlack = "backgroundBrushBlack";
		private const string BackgroundBrushDarkGreen = "backgroundBrushDarkGreen";
		private const string BackgroundBrushOrange = "backgroundBrushOrange";
		private const string BackgroundBrushDarkCyan = "backgroundBrushDarkCyan";
		private const string BackgroundBrushMagenta = "backgroundBrushMagenta";

		/// <summary>
		/// ColorGray is a pen colour only. ColorDarkGray is both the starting canvas background and
		/// the BackgroundBrushDarkGray choice.
		/// </summary>
		public readonly Color ColorWhite = Color.FromRgb(255, 255, 255);
		public readonly Color ColorGray = Color.FromRgb(100, 100, 100);
		public readonly Color ColorBlack = Color.FromRgb(0, 0, 0);

		public readonly Color ColorRed = Color.FromRgb(200, 0, 0);
		public readonly Color ColorYellow = Color.FromRgb(239, 239, 0);
		public readonly Color ColorGreen = Color.FromRgb(0, 200, 0);
		public readonly Color ColorBlue = Color.FromRgb(0, 0, 200);
		public readonly Color ColorDarkGray = Color.FromRgb(64, 64, 64);
		public readonly Color ColorDarkGreen = Color.FromRgb(27, 94, 32);
		public readonly Color ColorOrange = Color.FromRgb(249, 168, 37);
		public readonly Color ColorDarkCyan = Color.FromRgb(25, 118, 210);
		public readonly Color ColorMagenta = Color.FromRgb(255, 0, 255);

		/// <summary>
		/// Each preview stays null if its CreateThumbnail call failed, and a null preview keeps
		/// ConfirmImageCommand from executing.
		/// </summary>
		private BitmapImage preview20x20;
		private BitmapImage preview24x24;
		private BitmapImage preview48x48;
		private BitmapImage preview128x128;
		private DrawingAttributes inkCanvasBrush;
		private SolidColorBrush inkCanvasBackgroundBrush;
		/// <summary>
		/// Strokes in the order drawn. Undo removes the last entry from the canvas.
		/// </summary>
		private StrokeCollection StrokesAdded { get; set; } = new StrokeCollection();
		private StrokeCollection StrokesErasedByPoint { get; set; } = new StrokeCollection();
		/// <summary>
		/// While false, StrokesChanged ignores canvas edits, so Undo can remove strokes without
		/// StrokesAdded being changed underneath it.
		/// </summary>
		private bool handle = true;

		public InkCanvas InkCanvas { get; }

		public ListView ListViewThumbnails { get; }

		public BitmapImage Preview20x20
		{
			get => preview20x20;
			set => SetProperty( ref preview20x20, value );
		}

		public BitmapImage Preview24x24
		{
			get => preview24x24;
			set => SetProperty( ref preview24x24, value );
		}

		public BitmapImage Preview48x48
		{
			get => preview48x48;
			set => SetProperty( ref preview48x48, value );
		}

		public BitmapImage Preview128x128
		{
			get => preview128x128;
			set => SetProperty( ref preview128x128, value );
		}

		public IconEditorViewModel(InkCanvas inkCanvas)
		{
			this.InkCanvas = inkCanvas;
			// Starts with a blue pen at the pencil size, which defaults to 15 in Settings.
			InkCanvasBrush = new DrawingAttributes()
				{ Color = ColorBlue, Height = Properties.Settings.Default.BrushSizePencil, Width = Properties.Settings.Default.BrushSizePencil };
			InkCanvas.Strokes.StrokesChanged += StrokesChanged;
			InkCanvas.StrokeErasing += StrokeErasing;
			InkCanvas.StrokesReplaced += StrokesReplaced;
			// The brush is kept in the property so CreateThumbnail can reapply it, and it is also
			// set on the canvas directly.
			InkCanvasBackgroundBrush = new SolidColorBrush( ColorDarkGray );
			InkCanvas.Background = InkCanvasBackgroundBrush;
		}

		public DrawingAttributes InkCanvasBrush
		{
			get => inkCanvasBrush;
			set => SetProperty( ref inkCanvasBrush, value );
		}

		public SolidColorBrush InkCanvasBackgroundBrush
		{
			get => inkCanvasBackgroundBrush;
			set => SetProperty( ref inkCanvasBackgroundBrush, value );
		}

		/// <summary>
		/// Mirrors canvas edits into StrokesAdded by dropping removed strokes and appending added
		/// ones, then re-renders the thumbnails. Failures are written to Trace and not rethrown.
		/// </summary>
		private void StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
		{
			try
			{
				if ( handle )
				{
					foreach ( var stroke in e.Removed )
					{
						if ( StrokesAdded.Contains( stroke ) )
							StrokesAdded.Remove( stroke );
					}

					foreach ( var stroke in e.Added )
					{
						if ( !StrokesAdded.Contains( stroke ) )
							StrokesAdded.Add( e.Added );
					}

					RefreshPreviews();
				}
			}
			catch ( Exception ex )
			{
				Trace.WriteLine( $"StrokesChanged failed: {ex}", "Error" );
			}
		}

		/// <summary>
		/// Renders all four sizes in turn. Each preview setter raises PropertyChanged through
		/// SetProperty when the image differs.
		/// </summary>
		private void RefreshPreviews()
		{
			try
			{
				Preview20x20 = CreateThumbnail( InkCanvas, 20, 20 );
				Preview24x24 = CreateThumbnail( InkCanvas, 24, 24 );
				Preview48x48 = CreateThumbnail( InkCanvas, 48, 48 );
				Preview128x128 = CreateThumbnail( InkCanvas, 128, 128 );
			}
			catch ( Exception ex )
			{
				Trace.WriteLine( $"{nameof(IconEditorViewModel)} failed: {ex}", "Error" );
			}
		}

		/// <summary>
		/// InkCanvas raises StrokeErasing before the stroke is removed, so the removal itself is
		/// picked up by the later StrokesChanged.
		/// </summary>
		private void StrokeErasing(object sender, InkCanvasStrokeErasingEventArgs e)
		{
			try
			{
				RefreshPreviews();
			}
			catch ( Exception ex )
			{
				Trace.WriteLine( $"StrokeErasing failed: {ex}", "Error" );
			}
		}

		private void StrokesReplaced(object sender, InkCanvasStrokesReplacedEventArgs e)
		{
			try
			{
				RefreshPreviews();
			}
			catch ( Exception ex )
			{
				Trace.WriteLine( $"StrokesReplaced failed: {ex}", "Error" );
			}
		}

		/// <summary>
		/// Builds a new DrawingAttributes that keeps the current height, width and highlighter flag
		/// and changes only the colour. A new instance makes SetProperty see a change. For example,
		/// with the 35x35 marker active, "brushRed" gives a red 35x35 pen. Unknown names leave the
		/// brush unchanged.
		/// </summary>
		public void ChooseBrushColor(string brushName)
		{
			switch ( brushName )
			{
				case BrushWhite:
					InkCanvasBrush = new DrawingAttributes()
					{
						Color = ColorWhite, Height = InkCanvasBrush.Height, Width = InkCanvasBrush.Width,
						IsHighlighter = InkCanvasBrush.IsHighlighter
					};
					break;
				case BrushGray:
					InkCanvasBrush = new DrawingAttributes()
					{
						Color = ColorGray, Height = InkCanvasBrush.Height, Width = InkCanvasBrush.Width,
						IsHighlighter = InkCanvasBrush.IsHighlighter
					};
					break;
				case BrushBlack:
					InkCanvasBrush = new DrawingAttributes()
					{
						Color = ColorBlack, Height = InkCanvasBrush.Height, Width = InkCanvasBrush.Width,
						IsHighlighter = InkCanvasBrush.IsHighlighter
					};
					break;
				case BrushRed:
					InkCanvasBrush = new DrawingAttributes()
					{
						Color = ColorRed, Height = InkCanvasBrush.Height, Width = InkCanvasBrush.Width,
						IsHighlighter = InkCanvasBrush.IsHighlighter
					};
					break;
				case BrushYellow:
					InkCanvasBrush = new DrawingAttributes()
					{
						Color = ColorYellow, Height = InkCanvasBrush.Height, Width = InkCanvasBrush.Width,
						IsHighlighter = InkCanvasBrush.IsHighlighter
					};
					break;
				case BrushGreen:
					InkCanvasBrush = new DrawingAttributes()
					{
						Color = ColorGreen, Height = InkCanvasBrush.Height, Width = InkCanvasBrush.Width,
						IsHighlighter = InkCanvasBrush.IsHighlighter
					};
					break;
				case BrushBlue:
					InkCanvasBrush = new DrawingAttributes()
					{
						Color = ColorBlue, Height = InkCanvasBrush.Height, Width = InkCanvasBrush.Width,
						IsHighlighter = InkCanvasBrush.IsHighlighter
					};
					break;
			}
		}

		/// <summary>
		/// Even for an unknown name, the current brush is reapplied to the canvas and the previews
		/// are re-rendered, so the thumbnails always match the visible background.
		/// </summary>
		public void ChooseBackgroundBrushColor(string brushName)
		{
			switch ( brushName )
			{
				case BackgroundBrushWhite:
					InkCanvasBackgroundBrush = new SolidColorBrush() { Color = ColorWhite };
					break;
				case BackgroundBrushDarkGray:
					InkCanvasBackgroundBrush = new SolidColorBrush() { Color = ColorDarkGray };
					break;
				case BackgroundBrushBlack:
					InkCanvasBackgroundBrush = new SolidColorBrush() { Color = ColorBlack };
					break;
				case BackgroundBrushDarkGreen:
					InkCanvasBackgroundBrush = new SolidColorBrush() { Color = ColorDarkGreen };
					break;
				case BackgroundBrushOrange:
					InkCanvasBackgroundBrush = new SolidColorBrush() { Color = ColorOrange };
					break;
				case BackgroundBrushDarkCyan:
					InkCanvasBackgroundBrush = new SolidColorBrush() { Color = ColorDarkCyan };
					break;
				case BackgroundBrushMagenta:
					InkCanvasBackgroundBrush = new SolidColorBrush() { Color = ColorMagenta };
					break;
			}

			InkCanvas.Background = InkCanvasBackgroundBrush;
			RefreshPreviews();
		}

		/// <summary>
		/// Removes the most recently tracked stroke with handle cleared, then rebuilds StrokesAdded
		/// from the strokes left on the canvas, in canvas order. With nothing tracked it only
		/// refreshes. The finally block turns handle back on even when removal throws.
		/// </summary>
		public void Undo()
		{
			try
			{
				if ( StrokesAdded.Any() )
				{
					handle = false;
					InkCanvas.Strokes.Remove( StrokesAdded.Last() );
					StrokesAdded.Clear();
					// add all strokes again, but this time manually
					foreach ( var stroke in InkCanvas.Strokes )
					{
						if ( !StrokesAdded.Contains( stroke ) )
							StrokesAdded.Add( stroke );
					}
				}

				RefreshPreviews();
			}
			catch ( Exception ex )
			{
				Trace.WriteLine( $"Undo failed: {ex}", "Error" );
			}
			finally
			{
				handle = true;
			}
		}

		/// <summary>
		/// Strokes.Clear raises StrokesChanged, which already prunes StrokesAdded and refreshes.
		/// The explicit clear and refresh then repeat this directly.
		/// </summary>
		public void Delete()
		{
			InkCanvas.Strokes.Clear();
			StrokesAdded.Clear();
			RefreshPreviews();
		}

		/// <summary>
		/// Performs the same steps as Delete.
		/// </summary>
		public void Clear()
		{
			InkCanvas.Strokes.Clear();
			StrokesAdded.Clear();
			RefreshPreviews();
		}

		/// <summary>
		/// Acts as a toggle: a second call while erasing by stroke returns to Ink mode.
		/// </summary>
		public void EraseByStroke()
		{
			if ( InkCanvas.EditingMode != InkCanvasEditingMode.EraseByStroke )
				InkCanvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
			else
				InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
			RefreshPreviews();
		}

		/// <summary>
		/// Acts as a toggle between erase-by-point and Ink, like EraseByStroke.
		/// </summary>
		public void EraseByPoint()
		{
			if ( InkCanvas.EditingMode != InkCanvasEditingMode.EraseByPoint )
				InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
			else
				InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
			RefreshPreviews();
		}

		/// <summary>
		/// Keeps the colour but builds the pen fresh, so IsHighlighter returns to false when
		/// leaving the highlighter.
		/// </summary>
		public void SetBrushPencil()
		{
			InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
			InkCanvasBrush = new DrawingAttributes()
			{
				Color = InkCanvasBrush.Color, Height = Properties.Settings.Default.BrushSizePencil,
				Width = Properties.Settings.Default.BrushSizePencil
			};
		}

		/// <summary>
		/// Gives a tall, narrow tip: with the default setting of 25 it is 25 high and 12.5 wide.
		/// </summary>
		public void SetBrushCaligraphy()
		{
			InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
			InkCanvasBrush = new DrawingAttributes()
			{
				Color = InkCanvasBrush.Color, Height = Properties.Settings.Default.BrushSizeCaligraphy,
				Width = Properties.Settings.Default.BrushSizeCaligraphy / 2
			};
		}

		public void SetBrushMarker()
		{
			InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
			InkCanvasBrush = new DrawingAttributes()
			{
				Color = InkCanvasBrush.Color, Height = Properties.Settings.Default.BrushSizeMarker,
				Width = Properties.Settings.Default.BrushSizeMarker
			};
		}

		/// <summary>
		/// With the default of 50 this gives a 50x50 highlighter pen. ChooseBrushColor copies
		/// IsHighlighter, so later colour changes keep it.
		/// </summary>
		public void SetBrushHighlighter()
		{
			InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
			InkCanvasBrush = new DrawingAttributes()
			{
				Color = InkCanvasBrush.Color, Height = Properties.Settings.Default.BrushSizeHighlighter,
				Width = Properties.Settings.Default.BrushSizeHighlighter, IsHighlighter = true
			};
		}

		/// <summary>
		/// Strokes are cleared while the background is still set. Failures are written to Trace.
		/// </summary>
		public void Unload()
		{
			try
			{
				InkCanvas.Strokes.Clear();
				StrokesAdded.Clear();
				StrokesErasedByPoint.Clear();
				InkCanvas.Background = null;
			}
			catch ( Exception ex )
			{
				Trace.WriteLine( $"Unload failed: {ex}", "Error" );
			}
		}

		/// <summary>
		/// Renders the whole canvas at its actual size, 96 DPI, Pbgra32, then has ImageHelper
		/// shrink it to width by height. It encodes that as PNG and loads it back as a frozen
		/// BitmapImage. Returns null on any exception.
		/// </summary>
		private BitmapImage CreateThumbnail(InkCanvas inkCanvas, int width, int height)
		{
			BitmapImage thumbnailBitmapImage = null;

			try
			{
				// Reapplying the current background makes it part of the rendered pixels.
				inkCanvas.Background = InkCanvasBackgroundBrush;
				inkCanvas.UpdateLayout();

				// Saves the canvas offset within its parent so its position can be restored after
				// rendering.
				var point = VisualTreeHelper.GetOffset( inkCanvas );

				var encoder = new PngBitmapEncoder();
				var bitmap = new RenderTargetBitmap( (int)inkCanvas.ActualWidth, (int)inkCanvas.ActualHeight, 96,
					96, PixelFormats.Pbgra32 );
				var size = new Size( inkCanvas.ActualWidth, inkCanvas.ActualHeight );
				// Arranging at the origin keeps the parent offset out of the rendered bitmap.
				inkCanvas.Measure( size );
				inkCanvas.Arrange( new Rect( size ) );
				bitmap.Render( inkCanvas );

				var outputFrame = ImageHelper.CreateResizedBitmapFrame( bitmap, width, height, 0 );
				encoder.Frames.Add( outputFrame );

				using ( var stream = new MemoryStream() )
				{
					encoder.Save( stream );
					thumbnailBitmapImage = LoadImage( stream.GetBuffer() );
				}

				// Puts the canvas back at the offset saved before rendering.
				InkCanvas.Arrange( new Rect( point.X, point.Y, inkCanvas.Width, inkCanvas.Height ) );
			}
			catch ( Exception ex )
			{
				Trace.WriteLine( $"CreateThumbnail failed: {ex}", "Error" );
			}

			return thumbnailBitmapImage;
		}

		/// <summary>
		/// Returns null for null or empty data. OnLoad caching reads the whole stream during
		/// EndInit, so disposing the stream afterwards is fine. Freeze makes the image immutable
		/// and usable from other threads.
		/// </summary>
		private static BitmapImage LoadImage(byte[] imageData)
		{
			BitmapImage retval = null;

			if ( imageData != null && imageData.Length > 0 )
			{
				retval = new BitmapImage();
				using ( var stream = new MemoryStream( imageData ) )
				{
					stream.Position = 0;
					retval.BeginInit();
					retval.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
					retval.CacheOption = BitmapCacheOption.OnLoad;
					retval.UriSource = null;
					retval.StreamSource = stream;
					retval.EndInit();
					stream.Close();
				}

				retval.Freeze();
			}

			return retval;
		}

		/// <summary>
		/// Created once on first access. The predicate passed second requires all four previews,
		/// and the parameter is cast to BitmapImage, so any other type throws.
		/// </summary>
		private ICommand confirmImageCommand;
		public ICommand ConfirmImageCommand
		{
			get
			{
				return confirmImageCommand ?? (confirmImageCommand = new CommandHandler(
					icon => ExecuteConfirmImage( (BitmapImage)icon ),
					() => Preview20x20 != null && Preview24x24 != null && Preview48x48 != null && Preview128x128 != null ) );
			}
		}

		/// <summary>
		/// Every recipient registered with Messenger.Default for IconConfirmedMessage receives the
		/// image.
		/// </summary>
		private void ExecuteConfirmImage(BitmapImage icon)
		{
			Messenger.Default.Send( new IconConfirmedMessage( icon ) );
		}
	}
}
