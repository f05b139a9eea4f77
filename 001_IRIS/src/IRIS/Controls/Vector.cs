/*
 * Wraps an OxyPlot arrow annotation as one plotted vector that always starts at the origin and
 * keeps its drawn end point apart from the real magnitude and angle it stands for. CreateVector
 * sets the fixed look and collapses the arrow unless isVisible is already true. ChangeVectorParam
 * then redraws it from a drawn length and angle while storing the real values. The Get methods
 * format the stored values, so they show whatever the last ChangeVectorParam call left.
 */
using System;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IRIS.Controls
{
    public class Vector : ArrowAnnotation
    {
      public double lengthVector { get; set; }
      public double angleVector { get; set; }
      public double visibleLength { get; set; }
      public string titleVector { get; set; }
      public OxyColor colorVector { get; set; }
      public int numberVector { get; set; }
      public string unitOfMeasure { get; set; }
      public double visibleAngle { get; set; }
      /// <summary>
      /// While this stays false, UpdateVisibility keeps the arrow collapsed at the origin and
      /// ChangeVectorParam only clears the label.
      /// </summary>
      public bool isVisible = false;

      public Vector()
        {
            // colorVector has not been assigned yet when the constructor runs, so this copies its
            // default value; CreateVector sets the real colour.
            Color = colorVector;
        }
      
    public void CreateVector(double length, double axisPi, OxyColor color, int number, string name, string unit)
        {
            titleVector = name;
            StartPoint = new DataPoint(0, 0);
            EndPoint = new DataPoint(length, axisPi);
            Color = color;
            lengthVector = length;
            angleVector = axisPi;
            numberVector = number;
            HeadLength = 3;
            HeadWidth = 1.7;
            unitOfMeasure = unit;
            // The rotation is relative, so each further CreateVector call on the same instance
            // turns the label by another 90 degrees.
            TextRotation -= 90;
            UpdateVisibility();
        }

        public void UpdateVisibility()
        {
            // A visible vector keeps the points already set; only a hidden one is reduced to a
            // zero-length arrow.
            if (!isVisible)
            {
                this.StartPoint = new DataPoint(0,0);
                this.EndPoint = new DataPoint(0,0);
            }
        }

        public void ChangeVectorParam(double length, double axisPi, double realLength, double realAngle)
        {
            if (!isVisible)
            {
                // A hidden vector loses its label, but its end point and stored length and angle
                // stay as they were.
                this.Text = null;
                return;
            }

            this.Text = titleVector;
            StartPoint = new DataPoint(0, 0);
            EndPoint = new DataPoint(length, axisPi);
            // The label sits at 90% of the drawn length and 0.15 lower in the second coordinate,
            // e.g. length 10 and angle 1.0 give (9, 0.85).
            TextPosition = new DataPoint(length - length * 0.1, axisPi - 0.15);
            visibleLength = length;
            lengthVector = realLength;
            angleVector = realAngle;

            // Turns radians into degrees and wraps the angle into -180..180. For example, 3.5 rad
            // (200.5 degrees) becomes -159.5.
            double degrees = axisPi * 180 / Math.PI;
            if (degrees < -180)
            {
                visibleAngle = degrees + 360;
            }
            else if (degrees > 180)
            {
                visibleAngle = degrees - 360;
            }
            else
            {
                visibleAngle = degrees;
            }


            this.TextColor = OxyColors.White;
           
            // A drawn length that rounds to zero (e.g. 0.004) hides only the label and leaves the
            // arrow.
            if (Math.Round(length,2) == 0)
            {
                Text = null;
            }

            // A real length that rounds to zero collapses the arrow too, whatever drawn length was
            // passed.
            if (Math.Round(realLength, 2) == 0)
            {
                this.EndPoint = new DataPoint(0,0);
                Text = null;
            }

        }

        /// <summary>
        /// Метов ыдающий имя вектора
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            return titleVector;
        }

        /// <summary>
        /// Метод выдающий значение угла вектора
        /// </summary>
        /// <returns></returns>
        public string GetAngle()
        {
            // Rounds to whole degrees with Math.Round's default to-even rule, so -159.5 gives
            // "-160°".
            return Math.Round(visibleAngle, 0).ToString() + "°";
        }

        /// <summary>
        /// Метод выдающий значение длины вектора
        /// </summary>
        /// <returns></returns>
        public string GetLength()
        {
            // Two decimals plus the unit, e.g. 5.678 with unit "A" gives "5.68 A".
            return string.Format("{0:f2}", Math.Round(lengthVector, 2)) + " " + unitOfMeasure;
        }
    }
}
