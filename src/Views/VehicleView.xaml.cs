/*
 * Draws a top-down tyre layout for one vehicle and offers tyre actions from a list. The view model
 * drives it: when its Initialized property turns true, axle icons are downloaded into a bitmap
 * cache and the canvas is redrawn. Each paint rebuilds the drawing from every axle's layout string
 * and records one hit rectangle per tyre cell. Canvas touches are matched against those rectangles
 * and sent to the view model as tyre positions. List selections open an action sheet filtered by
 * the user's permissions. Every handler casts BindingContext to VehicleViewModel, so the page
 * relies on that binding being in place.
 */
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    /// <summary>
    /// Defines the <see cref="VehicleView" />
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleView : ContentPage
    {
        /// <summary>
        /// Defines the _canvas_width
        /// </summary>
        int _canvas_width;

        /// <summary>
        /// Defines the _canvas_height
        /// </summary>
        int _canvas_height;

        /// <summary>
        /// Defines the blackFill
        /// </summary>
        SKPaint blackFill = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.Black
        };

        /// <summary>
        /// Defines the greenFill
        /// </summary>
        SKPaint greenFill = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = new SKColor(180, 254, 180)
        };

        /// <summary>
        /// Defines the whiteFill
        /// </summary>
        SKPaint whiteFill = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.White
        };

        /// <summary>
        /// Defines the blackStroke
        /// </summary>
        SKPaint blackStroke = new SKPaint
        {
            IsStroke = true,
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Black,
            StrokeWidth = 4
        };

        /// <summary>
        /// Defines the drawChars
        /// </summary>
        char[] drawChars = new char[3] { '0', '-', '|' };

        /// <summary>
        /// Defines the bitmaps
        /// </summary>
        Dictionary<string, SKBitmap> bitmaps;

        /// <summary>
        /// Defines the WheelPositions
        /// </summary>
        List<KeyValuePair<SKRect, TirePosition>> WheelPositions;

        /// <summary>
        /// Initializes a new instance of the <see cref="VehicleView"/> class.
        /// </summary>
        public VehicleView()
        {
            InitializeComponent();
            (BindingContext as VehicleViewModel).PropertyChanged += VehicleView_PropertyChanged;
            canvasView.Touch += CanvasView_Touch;
        }

        /// <summary>
        /// The OnAppearing
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Data is refreshed on every appearance, not only the first, so returning to the page
            // reloads the vehicle and its tyres.
            await (BindingContext as VehicleViewModel).RefreshData();
        }

        /// <summary>
        /// The lvTyres_ItemSelected
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="SelectedItemChangedEventArgs"/></param>
        async void lvTyres_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            VehicleViewModel context = BindingContext as VehicleViewModel;
            // Options are built from permissions: view rights add one entry and inspect rights add
            // three, so the sheet can hold zero to four entries.
            List<string> actions = new List<string>();
            if (context.CanViewAllTyres)
            {
                actions.Add("View Tyre");
            }
            if (context.CanInspectVehicles)
            {
                actions.Add("Inspect Tyre");
                actions.Add("Move to Site");
                actions.Add("Move to Spare");
            }

            // Setting SelectedItem to null at the end raises ItemSelected again with a null item;
            // this check stops that second call from opening another sheet. With no permitted
            // actions the sheet is skipped entirely.
            if (e.SelectedItem != null && actions.Count > 0)
            {
                // Cancel or dismissing the sheet returns a string that matches no case, so nothing
                // runs. The commands are read from lvTyres.SelectedItem, which still holds the
                // tapped tyre while the sheet is awaited.
                switch (await DisplayActionSheet("Actions", "Cancel", null, actions.ToArray()))
                {
                    case "Inspect Tyre":
                        context.OnInspect?.Execute(lvTyres.SelectedItem as TyreOverview);
                        break;
                    case "Move to Site":
                        context.OnMoveToSite?.Execute(lvTyres.SelectedItem as TyreOverview);
                        break;
                    case "Move to Spare":
                        context.OnMoveToSpare?.Execute(lvTyres.SelectedItem as TyreOverview);
                        break;
                    case "View Tyre":
                        context.OnViewTyre?.Execute(lvTyres.SelectedItem as TyreOverview);
                        break;
                };
            }

            // Clearing the selection lets the same row be tapped again and raise ItemSelected a
            // second time.
            lvTyres.SelectedItem = null;
        }

        /// <summary>
        /// The CanvasView_Touch
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="SKTouchEventArgs"/></param>
        private void CanvasView_Touch(object sender, SKTouchEventArgs e)
        {
            // Rectangles exist only after the first full paint, so touches before then are
            // ignored.
            if (WheelPositions == null)
            {
                return;
            }
            //Check the users touch is on one of the vehicle wheels
            foreach (var item in WheelPositions)
            {
                // Cells on one axle are side by side and axles are stacked, so at most one
                // rectangle should contain the point; the first match wins. The stored position
                // can be null when no tyre position matched that cell's index, and it is passed on
                // as is.
                if (item.Key.Contains(e.Location))
                {
                    (this.BindingContext as VehicleViewModel).OnTirePositionTap?.Execute(item.Value);
                    return;
                }
            }
        }

        /// <summary>
        /// The VehicleView_PropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        void VehicleView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Initialise the Layout when the VM says we are ready
            if (e.PropertyName == "Initialized" && ((this.BindingContext as VehicleViewModel).Initialized))
            {
                // Only a change to true triggers a render. A false value, or any other property,
                // does not redraw the canvas.
                RenderLayout();
            }
            //Change the toolbar text when we switch between views
            if (e.PropertyName == "ViewSpares")
            {
                if ((this.BindingContext as VehicleViewModel).ViewSpares)
                {
                    // The toolbar item names the view the user would switch to, not the one
                    // currently shown.
                    tiToggleViewSpares.Text = "Layout";
                }
                else
                {
                    tiToggleViewSpares.Text = "Spares";
                }
            }
        }

        /// <summary>
        /// The RenderLayout
        /// </summary>
        async void RenderLayout()
        {
            //Get the remote assets
            await PopulateImages();
            //Trigger a re-paint as we are now ready for the GPU
            canvasView.InvalidateSurface();
        }

        /// <summary>
        /// The PopulateImages
        /// </summary>
        /// <returns>The <see cref="Task"/></returns>
        async Task PopulateImages()
        {
            Vehicle vehicle = (this.BindingContext as VehicleViewModel).Vehicle;
            // Without a vehicle, bitmaps stays as it was, so on the first render it remains null
            // and painting keeps returning early.
            if (vehicle == null)
            {
                return;
            }

            // The dictionary is recreated on each render, so icons are downloaded again every time
            // Initialized turns true. The bitmaps of the last render are released first.
            if (bitmaps != null)
                foreach (var old in bitmaps.Values)
                    old?.Dispose();
            // The new dictionary is assigned before any download finishes. A paint during the
            // downloads sees only some icons, and those axles are drawn without theirs.
            bitmaps = new Dictionary<string, SKBitmap>();

            // One client serves all downloads in this pass and is disposed when the method
            // returns.
            using var client = new HttpClient();

            foreach (var item in vehicle.Axles)
            {
                // Keying by URL means axles that share an icon trigger one download per render. A
                // URL that failed is never added, so the next axle with the same URL tries it
                // again.
                if (!string.IsNullOrEmpty(item.AxleType.IconUrl) && !bitmaps.ContainsKey(item.AxleType.IconUrl))
                {
                    try
                    {
                        var response = await client.GetByteArrayAsync(item.AxleType.IconUrl);
                        // SKBitmap.Decode returns null for data it cannot read. That null is still
                        // stored, which is why the paint code checks each value for null.
                        var bitmap = SKBitmap.Decode(new System.IO.MemoryStream(response));
                        bitmaps.Add(item.AxleType.IconUrl, bitmap);
                    }
                    catch (Exception ex)
                    {
                        (this.BindingContext as VehicleViewModel).OnImageLoadException?.Execute(ex);
                    }
                }
            }
        }

        /// <summary>
        /// The CanvasView_PaintSurface
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="SKPaintSurfaceEventArgs"/></param>
        private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            VehicleViewModel viewModel = this.BindingContext as VehicleViewModel;

            // Painting waits for the vehicle, for PopulateImages to have created the cache, and
            // for the tyre list. Until then the canvas keeps whatever was drawn before.
            if (viewModel.Vehicle == null ||
                bitmaps == null ||
                viewModel.Tyres == null)
            {
                return;
            }

            // Hit rectangles are rebuilt on every paint, so touches always use the geometry of the
            // latest drawing, including after a resize.
            WheelPositions = new List<KeyValuePair<SKRect, TirePosition>>();

            SKCanvas canvas = e.Surface.Canvas;

            _canvas_width = e.Info.Width;
            _canvas_height = e.Info.Height;

            canvas.Clear(SKColors.LightGray);

            Vehicle vehicle = (this.BindingContext as VehicleViewModel).Vehicle;
            //Initialise our maximum tire layout width
            int tireWidth = (_canvas_width / FindLongestAxleType(vehicle.Axles.Select(x => x.AxleType)).Layout.Count());
            //Initialise our maximum tire layout height
            int tireHeight = Math.Min((int)(tireWidth * 1.20), (_canvas_height / vehicle.Axles.Count));
            // A cell is never wider than it is tall. If the height limit wins, for example 150
            // against a width of 200, the width shrinks to 150.
            if (tireWidth > tireHeight)
            {
                tireWidth = tireHeight;
            }
            // Vertical padding is 1% of the canvas height (16 px for 1600), so tyres on
            // neighbouring axles do not touch.
            int tirePadding = _canvas_height / 100;

            for (int az = 0; az < vehicle.Axles.Count; az++)
            {
                Axle axle = vehicle.Axles[az];
                // Shorter axles are centred. Continuing the example, a 3-cell layout gets left =
                // (1000 - 600) / 2 = 200, while the 5-cell layout starts at 0.
                int left = (_canvas_width - (axle.AxleType.Layout.Count() * tireWidth)) / 2;
                for (int tl = 0; tl < axle.AxleType.Layout.Length; tl++)
                {
                    char cur = axle.AxleType.Layout[tl];

                    // prev and next stay null at the ends of the layout, so the first and last
                    // cells never draw a connecting half-line outward.
                    char? prev = null, next = null;
                    if (tl != 0)
                        prev = axle.AxleType.Layout[tl - 1];
                    if (tl != axle.AxleType.Layout.Length - 1)
                        next = axle.AxleType.Layout[tl + 1];

                    // Characters outside drawChars draw no lines and hit no case below, leaving an
                    // empty cell that still takes up width.
                    if (drawChars.Contains(cur))
                    {
                        //Wheel Line regions we need to decide whether to draw a line or not.
                        int lineMargin = tireHeight * 5 / 100;
                        int lineLeft = left + (tl * tireWidth);
                        int lineTopY = (az * tireHeight) + (tireHeight / 2) - lineMargin;
                        int lineBottomY = (az * tireHeight) + (tireHeight / 2) + lineMargin;
                        // Each cell draws its left half toward a drawable neighbour and its right
                        // half toward the next one. Adjacent drawable cells therefore join into
                        // continuous lines, and a cell with no drawable neighbours draws none.
                        if (prev.HasValue && drawChars.Contains(prev.Value))
                        {
                            canvas.DrawLine(lineLeft, lineTopY, lineLeft + tireWidth / 2, lineTopY, blackStroke);
                            canvas.DrawLine(lineLeft, lineBottomY, lineLeft + tireWidth / 2, lineBottomY, blackStroke);
                        }
                        if (next.HasValue && drawChars.Contains(next.Value))
                        {
                            canvas.DrawLine(lineLeft + tireWidth / 2, lineTopY, lineLeft + tireWidth, lineTopY, blackStroke);
                            canvas.DrawLine(lineLeft + tireWidth / 2, lineBottomY, lineLeft + tireWidth, lineBottomY, blackStroke);
                        }
                    }

                    switch (cur)
                    {
                        case '0':
                            //Fill the tires
                            int tireArrayIndex = GetTireArrayIndex(tl, axle.AxleType.Layout);
                            var tire = axle.TirePositions.FirstOrDefault(x => x.Index == tireArrayIndex);
                            // A 5% horizontal inset separates tyres in adjacent cells. For width
                            // 200, cell 0 with left 0 spans x 10 to 190 and y 16 to 224 on axle 0.
                            int tiresx = tireWidth * 5 / 100;
                            int tiresl = left + (tl * tireWidth) + tiresx;
                            int tiresr = left + ((tl + 1) * tireWidth) - tiresx;

                            int tirest = (az * tireHeight) + tirePadding;
                            int tiresb = ((az + 1) * tireHeight) - tirePadding;

                            int centerX = left + (tl * tireWidth) + (tireWidth / 2);

                            SKRect wheelRect = new SKRect(tiresl, tirest, tiresr, tiresb);
                            WheelPositions.Add(new KeyValuePair<SKRect, TirePosition>(wheelRect, tire));

                            // A tyre is filled green when its last inspection date falls within
                            // the past 24 hours. Null links anywhere in the chain make the
                            // comparison false, giving white.
                            SKPaint useFill = tire?.CurrentLocation?.LastInspection?.Date > DateTime.Now.AddDays(-1) ? greenFill : whiteFill;

                            // Fill then stroke draws a filled shape with a black outline. Rounded
                            // tyres use corner radii of a quarter of the cell size.
                            if (!axle.AxleType.TiresRounded)
                            {
                                canvas.DrawRect(wheelRect, useFill);
                                canvas.DrawRect(wheelRect, blackStroke);
                            }
                            else
                            {
                                canvas.DrawRoundRect(wheelRect, new SKSize(tireWidth / 4, tireHeight / 4), useFill);
                                canvas.DrawRoundRect(wheelRect, new SKSize(tireWidth / 4, tireHeight / 4), blackStroke);
                            }

                            //Draw Positions
                            int pSize = tireWidth * 15 / 100;

                            // An empty tag is drawn when the cell has no matching tyre position.
                            string tireTag = tire?.Position.ToString() ?? "";
                            int tireTagY = (az * tireHeight) + ((tireHeight * 35) / 100);
                            // The offset is only an approximate centring. For a 30 px font and a
                            // one-character tag, the text starts 7 px left of the cell centre.
                            int tireTagLeft = pSize * tireTag.Length;

                            // blackFill is shared by both labels, so its TextSize is set right
                            // before each DrawText call.
                            blackFill.TextSize = pSize;
                            canvas.DrawText(tireTag,
                                centerX - (tireTagLeft / 4),
                                tireTagY,
                                blackFill);

                            //Draw Serial Numbers
                            int sSize = tireWidth * 10 / 100;

                            string serial = "None";
                            if (tire?.CurrentLocation != null)
                            {
                                // The tyre is looked up by its current location id in the view
                                // model's list, falling back to "None" when the location or tyre
                                // is missing.
                                serial = GetTyre(tire.CurrentLocation.Id)?.Serial ?? "None";
                            }
                            // The serial sits 10% of the tire height below the position tag, 24 px
                            // for a height of 240.
                            int serialTagY = tireTagY + ((tireHeight * 10) / 100);
                            int serialLeft = serial.Length * sSize;

                            blackFill.TextSize = sSize;
                            canvas.DrawText(serial,
                                centerX - (serialLeft / 4),
                                serialTagY,
                                blackFill);

                            break;
                        case '|':
                            // The icon draws only when its download succeeded and decoded to a
                            // bitmap; otherwise the cell shows just the axle lines.
                            if (!string.IsNullOrEmpty(axle.AxleType.IconUrl) &&
                                bitmaps.ContainsKey(axle.AxleType.IconUrl) &&
                                bitmaps[axle.AxleType.IconUrl] != null)
                            {
                                // The icon is a square half a cell wide, centred in the cell: 100
                                // by 100 for width 200. Both sides are based on the width so the
                                // aspect ratio stays fixed.
                                int iconCenterX = (left + (tl * tireWidth)) + (tireWidth / 2);
                                int iconCenterY = (az * tireHeight) + (tireHeight / 2);
                                canvas.DrawBitmap(bitmaps[axle.AxleType.IconUrl],
                                    new SKRect(
                                    iconCenterX - (tireWidth / 4),
                                    iconCenterY - (tireWidth / 4),
                                    iconCenterX + (tireWidth / 4),
                                    iconCenterY + (tireWidth / 4)));
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The GetTireArrayIndex

        /// </summary>
        /// <param name="LayoutIndex">The LayoutIndex<see cref="int"/></param>
        /// <param name="Layout">The Layout<see cref="string"/></param>
        /// <returns>The <see cref="int"/></returns>
        int GetTireArrayIndex(int LayoutIndex, string Layout)
        {
            //Anything before this point might be a bent axle with tires on just one side, this gives us the correct index in the tire list
            return Layout.Substring(0, LayoutIndex).ToCharArray().Where(x => x == '0').ToList().Count;
        }

        /// <summary>
        /// The FindLongestAxleType

        /// </summary>
        /// <param name="AxleTypes">The AxleTypes<see cref="IEnumerable{AxleType}"/></param>
        /// <returns>The <see cref="AxleType"/></returns>
        AxleType FindLongestAxleType(IEnumerable<AxleType> AxleTypes)
        {
            // Ties keep the first axle type in order, and First throws InvalidOperationException
            // when the sequence is empty.
            return AxleTypes.OrderByDescending(x => x.Layout.Count()).First();
        }

        /// <summary>
        /// The GetTyre
        /// </summary>
        /// <param name="locationId">The locationId<see cref="int"/></param>
        /// <returns>The <see cref="TyreOverview"/></returns>
        TyreOverview GetTyre(int locationId)
        {
            VehicleViewModel viewModel = this.BindingContext as VehicleViewModel;
            // Returning null here makes the caller fall back to "None" for the serial.
            if (viewModel.Tyres == null)
            {
                return null;
            }

            // A tyre in the list without a location id matches no position.
            return viewModel.Tyres.FirstOrDefault(x => x.LocationId == locationId);
        }
    }
}
