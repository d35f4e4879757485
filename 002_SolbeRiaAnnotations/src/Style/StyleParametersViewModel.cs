/*
 * Holds the current annotation drawing style (colors, opacity and a size ratio) and pushes each
 * change to the owning annotations view model. Colors run in one of two modes: with
 * DoubleColorsEnabled there are separate internal and external colors, otherwise a single global
 * color is used and the tool decides which side is transparent. Palette entries are bound to
 * commands that route into SelectColors, which updates the current colors and the palette
 * selection marks. Size is kept as a ratio that is mapped into font-size or thickness bounds
 * depending on the tool. Opening the parameters panel records a pending history style change for
 * the selected path, and closing it commits that change through SaveStyleChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeRia.Annotations.History;
using SolbeRia.Annotations.Tools;
using SolbeRia.Annotations.Utils;
using SkiaSharp;

namespace SolbeRia.Annotations.Style
{
    public class StyleParametersViewModel : AnnotationsHelperViewModelBase
    {
        /// <summary>
        /// Set by SelectColors whenever a call actually changes a color, and only ever OR-ed, so
        /// nothing shown resets it; once true, SetDefaultStyleForTool stops replacing internal and
        /// external colors.
        /// </summary>
        private bool _colorsHaveBeenChangedManually;

        /// <summary>
        /// Opacity is kept on the 0–255 scale and cast to byte when applied as an alpha channel.
        /// </summary>
        private double _currentOpacity = 255;
        /// <summary>
        /// Ratio shared by CurrentSize and CurrentVisualSize; GetCurrentSizeForTool turns it into
        /// an absolute size.
        /// </summary>
        private float _currentSize = StyleParameters.DefaultRatioSize;
        private bool _opacityChangesEnabled;

        private SKColor _currentInternalColor = StyleParameters.DefaultColor;
        private SKColor _currentExternalColor = SKColors.Transparent;
        private SKColor _currentGlobalColor = StyleParameters.DefaultColor;

        private SKColor _currentTextBackgroundColor = StyleParameters.DefaultColorTextBackgroud;

        /// <summary>
        /// Colors whose alpha is 0 stay as they are, so a transparent side never becomes visible;
        /// any other color gets its alpha replaced, e.g. opaque red with opacity 128 gives alpha
        /// 128.
        /// </summary>
        private SKColor CurrentInternalColorWithAlpha => CurrentInternalColor.Alpha != SKColors.Transparent.Alpha ? CurrentInternalColor.WithAlpha((byte)CurrentOpacity) : CurrentInternalColor;
        private SKColor CurrentExternalColorWithAlpha => CurrentExternalColor.Alpha != SKColors.Transparent.Alpha ? CurrentExternalColor.WithAlpha((byte)CurrentOpacity) : CurrentExternalColor;

        /// <summary>
        /// The setter does nothing unless DoubleColorsEnabled, and the getter is private, so
        /// outside code reads the color through GetCurrentInternalColor.
        /// </summary>
        public SKColor CurrentInternalColor
        {
            private get => _currentInternalColor;
            set
            {
                if (DoubleColorsEnabled)
                {
                    _currentInternalColor = value;
                    OnPropertyChanged(nameof(CurrentInternalColor));
                    OnPropertyChanged(nameof(CurrentInternalColorWithAlpha));
                    _annotationsVM.StyleCurrentColorChanged(internalColor: _currentInternalColor);
                }
            }
        }

        public SKColor CurrentExternalColor
        {
            private get => _currentExternalColor;
            set
            {
                if (DoubleColorsEnabled)
                {
                    _currentExternalColor = value;
                    OnPropertyChanged(nameof(CurrentExternalColor));
                    OnPropertyChanged(nameof(CurrentExternalColorWithAlpha));
                    _annotationsVM.StyleCurrentColorChanged(externalColor: _currentExternalColor);
                }
            }
        }

        /// <summary>
        /// In single-color mode the global color serves as the fill, except for tools whose default
        /// shape is not solid, which get Transparent; withAlpha is ignored in that mode, so opacity
        /// is not applied to the returned global color.
        /// </summary>
        public SKColor GetCurrentInternalColor(bool withAlpha = false, AnnotationToolType? tool = null)
        {
            if (!DoubleColorsEnabled)
            {
                if (tool.HasValue && !tool.Value.IsDefaultShapeSolid())
                {
                    return SKColors.Transparent;
                }
                return CurrentGlobalColor;
            }

            return withAlpha ? CurrentInternalColorWithAlpha : CurrentInternalColor;
        }

        /// <summary>
        /// Mirror of GetCurrentInternalColor: in single-color mode solid tools get a transparent
        /// outline and all others get the global color, so each tool ends up with the global color
        /// on exactly one side.
        /// </summary>
        public SKColor GetCurrentExternalColor(bool withAlpha = false, AnnotationToolType? tool = null)
        {
            if (!DoubleColorsEnabled)
            {
                if (tool.HasValue && tool.Value.IsDefaultShapeSolid())
                {
                    return SKColors.Transparent;
                }
                return CurrentGlobalColor;
            }

            return withAlpha ? CurrentExternalColorWithAlpha : CurrentExternalColor;
        }


        private bool _doubleColorsEnabled;
        /// <summary>
        /// Switching modes does not copy colors between the global and internal/external values.
        /// </summary>
        public bool DoubleColorsEnabled { get => _doubleColorsEnabled; set { _doubleColorsEnabled = value; OnPropertyChanged(nameof(DoubleColorsEnabled)); } }

        public SKColor CurrentGlobalColor
        {
            get => _currentGlobalColor;
            set
            {
                _currentGlobalColor = value;
                OnPropertyChanged(nameof(CurrentGlobalColor));
                OnPropertyChanged(nameof(CurrentGlobalColorWithAlpha));
                // Unlike the internal and external setters, this one has no mode guard and always
                // notifies the annotations view model.
                _annotationsVM.StyleCurrentColorChanged(null, null, _currentGlobalColor);
            }
        }

        public SKColor CurrentGlobalColorWithAlpha => CurrentGlobalColor.Alpha != SKColors.Transparent.Alpha ? CurrentGlobalColor.WithAlpha((byte)CurrentOpacity) : CurrentGlobalColor;

        public SKColor CurrentTextBackgroundColor
        {
            get => _currentTextBackgroundColor;
            set
            {
                _currentTextBackgroundColor = value;
                OnPropertyChanged(nameof(CurrentTextBackgroundColor));
                OnPropertyChanged(nameof(CurrentTextBackgroundColorWithAlpha));
                _annotationsVM.StyleCurrentColorChanged(backgroundColor: _currentTextBackgroundColor);
            }
        }

        public SKColor CurrentTextBackgroundColorWithAlpha => CurrentTextBackgroundColor.Alpha != SKColors.Transparent.Alpha ? CurrentTextBackgroundColor.WithAlpha((byte)CurrentOpacity) : CurrentTextBackgroundColor;

        public bool OpacityChangesEnabled { get => _opacityChangesEnabled; set { _opacityChangesEnabled = value; OnPropertyChanged(nameof(OpacityChangesEnabled)); } }

        /// <summary>
        /// Writes are ignored unless OpacityChangesEnabled; every derived WithAlpha color and the
        /// percentage are re-notified because they all read this value.
        /// </summary>
        public double CurrentOpacity
        {
            get => _currentOpacity;
            set
            {
                if (OpacityChangesEnabled)
                {
                    _currentOpacity = value;
                    OnPropertyChanged(nameof(CurrentOpacity));
                    OnPropertyChanged(nameof(CurrentInternalColorWithAlpha));
                    OnPropertyChanged(nameof(CurrentExternalColorWithAlpha));
                    OnPropertyChanged(nameof(CurrentGlobalColorWithAlpha));
                    OnPropertyChanged(nameof(CurrentTextBackgroundColorWithAlpha));
                    OnPropertyChanged(nameof(CurrentOpacityPercent));
                    _annotationsVM.StyleCurrentOpacityChanged(_currentOpacity);
                }
            }
        }

        /// <summary>
        /// Maps 0–255 to 0–1, e.g. 128 gives about 0.502.
        /// </summary>
        public float CurrentOpacityPercent => (float)CurrentOpacity / 255f;

        /// <summary>
        /// Sets the size ratio and tells the annotations view model through
        /// StyleCurrentSizeChanged.
        /// </summary>
        public float CurrentSize
        {
            get => _currentSize;
            set
            {
                _currentSize = value;
                OnPropertyChanged(nameof(CurrentSize));
                OnPropertyChanged(nameof(CurrentAbsoluteSizeWODensity));
                OnPropertyChanged(nameof(CurrentAbsoluteSizeHalf));
                OnPropertyChanged(nameof(CurrentAbsoluteSizeWODensityplus));
                OnPropertyChanged(nameof(CurrentAbsoluteSizeHalfplus));
                _annotationsVM.StyleCurrentSizeChanged();
            }
        }

        /// <summary>
        /// Writes the same field as CurrentSize but does not call StyleCurrentSizeChanged, so
        /// SetCurrentSize can show a loaded size without pushing it back as a change.
        /// </summary>
        public float CurrentVisualSize
        {
            get => _currentSize;
            set
            {
                _currentSize = value;
                OnPropertyChanged(nameof(CurrentVisualSize));
                OnPropertyChanged(nameof(CurrentSize));
                OnPropertyChanged(nameof(CurrentAbsoluteSizeWODensity));
                OnPropertyChanged(nameof(CurrentAbsoluteSizeHalf));
                OnPropertyChanged(nameof(CurrentAbsoluteSizeWODensityplus));
                OnPropertyChanged(nameof(CurrentAbsoluteSizeHalfplus));
            }
        }

        /// <summary>
        /// Pencil thickness divided by screen density; e.g. with thickness bounds 1 to 21, ratio
        /// 0.5 and density 2 this gives 11 / 2 = 5.5, the plus variant 9.5, and the halves 2.75 and
        /// 4.75.
        /// </summary>
        public float CurrentAbsoluteSizeWODensity => GetCurrentSizeForTool(AnnotationToolType.Pencil) / StyleParameters.Density;
        public float CurrentAbsoluteSizeWODensityplus => CurrentAbsoluteSizeWODensity + 4;

        public float CurrentAbsoluteSizeHalf => CurrentAbsoluteSizeWODensity / 2;
        public float CurrentAbsoluteSizeHalfplus => CurrentAbsoluteSizeWODensityplus / 2;


        private bool _parametersDisplayed;
        public virtual bool ParametersDisplayed { get => _parametersDisplayed; set { _parametersDisplayed = value; OnPropertyChanged(nameof(ParametersDisplayed)); } }

        /// <summary>
        /// Built once in the constructor from the shared palettes; each entry carries the command
        /// that selects its color.
        /// </summary>
        public List<AnnotationColorToolViewModel> InternalColors { get; set; }
        public List<AnnotationColorToolViewModel> ExternalColors { get; set; }
        public List<AnnotationColorToolViewModel> Colors { get; set; }
        public List<AnnotationColorToolViewModel> TextBackgroundColors { get; set; }

        public MutexCommand<SKColor> SelectInternalColorCommand { get; set; }
        public MutexCommand SelectExternalColorCommand { get; set; }
        public MutexCommand SelectGlobalColorCommand { get; set; }
        public MutexCommand SelectTextBackgroundColorCommand { get; set; }

        public MutexCommand ToggleParametersCommand { get; set; }


        /// <summary>
        /// Commands are created before the palette lists because each list entry captures its
        /// command. The closing SelectColors call syncs the selection marks with the initial
        /// colors; DoubleColorsEnabled is still false at that point, so only the global and
        /// text-background palettes are marked.
        /// </summary>
        public StyleParametersViewModel(AnnotationsViewModelBase annotVM) : base(annotVM)
        {
            SelectInternalColorCommand = new MutexCommand<SKColor>(color => SelectColors(internalColor: color), CanSelectInternalColor);
            SelectExternalColorCommand = new MutexCommand<SKColor>(color => SelectColors(externalColor: color), CanSelectExternalColor);
            SelectGlobalColorCommand = new MutexCommand<SKColor>(color => SelectColors(globalColor: color));
            SelectTextBackgroundColorCommand = new MutexCommand<SKColor>(color => SelectColors(backgroundColor: color));

            // The panel cannot be toggled while the Hand tool is active.
            ToggleParametersCommand = new MutexCommand(() => ToggleParameters(), () => _annotationsVM.CurrentTool != AnnotationToolType.Hand);

            InternalColors = StyleParameters.AvailableColors.Select(c => new AnnotationColorToolViewModel(c, SelectInternalColorCommand)).ToList();
            ExternalColors = StyleParameters.AvailableColors.Select(c => new AnnotationColorToolViewModel(c, SelectExternalColorCommand)).ToList();
            Colors = StyleParameters.AvailableColors.Select(c => new AnnotationColorToolViewModel(c, SelectGlobalColorCommand)).ToList();
            TextBackgroundColors = StyleParameters.AvailableColorsTextBackgroud.Select(c => new AnnotationColorToolViewModel(c, SelectTextBackgroundColorCommand, c == SKColors.Transparent)).ToList();

            SelectColors(CurrentInternalColor, CurrentExternalColor, CurrentGlobalColor, CurrentTextBackgroundColor);
        }


        /// <summary>
        /// An external color is allowed unless the relevant tool (the selected path's tool if a
        /// path is selected, otherwise the current tool) is Pencil or Line. On refusal it also
        /// clears the palette entry's mark, so the color must be one of ExternalColors, since the
        /// Find result is dereferenced.
        /// </summary>
        private bool CanSelectExternalColor(SKColor color)
        {
            var selectedPath = _annotationsVM.SelectedPath;
            var hasPath = selectedPath != null;
            bool canDoubleSelect = hasPath && selectedPath.Tool != AnnotationToolType.Pencil && selectedPath.Tool != AnnotationToolType.Line;
            var canSelect = (!hasPath && _annotationsVM.CurrentTool != AnnotationToolType.Pencil && _annotationsVM.CurrentTool != AnnotationToolType.Line)
                || canDoubleSelect;

            if (!canSelect)
            {
                ExternalColors.Find(a => a.Value == color).IsSelected = false;
            }

            return canSelect;
        }

        /// <summary>
        /// Transparent is refused for Pencil and Line, whether taken from the selected path or the
        /// current tool, and any color is refused when the selected path is Horodatage. E.g. no
        /// selection, current tool Line: Transparent gives false, a solid color gives true. A
        /// refused color must be in InternalColors for the Find below.
        /// </summary>
        private bool CanSelectInternalColor(SKColor color)
        {
            var selectedPath = _annotationsVM.SelectedPath;
            bool hasPath = selectedPath != null;
            bool canSelectAlone = ((!hasPath 
                && (_annotationsVM.CurrentTool != AnnotationToolType.Line || color != SKColors.Transparent))
                && (_annotationsVM.CurrentTool != AnnotationToolType.Pencil || color != SKColors.Transparent));
            bool canSelectWithPath = hasPath 
                && (selectedPath.Tool != AnnotationToolType.Line || color != SKColors.Transparent)
                && (selectedPath.Tool != AnnotationToolType.Pencil || color != SKColors.Transparent)
                && (selectedPath.Tool != AnnotationToolType.Horodatage);
            var canSelect = canSelectAlone || canSelectWithPath;

            if (!canSelect)
            {
                InternalColors.Find(a => a.Value == color).IsSelected = false;
            }

            return canSelect;
        }

        /// <summary>
        /// Null arguments leave that color untouched. Internal and external colors apply only in
        /// double-color mode, matching the guards in their setters, and each applied color re-marks
        /// its palette so exactly the entries equal to the new value are selected.
        /// </summary>
        public virtual void SelectColors(SKColor? internalColor = null, SKColor? externalColor = null, SKColor? globalColor = null, SKColor? backgroundColor = null)
        {
            var previousInternalColor = CurrentInternalColor;
            var previousExternalColor = CurrentExternalColor;
            var previousGlobalColor = CurrentGlobalColor;
            var previousBackgroundColor = CurrentTextBackgroundColor;

            if (DoubleColorsEnabled)
            {
                if (internalColor.HasValue)
                {
                    CurrentInternalColor = internalColor.Value;
                    foreach(AnnotationColorToolViewModel c in InternalColors)
                    {
                        c.IsSelected = c.Value == CurrentInternalColor;
                    }
                }
                if (externalColor.HasValue)
                {
                    CurrentExternalColor = externalColor.Value;
                    foreach(AnnotationColorToolViewModel c in ExternalColors)
                    {
                        c.IsSelected = c.Value == CurrentExternalColor;
                    }
                }
            }

            if (globalColor.HasValue)
            {
                CurrentGlobalColor = globalColor.Value;
                foreach (AnnotationColorToolViewModel c in Colors)
                {
                    c.IsSelected = c.Value == CurrentGlobalColor;
                }
            }

            if (backgroundColor.HasValue)
            {
                // The text background acts as a toggle: picking the current background again
                // resets it to Transparent, while picking a different one sets it.
                if (CurrentTextBackgroundColor != backgroundColor.Value)
                {
                    CurrentTextBackgroundColor = backgroundColor.Value;
                }
                else
                {
                    CurrentTextBackgroundColor = SKColors.Transparent;
                }

                foreach (AnnotationColorToolViewModel c in TextBackgroundColors)
                {
                    c.IsSelected = c.Value == CurrentTextBackgroundColor;
                }
            }

            // Compares against the snapshot taken on entry, so a call whose values match the
            // current ones does not set the flag.
            _colorsHaveBeenChangedManually |= previousInternalColor != CurrentInternalColor || previousExternalColor != CurrentExternalColor || previousGlobalColor != CurrentGlobalColor || previousBackgroundColor != CurrentTextBackgroundColor;
        }


        /// <summary>
        /// Applies per-tool default colors, but only while no SelectColors call has changed a color
        /// yet. Arrow, Text, Line and Pencil get the default color inside and a transparent
        /// outside; every other tool gets the reverse. In single-color mode these internal/external
        /// calls have no effect.
        /// </summary>
        public void SetDefaultStyleForTool(AnnotationToolType tool)
        {
            if (!_colorsHaveBeenChangedManually)
            {
                if (new List<AnnotationToolType> { AnnotationToolType.Arrow, AnnotationToolType.Text, AnnotationToolType.Line, AnnotationToolType.Pencil }.Contains(tool))
                {
                    SelectColors(internalColor: StyleParameters.DefaultColor, externalColor: SKColors.Transparent);
                }
                else
                {
                    SelectColors(internalColor: SKColors.Transparent, externalColor: StyleParameters.DefaultColor);
                }
            }

            // Runs regardless of the flag, so Pencil and Line never keep a transparent internal
            // color.
            if (tool == AnnotationToolType.Pencil || tool == AnnotationToolType.Line)
            {
                if (CurrentInternalColor == SKColors.Transparent)
                {
                    SelectColors(internalColor: StyleParameters.DefaultColor);
                }
            }

            if (tool == AnnotationToolType.Text)
            {
                SelectColors(backgroundColor: StyleParameters.DefaultColorTextBackgroud);
            }
        }

        /// <summary>
        /// Linear interpolation of the ratio into the tool's bounds, e.g. font bounds 8 to 48 with
        /// ratio 0.25 gives 8 + 0.25 × 40 = 18.
        /// </summary>
        public float GetCurrentSizeForTool(AnnotationToolType tool)
        {
            StyleParameterBounds fontBounds = StyleParameters.GetFontSizeBounds();
            StyleParameterBounds thicknessBounds = StyleParameters.GetThicknessBounds();
            float min = tool.IsTextTool() ? fontBounds.Minimum : thicknessBounds.Minimum;
            float max = tool.IsTextTool() ? fontBounds.Maximum : thicknessBounds.Maximum;

            return min + CurrentSize * (max - min);
        }

        public void UpdateCurrentStyle(SKColor? internalColor = null, SKColor? externalColor = null, SKColor? backgroundColor = null, byte? opacity = null, float? size = null, AnnotationToolType? tool = null)
        {
            // In single-color mode the global color comes from internalColor unless it is
            // Transparent, in which case externalColor is used; a null internalColor passes null.
            // The background is passed only when it differs from the current one, because passing
            // the same value would toggle it to Transparent.
            SelectColors(internalColor, externalColor, !DoubleColorsEnabled ? (internalColor != SKColors.Transparent ? internalColor : externalColor) : null, backgroundColor != CurrentTextBackgroundColor ? backgroundColor : null);

            if (opacity.HasValue)
            {
                CurrentOpacity = opacity.Value;
            }
            // Size is applied only together with a tool, since the tool selects which bounds
            // convert it to a ratio.
            if (size.HasValue && tool.HasValue)
            {
                SetCurrentSize(size.Value, tool.Value);
            }
        }

        /// <summary>
        /// Inverse of GetCurrentSizeForTool with an upper clamp only, e.g. bounds 8 to 48: value 28
        /// gives 0.5, value 60 gives 1.3 which is stored as 1, and a value below the minimum stays
        /// negative.
        /// </summary>
        public void SetCurrentSize(float value, AnnotationToolType tool)
        {
            StyleParameterBounds fontBounds = StyleParameters.GetFontSizeBounds();
            StyleParameterBounds thicknessBounds = StyleParameters.GetThicknessBounds();
            float min = tool.IsTextTool() ? fontBounds.Minimum : thicknessBounds.Minimum;
            float max = tool.IsTextTool() ? fontBounds.Maximum : thicknessBounds.Maximum;
            
            float ratio = (value - min) / (max - min);
            CurrentVisualSize = ratio > 1 ? 1 : ratio;
        }

        public SKPaint GetCurrentDrawPaint(AnnotationToolType tool)
        {
            bool isTextTool = tool.IsTextTool();
            float size = GetCurrentSizeForTool(tool);

            // The factory paints are cloned so that changing size and style here does not alter
            // the shared instances; colors are not set on the returned paint.
            SKPaint paint = isTextTool ? SkiaPaintFactory.TextPaint.Clone() : SkiaPaintFactory.DrawPaint.Clone();

            paint.TextSize = isTextTool ? size : 0;
            paint.StrokeWidth = !isTextTool ? size : 0;
            // Arrows and text are filled; every other tool draws strokes.
            paint.Style = (tool == AnnotationToolType.Arrow || isTextTool) ? SKPaintStyle.Fill : SKPaintStyle.Stroke;

            return paint;
        }


        /// <summary>
        /// forceClosure always closes the panel. Opening records the selected path's current style
        /// as a pending history change, and closing commits it through SaveStyleChanges.
        /// </summary>
        public void ToggleParameters(bool forceClosure = false)
        {
            ParametersDisplayed = !ParametersDisplayed && !forceClosure;

            if (ParametersDisplayed)
            {
                // Pending pencil paths are drawn first, which can change the selection, so the
                // selected path is read afterwards.
                _annotationsVM.DrawCurrentPencilPaths();

                var selectedPath = _annotationsVM.SelectedPath;
                if (selectedPath != null)
                {
                    _annotationsVM.History.SetCurrentStyleChange(new StyleChangeHistory(selectedPath.Id, selectedPath.InternalColor, selectedPath.ExternalColor, selectedPath.BackgroundColor, selectedPath.StrokeSize, selectedPath.Alpha));
                }
            }
            else
            {
                SaveStyleChanges();
            }
        }

        /// <summary>
        /// previousSelected lets a caller commit the pending change for a path that was selected
        /// before the selection moved. The change is confirmed only when the recorded snapshot
        /// differs from the path's present values.
        /// </summary>
        public void SaveStyleChanges(SKPathContainer previousSelected = null)
        {
            var path = previousSelected ?? _annotationsVM.SelectedPath;
            var lastChanges = _annotationsVM.History.GetCurrentStyleChange();
            if (path != null && lastChanges != null && lastChanges.HasChanged(path.InternalColor, path.ExternalColor, path.BackgroundColor, path.StrokeSize, path.Alpha))
            {
                _annotationsVM.History.ConfirmCurrentStyleChange();

                // While the panel stays open, a new snapshot is started for the now-selected path
                // so later edits are tracked as a separate history entry.
                if (ParametersDisplayed)
                {
                    path = _annotationsVM.SelectedPath;
                    if (path != null)
                    {
                        _annotationsVM.History.SetCurrentStyleChange(new StyleChangeHistory(path.Id, path.InternalColor, path.ExternalColor, path.BackgroundColor, path.StrokeSize, path.Alpha));
                    }
                }
            }
        }

        /// <summary>
        /// Half of the current tool's absolute size, e.g. a thickness of 10 gives 5.
        /// </summary>
        public float GetDeltaFromPencilSize() => GetCurrentSizeForTool(_annotationsVM.CurrentTool) / 2;
    }
}
