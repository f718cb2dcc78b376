// Part of the Xamarin.Forms stand-in: animations and view animations, which complete at once at their end values.
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Easing
    {
        readonly Func<double, double> _easingFunc;

        public Easing(Func<double, double> easingFunc) { this._easingFunc = easingFunc ?? throw new ArgumentNullException(nameof(easingFunc)); }

        public static readonly Easing Linear = new Easing(x => x);

        public double Ease(double v) => this._easingFunc(v);
    }

    /// <summary>Runs its callback (and its children's) with the end value when committed, then reports completion.</summary>
    public class Animation
    {
        readonly Action<double> _callback;
        readonly double _end;
        readonly Action _finished;

        public Animation() { }

        public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null, Action finished = null)
        {
            this._callback = callback ?? throw new ArgumentNullException(nameof(callback));
            this._end = end;
            this._finished = finished;
        }

        /// <summary>
        /// Calls the callback once with the end value straight away and ignores rate, length,
        /// easing and repeat; Xamarin.Forms steps the value from start to end over length
        /// milliseconds.
        /// </summary>
        public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            this.RunToEnd();
            finished?.Invoke(this._end, false);
        }

        void RunToEnd()
        {
            this._callback?.Invoke(this._end);
            this._finished?.Invoke();
        }
    }

    public static class ViewExtensions
    {
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Task.FromResult(false);
        }
    }
}
