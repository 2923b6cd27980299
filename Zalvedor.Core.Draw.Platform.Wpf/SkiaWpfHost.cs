/*
 * Adapts a SkiaSharp WPF element to IHost by turning its mouse, wheel and key events into
 * InteractionEvent values raised through OnInteraction. Each PaintSurface becomes a PaintEvent
 * that wraps the Skia surface in a SkiaNativeRenderTarget. Repaint requests share an interlocked
 * flag: RequestRepaint sets it and invalidates the element only when it was clear, and the paint
 * handler clears it again. OnPaint and OnInteraction need subscribers before the element paints or
 * receives input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Zalvedor.Core.Draw;
using Zalvedor.Core.Draw.Skia;
using SkiaSharp.Views.WPF;
using SkiaSharp.Views.Desktop;

namespace Zalvedor.Core.Draw.Platform.Wpf
{
	public class SkiaWpfHost : IHost
	{
		SkiaSharp.Views.WPF.SKElement wpfControl;
		/// <summary>
		/// Fixed at 96, the number of WPF device-independent units per inch, and reported through
		/// DisplayUnitsPerInch.
		/// </summary>
		private readonly double dpi = 96;

		// when a repaint request comes in, mark it as true
		// then in the OnPaint method, mark it as false
		// this prevents overdrawing, and allows us to just call
		// repaint without needing to worry when we should do so

		private int hasPendingRepaintRequest = 0;

		/// <summary>
		/// Handlers are attached here, so the element can raise events as soon as construction
		/// ends.
		/// </summary>
		public SkiaWpfHost(SkiaSharp.Views.WPF.SKElement el)
		{
			this.wpfControl = el;
			el.PaintSurface += OnSkiaCanvasPaint;
			this.ReceiveInteractions();
		}

		public event EventHandler<PaintEvent> OnPaint;
		public event EventHandler<InteractionEvent> OnInteraction;
		public double DisplayUnitsPerInch => this.dpi;

		private MouseEventHandler CreateMouseMovedHandler(InteractionEventKind eventKind)
		{
			return (s, ev) =>
			{
				var pos = ev.GetPosition(this.wpfControl);
				// Moves carry no wheel delta, so the third value is 0.
				this.OnInteraction(s, new InteractionEvent((float)pos.X, (float)pos.Y, 0f, eventKind));
			};
		}

		private static ClickOrTapKind ToClickOrTapKind(MouseButton wpfMouseButton)
		{
			switch (wpfMouseButton)
			{
				case MouseButton.Left: return ClickOrTapKind.Primary;
				case MouseButton.Right: return ClickOrTapKind.Secondary;
				// The middle button and any extra buttons all map to Tertiary.
				default: return ClickOrTapKind.Tertiary;
			}
		}

		private MouseButtonEventHandler CreateMouseButtonHandler(InteractionEventKind eventKind)
		{
			return (s, ev) =>
			{
				var clickKind = ToClickOrTapKind(ev.ChangedButton);

				// Only a left press focuses and captures the element, so a drag keeps reporting
				// after the pointer leaves it; a release of any button drops the capture.
				if ((ev.ButtonState == MouseButtonState.Pressed) && (ev.ChangedButton == MouseButton.Left))
				{
					// if primary button, switch focus to the canvas, and capture the mouse
					this.wpfControl.Focus();
					this.wpfControl.CaptureMouse();
				}
				else if (ev.ButtonState == MouseButtonState.Released)
				{
					// on a mouse released, release the mouse capture
					this.wpfControl.ReleaseMouseCapture();
				}


				var pos = ev.GetPosition(this.wpfControl);
				this.OnInteraction(s, new InteractionEvent((float)pos.X, (float)pos.Y, 0f, eventKind, clickKind));
			};
		}

		private MouseWheelEventHandler CreateMouseWheelHandler(InteractionEventKind eventKind)
		{
			return (s, ev) =>
			{
				var pos = ev.GetPosition(this.wpfControl);
				// Passes the raw WPF delta, for example 120 for one notch away from the user and
				// -120 for one notch toward them.
				this.OnInteraction(s, new InteractionEvent((float)pos.X, (float)pos.Y, ev.Delta, eventKind));
			};
		}

		private KeyEventHandler CreateKeyboardHandler(InteractionEventKind eventKind)
		{
			return (s, ev) => this.OnKeyboard(s, ev);
		}

		/// <summary>
		/// Request a repaint be scheduled
		/// </summary>
		public void RequestRepaint()
		{
			if (this.NeedsRepaintScheduled())
			{
				// Invoke runs synchronously on the UI thread. With two calls before a paint, the
				// first sees 0 and invalidates; the second sees 1 and does nothing.
				System.Windows.Application.Current.Dispatcher.Invoke(
					System.Windows.Threading.DispatcherPriority.Normal,
					new Action(() => this.RunRepaint())
				);
			}
		}

		private bool NeedsRepaintScheduled()
		{
			// Atomically sets the flag and returns its old value, so concurrent callers cannot
			// both see 0.
			int prevCount = Interlocked.Exchange(ref this.hasPendingRepaintRequest, 1);
			return (prevCount == 0);
		}

		public void ReceiveInteractions()
		{
			this.wpfControl.MouseDown += this.CreateMouseButtonHandler(InteractionEventKind.Start);
			this.wpfControl.MouseMove += this.CreateMouseMovedHandler(InteractionEventKind.Move);
			this.wpfControl.MouseUp += this.CreateMouseButtonHandler(InteractionEventKind.End);
			this.wpfControl.MouseWheel += this.CreateMouseWheelHandler(InteractionEventKind.Change);
			// Key presses raise an event with only the key code; key releases are not reported.
			this.wpfControl.KeyDown += this.CreateKeyboardHandler(InteractionEventKind.Start);
		}

		private void OnPaintRunning()
		{
			this.hasPendingRepaintRequest = 0;
		}

		private void OnKeyboard(object s, KeyEventArgs ev)
		{
			this.OnInteraction(s, new InteractionEvent((int)ev.Key));
		}

		/// <summary>
		/// Repaint the window now
		/// </summary>
		private void RunRepaint()
		{
			// WPF re-renders the element later, which raises PaintSurface and reaches
			// OnSkiaCanvasPaint.
			this.wpfControl.InvalidateVisual();
		}

		private void OnSkiaCanvasPaint(object sender, SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs e)
		{
			// The flag is cleared before painting, so a repaint requested during OnPaint schedules
			// another frame.
			this.OnPaintRunning();
			this.OnPaint(sender, new PaintEvent(
				new SkiaNativeRenderTarget(
					e.Surface,
					e.Info.Width,
					e.Info.Height,
					true
				)
			));
		}
	}
}
