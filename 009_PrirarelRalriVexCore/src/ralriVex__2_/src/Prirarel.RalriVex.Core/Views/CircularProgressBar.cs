/*
 * A ProgressBar that maps Value onto an Angle in degrees, which a template can draw as an arc.
 * Each value change animates Angle from its current value to the new mapped angle.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Prirarel.RalriVex.Core.Views
{
    public class CircularProgressBar : System.Windows.Controls.ProgressBar
    {
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(CircularProgressBar), new PropertyMetadata(0.0));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(CircularProgressBar), new PropertyMetadata(10.0));

        /// <summary>
        /// Degrees per unit of Value; stays NaN until the first change seen while Maximum is
        /// nonzero.
        /// </summary>
        private double coefficient = double.NaN;

        public CircularProgressBar()
        {
            ValueChanged += CircularProgressBar_ValueChanged;
        }

        public double Angle
        {
            get => (double) GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        public double StrokeThickness
        {
            get => (double) GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        private void CircularProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var pb = sender as CircularProgressBar;
            var from = pb.Angle;
            // The factor is fixed after it is first set, so a later change of Maximum is not
            // reflected. For example, Maximum 100 gives 3.6.
            if (double.IsNaN(coefficient) && pb.Maximum != 0) coefficient = 360 / pb.Maximum;
            // With a factor of 3.6, a Value of 25 maps to 90 degrees.
            var to = e.NewValue * coefficient;
            var anim = new DoubleAnimation(from, to,
                to == 0 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(250));
            // SnapshotAndReplace replaces any running animation, starting from the angle it had
            // reached.
            pb.BeginAnimation(AngleProperty, anim, HandoffBehavior.SnapshotAndReplace);
        }
    }
}
