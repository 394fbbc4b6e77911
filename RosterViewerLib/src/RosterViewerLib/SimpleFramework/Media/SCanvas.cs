/*
 * Abstract drawing surface that records nested state changes (transform, clip, opacity, effect) on
 * stacks and leaves the actual drawing and backend updates to subclasses. Each Push method records
 * its kind on contextStackTypes and saves what it needs on the matching stack. Pop reads that kind
 * to decide which stack to unwind, so pushes and pops must pair in last-in-first-out order.
 * Transform and opacity compose with the current value, while clips and effects are handed to
 * AddClip/AddEffect and removed with the same object.
 */
using RosterViewerLib.SimpleFramework.Media.Effects;
using System.Collections.Generic;

namespace RosterViewerLib.SimpleFramework.Media
{
    public abstract class SCanvas
    {
        /// <summary>
        /// Records the order of every push. Its count always equals the combined counts of the four
        /// value stacks.
        /// </summary>
        protected Stack<StackItem> contextStackTypes = new Stack<StackItem>();
        /// <summary>
        /// Holds the transform that was in force before each PushTransform, so Pop can restore it.
        /// </summary>
        protected Stack<Matrix> transformStack = new Stack<Matrix>();
        protected Stack<SGeometry> clipStack = new Stack<SGeometry>();
        protected Stack<SEffect> effectStack = new Stack<SEffect>();
        protected Stack<double> opacityStack = new Stack<double>();

        public enum StackItem
        {
            Transform,
            Clip,
            Opacity,
            Effect
        }

        /// <summary>
        /// The setter calls UpdateCanvasTransform on every assignment, including the restore that
        /// Pop performs.
        /// </summary>
        public Matrix CurrentTransform
        {
            get
            {
                return _currentTransform;
            }
            set
            {
                _currentTransform = value;
                UpdateCanvasTransform();
            }
        }

        public abstract void DrawGeometry(SBrush brush, Pen pen, SGeometry geometry, double[] xGuidelines, double[] yGuidelines);
        public void DrawGeometry(SBrush brush, Pen pen, SGeometry geometry)
        {
            DrawGeometry(brush, pen, geometry, null, null);
        }
        public abstract void DrawLine(Pen pen, SPoint point1, SPoint point2);
        public abstract void DrawRectangle(SBrush brush, Pen pen, SRect sRect);
        public abstract void DrawRoundedRectangle(SBrush brush, Pen pen, SRect sRect, double radiusX, double radiusY);
        public abstract void DrawText(SimpleFormattedText formattedText, SBrush foreground, SPoint sPoint);
        public abstract void DrawGlyphRun(SBrush brush, SGlyphTypeface glyphTypeface, int bidiLevel, bool isSideways, double renderingEmSize, ushort[] glyphIndices, SPoint baselineOrigin, double[] advanceWidths);

        public void PushTransform(STransform transform)
        {
            contextStackTypes.Push(StackItem.Transform);
            transformStack.Push(CurrentTransform);
            // The pushed matrix is multiplied on the left of the current one. The result is
            // assigned through the property so the subclass is notified.
            CurrentTransform = (transform.Value * CurrentTransform);
        }

        public void PushOpacity(double opacity)
        {
            contextStackTypes.Push(StackItem.Opacity);
            opacityStack.Push(currentOpacity);
            // Opacity accumulates by multiplication. For example, pushing 0.5 and then 0.5 gives
            // 0.25; the first Pop restores 0.5 and the second restores 1.
            currentOpacity *= opacity;
            UpdateCanvasOpacity();
        }

        public void PushEffect(SEffect effect)
        {
            contextStackTypes.Push(StackItem.Effect);
            effectStack.Push(effect);
            AddEffect(effect);
        }

        public void PushClip(SGeometry clip)
        {
            contextStackTypes.Push(StackItem.Clip);
            clipStack.Push(clip);
            AddClip(clip);
        }

        public void Pop()
        {
            // Stack<T>.Pop throws InvalidOperationException when there are more Pops than Pushes.
            switch (contextStackTypes.Pop())
            {
                case StackItem.Transform:
                    CurrentTransform = transformStack.Pop();
                    break;

                case StackItem.Clip:
                    // The clip object removed is the same one that PushClip passed to AddClip.
                    RemoveClip(clipStack.Pop());
                    break;

                case StackItem.Effect:
                    RemoveEffect(effectStack.Pop());
                    break;

                case StackItem.Opacity:
                    currentOpacity = opacityStack.Pop();
                    UpdateCanvasOpacity();
                    break;
            }
        }

        public abstract void UpdateCanvasTransform();
        protected abstract void UpdateCanvasOpacity();
        protected abstract void AddEffect(SEffect effect);
        protected abstract void RemoveEffect(SEffect effect);
        protected abstract void AddClip(SGeometry clip);
        protected abstract void RemoveClip(SGeometry clip);

        /// <summary>
        /// Starts as Identity. It is set through the field, so UpdateCanvasTransform is not called
        /// at construction.
        /// </summary>
        private Matrix _currentTransform = Matrix.Identity;
        /// <summary>
        /// Starts at 1, fully opaque, as the base that PushOpacity multiplies.
        /// </summary>
        protected double currentOpacity = 1;
    }
}
