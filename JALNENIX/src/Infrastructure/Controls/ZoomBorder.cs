/*
 * Lets the user pan, zoom and rotate a single child element by touch while keeping the parent's
 * area covered by the image. Setting Child gives the element a MatrixTransform and hooks its
 * manipulation events. Every later step reads that transform, composes a change onto it, and
 * writes the result back both to the child and to CurrentTransformMatrix. A step is kept only when
 * all four corners of the parent's rectangle lie inside the transformed ImageWidth by ImageHeight
 * quadrilateral, as tested by IsInPolygon. With ImageWidth and ImageHeight left at 0 the
 * quadrilateral shrinks to a point, so every manipulation step is rejected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using System.Linq;

namespace JALNENIX.Infrastructure.Controls
{
    public class ZoomBorder : Border
    {
        /// <summary>
        /// Element last passed to Initialize; ManipulationDelta checks this field for null before
        /// working on Child.
        /// </summary>
        private UIElement child = null;
        /// <summary>
        /// Image size in the child's untransformed coordinates; the coverage checks use it for the
        /// corners instead of the child's layout size.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(nameof(ImageWidth), typeof(int), typeof(ZoomBorder), new PropertyMetadata(0));
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(nameof(ImageHeight), typeof(int), typeof(ZoomBorder), new PropertyMetadata(0));

        /// <summary>
        /// Size whose centre is the pivot for rotation; zoom and pan do not use it.
        /// </summary>
        public static readonly DependencyProperty DefaultCropWProperty = DependencyProperty.Register(nameof(DefaultCropW), typeof(int), typeof(ZoomBorder), new PropertyMetadata(0));
        public static readonly DependencyProperty DefaultCropHProperty = DependencyProperty.Register(nameof(DefaultCropH), typeof(int), typeof(ZoomBorder), new PropertyMetadata(0));

        /// <summary>
        /// Transform last applied to the child. Writing it, whether from this class or from a
        /// binding, replaces the child's RenderTransform through the change callback, and later
        /// rotation and manipulation build on that matrix.
        /// </summary>
        public static readonly DependencyProperty CurrentTransformMatrixProperty = DependencyProperty.Register(nameof(CurrentTransformMatrix), typeof(System.Windows.Media.Matrix), typeof(ZoomBorder), new UIPropertyMetadata(new System.Windows.Media.Matrix(), OnCurrentTransformMatrixPropertyChanged));

        /// <summary>
        /// Rotation in degrees. Only the difference between the old and new value is applied, on
        /// top of the current transform, so 0 then 90 turns once by 90 and 90 then 30 turns back by
        /// 60.
        /// </summary>
        public static readonly DependencyProperty CurrentRotateValueProperty =
        DependencyProperty.Register(nameof(CurrentRotateValue), typeof(int), typeof(ZoomBorder), new UIPropertyMetadata(0, OnCurrentRotateValuePropertyChanged));
        public override UIElement Child { get => base.Child;
            set
            {
                // Only a new non-null element is initialised, so setting the same element again
                // does not subscribe its handlers twice.
                if (value != null && value != this.Child)
                    this.Initialize(value);
                base.Child = value;
            }
        }

        /// <summary>
        /// Must run before any rotation or gesture, because the rotate and manipulation code cast
        /// the child's RenderTransform to MatrixTransform; this installs a fresh one and enables
        /// touch manipulation.
        /// </summary>
        public void Initialize(UIElement element)
        {
            this.child = element;
            if (child != null)
            {
                MatrixTransform matrixTransform = new MatrixTransform();
                this.child.RenderTransform = matrixTransform;
                this.child.ManipulationStarting += ZoomBorder_ManipulationStarting;
                this.child.ManipulationDelta += ZoomBorder_ManipulationDelta;
                this.child.IsManipulationEnabled = true;
            }
        }

        public int ImageWidth
        {
            get { return (int) GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public int ImageHeight
        {
            get { return (int) GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public int DefaultCropW
        {
            get { return (int)GetValue(DefaultCropWProperty); }
            set { SetValue(DefaultCropWProperty, value); }
        }
        public int DefaultCropH
        {
            get { return (int)GetValue(DefaultCropHProperty); }
            set { SetValue(DefaultCropHProperty, value); }
        }

        public System.Windows.Media.Matrix CurrentTransformMatrix
        {
            get { return (System.Windows.Media.Matrix)GetValue(CurrentTransformMatrixProperty); }
            set { SetValue(CurrentTransformMatrixProperty, value); }
        }

        /// <summary>
        /// Static callback required by the metadata; it forwards to the instance.
        /// </summary>
        private static void OnCurrentTransformMatrixPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ZoomBorderInstance = d as ZoomBorder;
            if (ZoomBorderInstance != null)
            {
                ZoomBorderInstance.OnCurrentTransformMatrixChanged(e);
            }
        }

        /// <summary>
        /// Runs only when the new matrix differs from the old one, so writing back an unchanged
        /// matrix leaves the child's transform object in place.
        /// </summary>
        private void OnCurrentTransformMatrixChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.Child != null)
            {
                this.Child.RenderTransform = new MatrixTransform((System.Windows.Media.Matrix)e.NewValue);
            }
        }

        public int CurrentRotateValue
        {
            get => (int)GetValue(CurrentRotateValueProperty);
            set { SetValue(CurrentRotateValueProperty, value); }
        }

        private static void OnCurrentRotateValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var zoomBorderInstance = d as ZoomBorder;
            if (zoomBorderInstance != null)
            {
                zoomBorderInstance.OnCurrentRotateValuePropertyChanged(e);
            }
        }

        /// <summary>
        /// Rotates by the change in degrees about (DefaultCropW / 2, DefaultCropH / 2). For
        /// example, 0 to 90 with a 400 by 300 crop turns 90 degrees about (200, 150). It then zooms
        /// in until the image covers the parent again.
        /// </summary>
        private void OnCurrentRotateValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var newValue = Convert.ToDouble(e.NewValue);
            var oldValue = Convert.ToDouble(e.OldValue);
            double primitiveChange = newValue - oldValue;

            // Requires a child that has been through Initialize; with no child yet there is
            // nothing to rotate, as for the matrix above.
            if (this.Child == null)
                return;
            // Starts from the child's current transform, so rotation composes with earlier zoom
            // and pan.
            var matrix0 = ((MatrixTransform)this.Child.RenderTransform).Matrix;
            var x = DefaultCropW / 2d;
            var y = DefaultCropH / 2d;
            matrix0.RotateAt(primitiveChange, x, y);
            this.Child.RenderTransform = new MatrixTransform(matrix0);

            // Publishes the rotated matrix before the coverage check; the final value is written
            // again after the loop.
            CurrentTransformMatrix = matrix0;

            // The parent's rectangle, placed at (0, 0) with its rendered size, is the area the
            // image must cover; Parent must be a FrameworkElement for this cast.
            System.Windows.Rect containerRect = new System.Windows.Rect(((FrameworkElement)Parent).RenderSize);

            // Ensure that border rect is always inside container
            System.Windows.Point Start = new System.Windows.Point(0, 0);
            // Corners of the image in its own coordinates, listed so that the polygon below runs
            // around the edge in order rather than crossing itself.
            System.Windows.Point End = new System.Windows.Point(ImageWidth, 0);
            System.Windows.Point End2 = new System.Windows.Point(0, ImageHeight);
            System.Windows.Point End3 = new System.Windows.Point(ImageWidth, ImageHeight);
            System.Windows.Point startTransform = matrix0.Transform(Start);
            System.Windows.Point endTransform = matrix0.Transform(End);
            System.Windows.Point end2Transform = matrix0.Transform(End2);
            System.Windows.Point end3Transform = matrix0.Transform(End3);

            // Convert to polygon
            PointF[] polyPoints =
            {
                new PointF((float)startTransform.X, (float)startTransform.Y),
                new PointF((float)endTransform.X, (float)endTransform.Y),
                new PointF((float)end3Transform.X, (float)end3Transform.Y),
                new PointF((float)end2Transform.X, (float)end2Transform.Y)
            };

            bool in1 = IsInPolygon(polyPoints, new PointF((float)containerRect.TopLeft.X, (float)containerRect.TopLeft.Y));
            bool in2 = IsInPolygon(polyPoints, new PointF((float)containerRect.TopRight.X, (float)containerRect.TopRight.Y));
            bool in3 = IsInPolygon(polyPoints, new PointF((float)containerRect.BottomRight.X, (float)containerRect.BottomRight.Y));
            bool in4 = IsInPolygon(polyPoints, new PointF((float)containerRect.BottomLeft.X, (float)containerRect.BottomLeft.Y));
            // Enlarges by 5% steps about the container centre, testing again after each, until
            // every corner is inside. Only an image that covers the centre can be enlarged to
            // cover the corners, so it stops when it does not.
            var centre = new PointF((float)(containerRect.Width / 2), (float)(containerRect.Height / 2));
            // Scaling about the centre keeps the centre a fixed point, so once the loop starts the
            // centre stays inside and each pass only grows the quadrilateral.
            while ((!in1 || !in2 || !in3 || !in4) && IsInPolygon(polyPoints, centre))
            {
                matrix0.ScaleAt(1.05, 1.05, containerRect.Width / 2, containerRect.Height / 2);
                this.Child.RenderTransform = new MatrixTransform(matrix0);
                polyPoints = new[] { matrix0.Transform(Start), matrix0.Transform(End), matrix0.Transform(End3), matrix0.Transform(End2) }
                    .Select(p => new PointF((float)p.X, (float)p.Y)).ToArray();
                in1 = IsInPolygon(polyPoints, new PointF((float)containerRect.TopLeft.X, (float)containerRect.TopLeft.Y));
                in2 = IsInPolygon(polyPoints, new PointF((float)containerRect.TopRight.X, (float)containerRect.TopRight.Y));
                in3 = IsInPolygon(polyPoints, new PointF((float)containerRect.BottomRight.X, (float)containerRect.BottomRight.Y));
                in4 = IsInPolygon(polyPoints, new PointF((float)containerRect.BottomLeft.X, (float)containerRect.BottomLeft.Y));
            }

            CurrentTransformMatrix = matrix0;
        }

        /// <summary>
        /// Even-odd ray cast: counts the edges that cross a horizontal ray running left from
        /// testPoint and returns true for an odd count. For the square (0,0), (10,0), (10,10),
        /// (0,10) and the point (5,5), only the left edge crosses, at x = 0 &lt; 5, so the result
        /// is true. An edge counts only when one end has Y less than testPoint.Y and the other has
        /// Y at or above it, so the division never sees equal Y values. A point on the polygon's
        /// lowest-Y edge, such as (0,0) here, gets no crossings and counts as outside.
        /// </summary>
        protected static bool IsInPolygon(PointF[] polygon, PointF testPoint)
        {
            bool result = false;
            int j = polygon.Count() - 1;
            for (int i = 0; i < polygon.Count(); i++)
            {
                if (polygon[i].Y < testPoint.Y && polygon[j].Y >= testPoint.Y || polygon[j].Y < testPoint.Y && polygon[i].Y >= testPoint.Y)
                {
                    if (polygon[i].X + (testPoint.Y - polygon[i].Y) / (polygon[j].Y - polygon[i].Y) * (polygon[j].X - polygon[i].X) < testPoint.X)
                    {
                        result = !result;
                    }
                }
                j = i;
            }
            return result;
        }

        private void ZoomBorder_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Makes the parent the reference frame, so ManipulationOrigin and translations arrive
            // in the parent's coordinates, the same space as the rectangle the bounds check uses.
            e.ManipulationContainer = (FrameworkElement)Parent;
            e.Handled = true;
        }

        private void ZoomBorder_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (this.child != null)
            {
                // Inertia is ended on its first delta; that delta is still applied below.
                if (e.IsInertial == true)
                    e.Complete();
                System.Windows.Media.Matrix matrix0 = ((MatrixTransform)this.Child.RenderTransform).Matrix;
                // Uses Scale.X for both axes so zoom stays uniform. Scaling comes first, about the
                // touch point, and translation follows.
                matrix0.ScaleAt(e.DeltaManipulation.Scale.X, e.DeltaManipulation.Scale.X, e.ManipulationOrigin.X, e.ManipulationOrigin.Y);
                matrix0.Translate(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);

                this.Child.RenderTransform = new MatrixTransform(matrix0);

                // Ensure that border rect is always inside container
                System.Windows.Rect ParentRect = new System.Windows.Rect(((FrameworkElement)e.ManipulationContainer).RenderSize);
                // Same corner test as the rotation handler, but against the manipulation
                // container's rectangle.
                System.Windows.Point Start = new System.Windows.Point(0, 0);
                System.Windows.Point End = new System.Windows.Point(ImageWidth, 0);
                System.Windows.Point End2 = new System.Windows.Point(0, ImageHeight);
                System.Windows.Point End3 = new System.Windows.Point(ImageWidth, ImageHeight);
                System.Windows.Point startTransform = matrix0.Transform(Start);
                System.Windows.Point endTransform = matrix0.Transform(End);
                System.Windows.Point end2Transform = matrix0.Transform(End2);
                System.Windows.Point end3Transform = matrix0.Transform(End3);

                // Convert to polygon
                PointF[] polyPoints =
                {
                    new PointF((float)startTransform.X, (float)startTransform.Y),
                    new PointF((float)endTransform.X, (float)endTransform.Y),
                    new PointF((float)end3Transform.X, (float)end3Transform.Y),
                    new PointF((float)end2Transform.X, (float)end2Transform.Y)
                };

                bool in1 = IsInPolygon(polyPoints, new PointF((float)ParentRect.TopLeft.X, (float)ParentRect.TopLeft.Y));
                bool in2 = IsInPolygon(polyPoints, new PointF((float)ParentRect.TopRight.X, (float)ParentRect.TopRight.Y));
                bool in3 = IsInPolygon(polyPoints, new PointF((float)ParentRect.BottomRight.X, (float)ParentRect.BottomRight.Y));
                bool in4 = IsInPolygon(polyPoints, new PointF((float)ParentRect.BottomLeft.X, (float)ParentRect.BottomLeft.Y));
                if (!in1 || !in2 || !in3 || !in4)
                {
                    // Undoes the step in reverse order, scaling by 1/s. The extra 1.01 then grows
                    // the image by 1% on each rejection. Complete then ends the gesture.
                    matrix0.Translate(e.DeltaManipulation.Translation.X * -1, e.DeltaManipulation.Translation.Y * -1);
                    // Example: a step of scale 1.2 at origin (100, 100) with translation (10, 0)
                    // is undone by translating (-10, 0) and then scaling by 1/1.2 about (100,
                    // 100). That leaves the previous matrix, which the next line grows by 1% about
                    // the same point.
                    matrix0.ScaleAt(1 / e.DeltaManipulation.Scale.X, 1 / e.DeltaManipulation.Scale.X, e.ManipulationOrigin.X, e.ManipulationOrigin.Y);
                    matrix0.ScaleAt(1.01, 1.01, e.ManipulationOrigin.X, e.ManipulationOrigin.Y);
                    this.Child.RenderTransform = new MatrixTransform(matrix0);
                    e.Complete();
                }
                // Written on both paths, so it holds whatever matrix the child ended with.
                CurrentTransformMatrix = matrix0;

                e.Handled = true;
            }
        }
    }
}
