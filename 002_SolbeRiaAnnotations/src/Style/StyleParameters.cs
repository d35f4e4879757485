/*
 * Holds the shared style settings for annotations: color palettes with their defaults, size
 * limits, and the screen Density that scales them. The event argument classes each carry one
 * changed value, an opacity, a color or a size. StyleParameterBounds pairs a minimum with a
 * maximum.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace SolbeRia.Annotations.Style
{
    public struct StyleParameterBounds
    {
        public float Minimum { get; set; }

        public float Maximum { get; set; }

        public StyleParameterBounds(float minimum, float maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        /// <summary>
        /// Span of the range: for example, thickness bounds at Density 2 are 4 to 60, so Length is
        /// 56.
        /// </summary>
        public float Length()
        {
            return Maximum - Minimum;
        }
    }

    public class StyleParameterEventArgs<T> : EventArgs
    {
        public T Parameter { get; set; }

        public StyleParameterEventArgs(T param)
        {
            Parameter = param;
        }
    }

    public class StyleOpacityParameterEventArgs : StyleParameterEventArgs<double>
    {
        public StyleOpacityParameterEventArgs(double param)
            : base(param)
        {
        }
    }

    public class StyleColorParameterEventArgs : StyleParameterEventArgs<SKColor>
    {
        public StyleColorParameterEventArgs(SKColor param)
            : base(param)
        {
        }
    }

    public class StyleSizeParameterEventArgs : StyleParameterEventArgs<float>
    {
        public StyleSizeParameterEventArgs(float param)
            : base(param)
        {
        }
    }

    public static class StyleParameters
    {
        /// <summary>
        /// Readonly only stops the field from being replaced; any caller can still edit the list
        /// itself.
        /// </summary>
        public static readonly List<SKColor> AvailableColors = new List<SKColor>
        {
            SKColors.Black,
            SKColors.White,
            SKColors.Yellow,
            SKColors.Orange,
            SKColors.Red,
            SKColors.Violet,
            SKColors.BlueViolet,
            SKColors.DodgerBlue,
            SKColors.Green,
            SKColors.DimGray
        };
        public static readonly SKColor DefaultColor = SKColors.Red;

        /// <summary>
        /// Same as AvailableColors except that the last entry is Transparent instead of DimGray, so
        /// text can have no visible background.
        /// </summary>
        public static readonly List<SKColor> AvailableColorsTextBackgroud = new List<SKColor>
        {
            SKColors.Black,
            SKColors.White,
            SKColors.Yellow,
            SKColors.Orange,
            SKColors.Red,
            SKColors.Violet,
            SKColors.BlueViolet,
            SKColors.DodgerBlue,
            SKColors.Green,
            SKColors.Transparent
        };

        public static readonly SKColor DefaultColorTextBackgroud = SKColors.Transparent;

        public static readonly float DefaultFontSizeMinimum = 10;
        public static readonly float DefaultFontSizeMaximum = 70;

        /// <summary>
        /// Public mutable field, 1 by default; the bounds methods read it on each call, so they
        /// follow any later change.
        /// </summary>
        public static float Density = 1;

        public static StyleParameterBounds GetThicknessBounds()
        {
            // The defaults of 2 to 30 are multiplied by Density. These fields are declared below,
            // but static initializers have already run by the time this method is called.
            return new StyleParameterBounds(DefaultThicknessMinimum * Density, DefaultThicknessMaximum * Density);
        }

        public static StyleParameterBounds GetFontSizeBounds()
        {
            return new StyleParameterBounds(DefaultFontSizeMinimum * Density, DefaultFontSizeMaximum * Density);
        }

        public static readonly float DefaultThicknessMinimum = 2;
        public static readonly float DefaultThicknessMaximum = 30;
        public static readonly float DefaultRatioSize = 0.3f;
    }
}
