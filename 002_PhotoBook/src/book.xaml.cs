/*
 * Shows the images of a folder as a book whose right-hand page can be dragged over with the mouse.
 * Setting BookPath, through the CLR setter or the dependency-property callback, builds an
 * ImageCollection, resets to the first spread and loads paths into four Image elements (odd/even,
 * top/bottom). Their Loaded handlers measure the page size and place the rotate, translate and
 * clip transforms that form the fold. While a page is dragged, horizontal mouse movement changes
 * the shared angle field, and UpdatePageOddTurning turns that angle into transform offsets. On
 * release, AnimFinishPageTurn either lets the page fall back or advances currentPage by two and
 * reloads.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System;
using System.Windows.Media.Imaging;
using System.IO;

namespace PhotoBook
{
    public partial class BookViewer : UserControl
    {
        /// <summary>
        /// Null until InitPages runs; LoadPages and the drag handlers read collection.Images, so
        /// InitPages must run before any of them.
        /// </summary>
        private ImageCollection collection = null;

        /// <summary>
        /// Index of the image on the right-hand top page. It starts at 0 and only moves in steps of
        /// 2, so it stays even and the left-hand page is always currentPage - 1.
        /// </summary>
        private int currentPage;

        /// <summary>
        /// Fold angle in degrees, kept between 0 and 45 while dragging: 45 is the page lying flat
        /// at rest and 0 is fully turned over.
        /// </summary>
        private double angle = 45;
        private double pageWidth;
        private double pageHeight;
        /// <summary>
        /// Horizontal fold position derived from angle by CalculatePositionX, from 0 (angle 0) to
        /// pageWidth (angle 45).
        /// </summary>
        private double referenceX;

        /// <summary>
        /// Last mouse position relative to pageOddTop; GetMouseDelta measures each move from it.
        /// </summary>
        private double mouseX;
        private double mouseY;

        public BookViewer()
        {
            // Creates the named elements from the XAML (pageOddTop, clip and shadow transforms)
            // that every other method here uses.
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        #region BookPath

        #region Public Property BookPath
        public string BookPath
        {
            get { return (string)GetValue(BookPathProperty); }

            set { 
                // Bindings and styles set the value through SetValue directly and skip this
                // setter; HandleBookPathChanged covers that path.
                SetValue(BookPathProperty, value);
                InitPages();
            }
        }

        /// <summary>
        /// Rebuilds the collection from BookPath and redraws the book from its first spread.
        /// </summary>
        public void InitPages()
        {
            collection = new ImageCollection();
            collection.Location = BookPath;
            currentPage = 0;

            // Hidden here as well as in LoadPages, because LoadPages returns early on an empty
            // folder and would otherwise leave the spine shadow of the previous book showing.
            HideShadowMiddle();
            LoadPages();
        }

        /// <summary>
        /// The callback runs only when the stored value actually changes, so assigning the same
        /// path again through SetValue does not reload.
        /// </summary>
        public static readonly DependencyProperty BookPathProperty =
            DependencyProperty.Register(
                "BookPath",
                typeof(string),
                typeof(BookViewer),
                new PropertyMetadata(HandleBookPathChanged));
        #endregion

        #region Private Change Handlers

        private static void HandleBookPathChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            // source is the BookViewer whose property changed, since the property is registered on
            // that type.
            BookViewer bookView = (BookViewer)source;
            bookView.InitPages();
        }
        #endregion

        #endregion

        #region Images

        #region Load Pages

        public void LoadPages()
        {
            // A missing folder or one without .jpg/.gif/.png files gives an empty collection; the
            // Image elements then keep whatever they showed before.
            if (collection.Images.Count == 0) return;

            // The first spread has no left-hand page, so pageEvenTop is hidden and images 0, 1 and
            // 2 fill the right page and the two pages beneath it, as far as the book has them.
            if (currentPage == 0)
            {
                // this way were showing first image and not the image with number on it.
                HideShadowEven();
                HideShadowMiddle();
                pageEvenTop.Opacity = 0.0;
                LoadOddTopPage(collection.Images[currentPage]);
                // Guards for books of one or two images, where the bottom pages have nothing to
                // show.
                if (collection.Images.Count > 1)
                    LoadEvenBottomPage(collection.Images[currentPage + 1]);
                if (collection.Images.Count > 2)
                    LoadOddBottomPage(collection.Images[currentPage + 2]);
            }
            else 
            {
                ShowShadowMiddle();
                pageEvenTop.Opacity = 1.0;
                // Indices currentPage - 1 to currentPage + 2 must exist; GetNextPhotos only
                // reloads while currentPage < Count - 2, and currentPage is at least 2 here, so
                // all four exist.
                LoadOddTopPage(collection.Images[currentPage]);
                LoadEvenTopPage(collection.Images[currentPage - 1]);
                LoadEvenBottomPage(collection.Images[currentPage + 1]);
                LoadOddBottomPage(collection.Images[currentPage + 2]);
                // Called directly because Loaded is raised when the element joins the tree, not
                // each time its Source changes.
                InitPageEvenTop(pageEvenTop);
            }
        }

        /// <summary>
        /// Shows the picture at path on the page. Its Loaded handler is removed before it is added,
        /// so each page holds it once.
        /// </summary>
        private void LoadPage(Image page, string path, RoutedEventHandler loadedHandler)
        {
            // Images holds FileInfo.FullName values; Path.Combine returns its second argument when
            // that is rooted, so the Uri is built from the full path.
            Uri fileUri = new Uri(Path.Combine("file://", path));
            BitmapImage bmp = new BitmapImage(fileUri);

            page.Source = bmp;
            page.Loaded -= loadedHandler;
            page.Loaded += loadedHandler;
        }

        public void LoadEvenBottomPage(string page)
        {
            LoadPage(pageEvenBottom, page, new RoutedEventHandler(PageEvenBottom_Loaded));
        }

        public void LoadEvenTopPage(string page)
        {
            LoadPage(pageEvenTop, page, new RoutedEventHandler(PageEvenTop_Loaded));
        }

        public void LoadOddBottomPage(string page)
        {
            LoadPage(pageOddBottom, page, new RoutedEventHandler(PageOddBottom_Loaded));
        }

        public void LoadOddTopPage(string page)
        {
            LoadPage(pageOddTop, page, new RoutedEventHandler(PageOddTop_Loaded));
        }

        #endregion

        #region Page Load Evt Handlers

        void PageEvenBottom_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            // Uses pageWidth and pageHeight measured by the odd-page Loaded handlers; before
            // either has run both fields are still 0.
            fe.Width = pageWidth;
            fe.Height = pageHeight;

            pageEvenBottomRotate.CenterX = 0;
            pageEvenBottomRotate.CenterY = pageHeight;
            // At rest angle is 45, so the page beneath is rotated 90 degrees about its bottom-left
            // corner and pushed two page widths right, out of view until the fold opens.
            pageEvenBottomRotate.Angle = angle * 2;

            // Its rotate center and offset are later changed by UpdatePageOddTurning.
            pageEvenBottomTranslate.X = pageWidth * 2;

            clipEvenBottomRotate.CenterX = pageWidth;
            clipEvenBottomRotate.CenterY = pageHeight;
            clipEvenBottomRotate.Angle = 45;

            clipEvenBottomTranslate.X = pageWidth;

            shadowEven.Height = pageHeight * 2;
            shadowEven.Width = pageWidth;

            shadowEvenTranslate.X = pageWidth;
            // The even shadow is twice the page height, so it is shifted up by half a page to
            // center it on the fold.
            shadowEvenTranslateX.Y = -pageHeight / 2;

            shadowEvenRotate.CenterX = pageWidth;
            shadowEvenRotate.CenterY = pageHeight;
            shadowEvenRotate.Angle = angle;

            clipShadowEvenRotate.CenterX = 0;
            clipShadowEvenRotate.CenterY = pageHeight;
            clipShadowEvenRotate.Angle = angle * 2;

            clipShadowEvenTranslate.X = pageWidth * 2;

            shadowOdd.Height = pageHeight;
            shadowOdd.Width = pageWidth;

            shadowOddRotate.CenterY = pageHeight;
            shadowOddRotate.Angle = 45;

            shadowOddTranslate.X = pageWidth;

            shadowEvenMiddle.Height = pageHeight;
            shadowOddMiddle.Height = pageHeight;

            UpdateClipArea("evenBottom");
        }

        void PageEvenTop_Loaded(object sender, RoutedEventArgs e)
        {
            InitPageEvenTop(sender);
        }

        void PageOddBottom_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            // The odd pages are measured from ActualWidth/ActualHeight; every other element is
            // sized from these values.
            pageWidth = fe.ActualWidth;
            pageHeight = fe.ActualHeight;

            clipOddBottomRotate.CenterX = 0;
            clipOddBottomRotate.CenterY = pageHeight;
            clipOddBottomRotate.Angle = angle;

            clipOddBottomTranslate.X = pageWidth;

            UpdateClipArea("oddBottom");
        }

        void PageOddTop_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            pageWidth = fe.ActualWidth;
            pageHeight = fe.ActualHeight;

            // Four back shadows, each 2 pixels wider and taller than the last (2, 4, 6, 8), stack
            // up like the edges of the pages beneath.
            backShadowOdd.Height = pageHeight + 2;
            backShadowOdd.Width = pageWidth + 2;

            backShadowOdd2.Height = pageHeight + 4;
            backShadowOdd2.Width = pageWidth + 4;

            backShadowOdd3.Height = pageHeight + 6;
            backShadowOdd3.Width = pageWidth + 6;

            backShadowOdd4.Height = pageHeight + 8;
            backShadowOdd4.Width = pageWidth + 8;
        }

        private void InitPageEvenTop(object sender)
        {
            FrameworkElement fe = sender as FrameworkElement;
            fe.Width = pageWidth;
            fe.Height = pageHeight;

            UpdateClipArea("evenTop");
        }

        #endregion

        #endregion

        #region Mouse

        #region Mouse Evt Handlers

        /// <summary>
        /// Takes the image (turns into page) and sets focus on it
        /// so that images behind or around don't capture mouse evts.
        /// </summary>
        private void OnStartDrag(object sender, MouseEventArgs e)
        {
            // A turn needs a following spread: with 5 images, drags start at currentPage 0 and 2
            // but not at 4, since 4 < 3 is false.
            if (currentPage < collection.Images.Count - 2)
            {
                FrameworkElement fe = sender as FrameworkElement;
                // Capturing the mouse keeps move and release events on this page even when the
                // cursor passes over the other images.
                fe.CaptureMouse();

                // Resets the stored position so the first delta is measured from where the drag
                // began.
                UpdateMousePos();

                fe.MouseMove += new MouseEventHandler(UpdateMouseMove);
            }
        }

        private void OnStartDragBack(object sender, MouseEventArgs e)
        {
            // Only starts a drag when a previous spread exists; from the first one, stepping back
            // would make LoadPages read index -2. There the page is not turned (angle 40 or more),
            // so the release's OnStopDrag falls back and keeps currentPage at 0.
            if (currentPage <= 0) return;

            // Steps back to the previous spread and shows it with the right page fully turned over
            // (angle 0); dragging right then lifts it back toward 45.
            currentPage -= 2;
            LoadPages();

            angle = 0;
            UpdatePageOddTurning();
            bookShadow.Opacity = 0.5;

            FrameworkElement fe = sender as FrameworkElement;
            fe.CaptureMouse();

            UpdateMousePos();

            fe.MouseMove += new MouseEventHandler(UpdateMouseMove);
        }

        private void OnStopDrag(object sender, MouseEventArgs e)
        {
            // Runs before capture is released so the fold settles at the angle reached during the
            // drag.
            AnimFinishPageTurn();

            FrameworkElement fe = sender as FrameworkElement;
            fe.ReleaseMouseCapture();

            // Event removal matches delegates by target and method, so this fresh delegate
            // detaches an earlier OnHideFold; if none is attached nothing happens.
            pageOddTop.MouseLeave -= new MouseEventHandler(OnHideFold);

            // Detaches the handler added at drag start, so later mouse moves without a drag no
            // longer turn the page.
            fe.MouseMove -= new MouseEventHandler(UpdateMouseMove);
        }

        private void OnStopDragBack(object sender, MouseEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            fe.ReleaseMouseCapture();

            fe.MouseMove -= new MouseEventHandler(UpdateMouseMoveBack);
        }

        private void OnUpdateClipArea(object sender, SizeChangedEventArgs e)
        {
            UpdateClipArea("oddBottom");
        }
        #endregion

        private void UpdateClipArea(string whichClip)
        {
            Point upper_points;
            Point lower_points;
            Rect rect;

            switch (whichClip)
            {
                case "oddBottom":

                    // Rect(Point, Point) spans the two corners: with a 200 x 300 page this clip
                    // runs x 0..200, y -300..600, tall enough to cover the page while its clip is
                    // rotated.
                    upper_points = new Point(0, -pageHeight);
                    lower_points = new Point(pageWidth, pageHeight * 2);
                    rect = new Rect(upper_points, lower_points);

                    clipOddBottom.Rect = rect;

                    break;
                case "evenBottom":

                    upper_points = new Point(0, -pageHeight);
                    lower_points = new Point(pageWidth, pageHeight);
                    rect = new Rect(upper_points, lower_points);

                    clipEvenBottom.Rect = rect;

                    upper_points = new Point(0, 0);
                    lower_points = new Point(pageWidth, pageHeight);
                    rect = new Rect(upper_points, lower_points);

                    clipShadowEven.Rect = rect;

                    upper_points = new Point(0, -pageWidth);
                    lower_points = new Point(pageWidth * 2, pageHeight);
                    rect = new Rect(upper_points, lower_points);

                    clipShadowOdd.Rect = rect;

                    break;
                case "evenTop":

                    upper_points = new Point(0, 0);
                    lower_points = new Point(pageWidth, pageHeight);
                    rect = new Rect(upper_points, lower_points);

                    clipEvenTop.Rect = rect;

                    break;
            }
        }
        #endregion

        #region Effects

        private void HideShadowEven()
        {
            backShadowEven.Visibility = Visibility.Hidden;
            backShadowEven2.Visibility = Visibility.Hidden;
            backShadowEven3.Visibility = Visibility.Hidden;
            backShadowEven4.Visibility = Visibility.Hidden;
        }

        private void ShowShadowEven()
        {
            backShadowEven.Visibility = Visibility.Visible;
            backShadowEven2.Visibility = Visibility.Visible;
            backShadowEven3.Visibility = Visibility.Visible;
            backShadowEven4.Visibility = Visibility.Visible;
        }

        private void HideShadowMiddle()
        {
            middleShadow.Visibility = Visibility.Hidden;
        }

        private void ShowShadowMiddle()
        {
            middleShadow.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets opacity for each shadow in the deck similar to the
        /// laminated effects of real book pages.
        /// </summary>
        /// <param name="opc">Opacity</param>
        private void SetOpacityShadowEven(double opc)
        {
            backShadowEven.Opacity = opc;
            backShadowEven2.Opacity = opc;
            backShadowEven3.Opacity = opc;
            backShadowEven4.Opacity = opc;
        }
        #endregion

        /// <summary>
        /// When the mouse button is released it can either turn back or continue
        /// to the next page and sets it backs to its origin, or next image.
        /// </summary>
        private void AnimFinishPageTurn()
        {
            // Below 15 degrees the page counts as turned and is laid fully over; otherwise it
            // falls back flat.
            if (angle < 15)
            {
                angle = 0;
                ShowShadowEven();
            }
            else
            {
                angle = 45;
                // GetNextPhotos adds 2 back, so a page that falls back keeps its spread: from
                // currentPage 2 with 7 images, 2 becomes 0, then 2 again, and LoadPages reloads
                // that spread.
                currentPage -= 2;
            }

            GetNextPhotos();
            UpdatePageOddTurning();
        }

        private void GetNextPhotos()
        {
            // Turned page example: currentPage 2, 7 images: 2 < 5 becomes 4, and 4 < 5 reloads at
            // 4 with the new page flat at 45. From 4 the index becomes 6, which fails the second
            // check, so nothing is reloaded and angle stays where AnimFinishPageTurn set it.
            if (currentPage < collection.Images.Count - 2)
                currentPage += 2;

            if (currentPage < collection.Images.Count - 2)
            {
                bookShadow.Opacity = 1.0;
                LoadPages();
                angle = 45;
            }
        }

        private void CalculatePositionX()
        {
            // Linear map of angle onto page width: angle 30 with pageWidth 200 gives percent 66.7
            // and referenceX 133.3.
            double percent = (100 * angle) / 45;
            referenceX = (pageWidth * percent) / 100;
        }

        private void OnShowFold(object sender, MouseEventArgs e)
        {
            if (currentPage < collection.Images.Count - 2)
            {
                // Lifts the corner slightly as a hint, only when a following spread exists;
                // OnHideFold returns it to 45.
                angle = 40;
                UpdatePageOddTurning();
            }
        }

        private void OnHideFold(object sender, MouseEventArgs e)
        {
            angle = 45;
            UpdatePageOddTurning();
        }

        /// <summary>
        /// A way to calculate the delta, because its smoother this way.
        /// </summary>
        private Point GetMouseDelta()
        {
            // Measured against the last stored position rather than the drag start, so each call
            // yields only the movement since the previous move.
            Point currentMousePos = Mouse.GetPosition(pageOddTop);

            double deltaX = currentMousePos.X - mouseX; // current x minus last x position
            double deltaY = currentMousePos.Y - mouseY; // current y minus last y position

            return new Point(deltaX, deltaY);
        }

        private void UpdateMousePos()
        {
            Point currentMousePos = Mouse.GetPosition(pageOddTop);
            
            mouseX = currentMousePos.X;
            mouseY = currentMousePos.Y;
        }

        private void UpdateMouseMove(object sender, MouseEventArgs e)
        {
            // when we drag a page make sure other images arround dont get
            // the mouse capture so the mouse stops working
            FrameworkElement feSource = sender as FrameworkElement;

            Point delta = GetMouseDelta();

            // Eight pixels of horizontal movement per degree: moving 80 pixels left lowers angle
            // by 10.
            angle += delta.X / 8;

            if (angle > 45) angle = 45;
            if (angle < 0) angle = 0;

            UpdatePageOddTurning();

            if (angle > 5)
            {
                // Example: angle 5 gives (50 + 50) / 100 = 1.0.
                double opacity = (50 + (angle * 10)) / 100;
                bookShadow.Opacity = opacity;
            }

            // Only on the first spread, where there is no left-hand page, the even back shadows
            // appear while the page is nearly turned over. Example: angle 0.6 gives (6 - 1) / 100
            // = 0.05, and angle 1.1 gives 0.
            if (currentPage == 0)
            {
                if (angle > 0.6)
                {
                    ShowShadowEven();
                    double opc = (6 - (angle - 0.5) * 10) / 100;
                    SetOpacityShadowEven(opc);
                }
                else
                {
                    HideShadowEven();
                }
            }

            // Stored after the update so the next delta starts from this position.
            UpdateMousePos();

            if (!feSource.IsMouseCaptured)
                feSource.ReleaseMouseCapture();
        }

        private void UpdateMouseMoveBack(object sender, MouseEventArgs e)
        {
            FrameworkElement feSource = sender as FrameworkElement;

            if (!feSource.IsMouseCaptured)
                feSource.ReleaseMouseCapture();
        }

        private void UpdatePageOddTurning()
        {
            // Must run first: every offset below is derived from the new referenceX.
            CalculatePositionX();

            clipOddBottomRotate.Angle = angle;
            // referenceX - pageWidth runs from -pageWidth at angle 0 to 0 at angle 45, so the clip
            // slides one page width left as the page turns.
            clipOddBottomRotate.CenterX = referenceX - pageWidth;
            clipOddBottomTranslateX.X = referenceX - pageWidth;

            pageEvenBottomRotate.Angle = angle * 2;
            pageEvenBottomRotate.CenterX = referenceX - pageWidth;
            // The page beneath moves twice as far and rotates twice the angle: with pageWidth 200
            // and angle 22.5, referenceX is 100, it rotates 45 degrees and shifts -200.
            pageEvenBottomTranslateX.X = (referenceX * 2) - (pageWidth * 2);

            shadowEvenRotate.CenterX = referenceX;
            shadowEvenRotate.Angle = angle;
            shadowEvenTranslateX.X = referenceX - pageWidth;

            clipShadowEvenRotate.Angle = angle * 2;
            clipShadowEvenRotate.CenterX = referenceX - pageWidth;
            clipShadowEvenTranslateX.X = (referenceX * 2) - (pageWidth * 2);

            shadowOddRotate.Angle = angle;
            // Same offset as the clip, with the rotation center one pixel further right.
            shadowOddRotate.CenterX = referenceX  - pageWidth + 1;
            shadowOddTranslateX.X = (referenceX) - pageWidth;

            clipEvenBottomRotate.Angle = angle;
            clipEvenBottomTranslate.X = (referenceX);
        }

    }
}
