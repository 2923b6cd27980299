/*
 * Clears the whole canvas to one flat colour, the same RGB as CustomWvsLayer's WaterFill, and
 * draws nothing else.
 */
using Zalvedor.Core.Draw;
using SkiaSharp;
using System.Threading.Tasks;

namespace PortToPort.UserControls
{
    internal class BaseLayer : LayerBase
    {
        public BaseLayer()
        {
        }

        public override Task RenderInContextAsync(IRenderContext rc)
        {
            rc.DrawingContext.GetCanvas().Clear(new SKColor(212, 228, 242));
            return Task.CompletedTask;
        }
    }
}
