/*
 * Stores a vector icon as an ordered list of filled geometries with a nominal size and draws it
 * into table cells. DrawContent checks that the size plus margins fits, centers the icon and calls
 * Draw. Draw and DrawScaled both end in RenderElements, with scale 1 or with factors taken from a
 * target size. Disabled drawing fades each color through FadeColor.
 */
using System;
using System.Collections.Generic;
using RosterViewerLib.SimpleFramework.Media;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace Optimization {
    internal class TableImage : IDynamicTableImage {
        internal String label;

        /// <summary>
        /// Drawn in insertion order, so later elements paint over earlier ones.
        /// </summary>
        private List<ColoredGeometry> elements = new List<ColoredGeometry>();

        /// <summary>
        /// Nominal size; DrawScaled and DrawContent compare against it.
        /// </summary>
        internal SSize size = new SSize(0, 0);

        public TableImage() {
        }

        public TableImage(SSize aSize) {
            this.size = aSize;
        }

        public TableImage(SSize aSize, String aLabel) {
            this.size = aSize;
            this.label = aLabel;
        }

        public override String ToString() {
            return this.label != null ? this.label : "Image";
        }

        internal void AddElement(String aColorString, String aIconGeometry) {
            SSolidColorBrush sSolidColorBrush = new SSolidColorBrush(SColor.ParseColor(aColorString));
            SGeometry sGeometry = GraphicsInterface.Current.GeometryParse(aIconGeometry);
            ColoredGeometry coloredGeometry = new ColoredGeometry(sSolidColorBrush, sGeometry);
            this.elements.Add(coloredGeometry);
        }

        internal void DrawScaled(IDrawingContext aContext, SPoint aPosition, bool aIsEnabled, double aWidth, double aHeight) {
            // The factor is 1 when the target matches; otherwise it is target over nominal, so a
            // 16-wide image drawn 32 wide scales by 2.
            double num = (aWidth == this.size.Width ? 1 : aWidth / this.size.Width);
            double num1 = (aHeight == this.size.Height ? 1 : aHeight / this.size.Height);
            this.RenderElements(aContext, aPosition, aIsEnabled, num, num1);
        }

        internal void Draw(IDrawingContext aContext, SPoint aPosition, bool aIsEnabled) {
            this.RenderElements(aContext, aPosition, aIsEnabled, 1, 1);
        }

        internal void RenderElements(IDrawingContext aContext, SPoint aPosition, bool aIsEnabled, double aScaleX, double aScaleY) {
            STransformGroup sTransformGroup = GraphicsInterface.Current.CreateTransformGroup();
            // An identity scale is skipped; the translation to aPosition is always added after any
            // scale.
            if (aScaleX != 1 || aScaleY != 1)
                sTransformGroup.AddChild(GraphicsInterface.Current.CreateScaleTransform(aScaleX, aScaleY));
            sTransformGroup.AddChild(GraphicsInterface.Current.CreateTranslateTransform(aPosition.X, aPosition.Y));
            // Each push is matched by the Pop below, so the transform does not leak into later
            // drawing on the context.
            aContext.PushTransform(sTransformGroup);
            for (int i = 0; i < this.elements.Count; i++) {
                ColoredGeometry coloredGeometry = this.elements[i];
                SGeometry sGeometry = coloredGeometry.geometry;
                SBrush sBrush;
                
                // Disabled drawing makes a new faded brush per element and leaves the stored brush
                // unchanged.
                if (!aIsEnabled)
                    sBrush = new SSolidColorBrush(TableImage.FadeColor(coloredGeometry.brush.Color));
                else
                    sBrush = coloredGeometry.brush;

                aContext.DrawGeometry(sBrush, null, sGeometry);
            }
            aContext.Pop();
        }

        internal static SColor FadeColor(SColor a) {
            byte num = 38;
            // Alpha is capped at 38 with RGB kept: alpha 255 becomes 38, while alpha 20 stays as
            // it is.
            if (a.a <= num)
                return a;
            else
                return SColor.FromArgb(num, a.r, a.g, a.b);
        }

        public CellLayoutResult DrawContent(IDrawingContext aContext, double aLeft, double aTop, double aWidth, ColumnHorizontalAlignment aAlignment, double aHeight, double aLeftMargin, double aRightMargin, bool aIsMeasureOnly, double aTopMargin, double aBottomMargin, CellStyle aCellStyle) {
            double imageHeight = this.size.Height;
            double imageWidth = this.size.Width;
            double requiredWidth = imageWidth + aLeftMargin + aRightMargin;
            double requiredHeight = imageHeight + aTopMargin + aBottomMargin;
            // Margins only decide fit; when image plus margins exceed the cell, nothing is drawn
            // and false is returned with the required sizes.
            if (requiredWidth > aWidth || requiredHeight > aHeight)
                return new CellLayoutResult(false, default(SPoint), imageWidth, requiredWidth, imageHeight, requiredHeight);

            // The icon is centered in the full cell: a 16-wide image in a 40-wide cell sits 12
            // from aLeft.
            double offsetX = (aWidth - imageWidth) / 2;
            double offsetY = (aHeight - imageHeight) / 2;
            SPoint position = new SPoint(aLeft + offsetX, aTop + offsetY);
            if (!aIsMeasureOnly) {
                // A missing cell style counts as enabled; the image is drawn at nominal size, not
                // scaled.
                bool isEnabled = aCellStyle == null || aCellStyle.IsEnabled;
                this.Draw(aContext, position, isEnabled);
            }
            return new CellLayoutResult(true, position, imageWidth, requiredWidth, imageHeight, requiredHeight);
        }
    }

    internal class ColoredGeometry {
        internal SSolidColorBrush brush;

        internal SGeometry geometry;

        internal ColoredGeometry(SSolidColorBrush aBrush, SGeometry aGeometry) {
            this.brush = aBrush;
            this.geometry = aGeometry;
        }
    }
}
