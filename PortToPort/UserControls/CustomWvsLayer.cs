/*
 * Sets up a layer that draws map content read from a Cvc file at the given path, using one fixed
 * set of paints for water, land and political boundaries.
 */
using Zalvedor.Core.Draw;
using Zalvedor.Core.Draw.Cvc;
using SkiaSharp;

namespace PortToPort.UserControls
{
    internal class CustomWvsLayer : CvcLayer
    {
        /// <summary>
        /// Static, so every instance shares these paints; none antialias, water outline and land
        /// stroke share one colour, and political boundaries have alpha 0, so they are stroked
        /// fully transparent.
        /// </summary>
        private static readonly CvcDisplaySettings _display = new CvcDisplaySettings()
        {
            PoliticalBoundaryStroke = new SKPaint()
            {
                Color = SKColors.Gray.WithAlpha(0),
                Style = SKPaintStyle.Stroke,
                IsAntialias = false
            },
            WaterFill = new SKPaint()
            {
                Color = new SKColor(212, 228, 242),
                Style = SKPaintStyle.Fill,
                IsAntialias = false
            },
            WaterOutlineStroke = new SKPaint()
            {
                Color = new SKColor(169, 167, 124),
                Style = SKPaintStyle.Stroke,
                IsAntialias = false
            },
            LandFill = new SKPaint()
            {
                Color = new SKColor(208, 207, 183),
                Style = SKPaintStyle.Fill,
                IsAntialias = false
            },
            LandStroke = new SKPaint()
            {
                Color = new SKColor(169, 167, 124),
                Style = SKPaintStyle.Stroke,
                IsAntialias = false
            }
        };

        /// <summary>
        /// The file is opened at construction and handed with the shared settings to the CvcLayer
        /// constructor.
        /// </summary>
        public CustomWvsLayer(string wvsPath) : base(CvcFile.OpenRead(wvsPath), _display)
        {
        }
    }
}
