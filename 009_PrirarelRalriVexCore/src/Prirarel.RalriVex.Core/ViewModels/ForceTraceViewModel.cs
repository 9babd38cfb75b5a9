/*
 * Holds the bindable drawing settings for one force trace line: fill, stroke, dash pattern,
 * thickness, visibility, tag and title. New instances start with a transparent fill, a solid line,
 * thickness 3 and visible. Reevaluate sets the title and visibility from the test or training mode
 * and a set of optional flags.
 */
using System.Windows.Media;

using Prism.Mvvm;

namespace Prirarel.RalriVex.Core.ViewModels
{
    public class ForceTraceViewModel : BindableBase
    {
        private static readonly SolidColorBrush _Transparent
            = new SolidColorBrush(Colors.Transparent);

        /// <summary>
        /// Dash 1, gap 0 draws a continuous line; this instance and the brush are static, so every
        /// trace shares them.
        /// </summary>
        private static readonly DoubleCollection _StraightLine
            = new DoubleCollection {1, 0};

        private static readonly double _DefaultStrokeThickness
            = 3;

        public ForceTraceViewModel()
        {
            fill = _Transparent;
            isVisible = true;
            strokeDashArray = _StraightLine;
            strokeThickness = _DefaultStrokeThickness;
        }

        private Brush fill;

        public Brush Fill
        {
            get { return fill; }
            set { SetProperty(ref fill, value); }
        }

        private bool isVisible;

        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }

        private Brush stroke;

        public Brush Stroke
        {
            get { return stroke; }
            set { SetProperty(ref stroke, value); }
        }

        private DoubleCollection strokeDashArray;

        public DoubleCollection StrokeDashArray
        {
            get { return strokeDashArray; }
            set { SetProperty(ref strokeDashArray, value); }
        }

        private double strokeThickness;

        public double StrokeThickness
        {
            get { return strokeThickness; }
            set { SetProperty(ref strokeThickness, value); }
        }

        private string tag;

        public string Tag
        {
            get { return tag; }
            set { SetProperty(ref tag, value); }
        }

        private string title;

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }


        public void Reevaluate(
            bool? isOneForce,
            bool? paddleIsActive,
            bool? trainingPaddleIsActive,
            string testTitle,
            string trainingTitle,
            bool isTraining = false,
            bool? isVisible = null)
        {
            // The mode picks the title and which paddle flag sets visibility; a null flag leaves
            // visibility unchanged.
            if (isTraining)
            {
                Title = trainingTitle;
                if (trainingPaddleIsActive.HasValue)
                {
                    IsVisible = trainingPaddleIsActive.Value;
                }
            }
            else
            {
                Title = testTitle;
                if (paddleIsActive.HasValue)
                {
                    IsVisible = paddleIsActive.Value;
                }
            }

            // One-force mode always makes the trace visible, whatever the paddle flags say.
            if (isOneForce == true)
                IsVisible = true;

            // The explicit override applies only when one of the three flags is true, in either
            // mode. For example, training with trainingPaddleIsActive false, paddleIsActive true
            // and isVisible true first hides the trace, then shows it. With all flags false or
            // null the override is ignored.
            if (isVisible != null)
            {
                if ((isOneForce == true) || (paddleIsActive == true) || (trainingPaddleIsActive == true))
                    IsVisible = isVisible.Value;
            }
        }
    }
}
