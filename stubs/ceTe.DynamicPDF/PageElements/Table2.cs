// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using System;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.PageElements
{
	// Columns sit side by side and rows one below the other, with CellSpacing between them and
	// around them. Only the rows that end within the height are drawn; the rest go to the table
	// that GetOverflowRows returns.
	public class Table2 : PageElement
	{
		private readonly float _x;
		private readonly float _y;
		private readonly float _width;
		private readonly float _height;

		public Table2(float x, float y, float width, float height) : this(x, y, width, height, new CellDefault(), new Border(), new Column2List())
		{
		}

		private Table2(float x, float y, float width, float height, CellDefault cellDefault, Border border, Column2List columns)
		{
			_x = x;
			_y = y;
			_width = width;
			_height = height;
			CellDefault = cellDefault;
			Border = border;
			Columns = columns;
		}

		public CellDefault CellDefault { get; }
		public float CellSpacing { get; set; }
		public Border Border { get; }
		public Column2List Columns { get; }
		public Row2List Rows { get; } = new Row2List();

		public float GetVisibleHeight()
		{
			return CellSpacing + VisibleRows().Sum(row => row.Height + CellSpacing);
		}

		// Null once every row has fitted. The new table has the same place, size, columns and
		// settings.
		public Table2 GetOverflowRows()
		{
			int visible = VisibleRows().Count;
			if (visible == Rows.Count)
			{
				return null;
			}
			Table2 overflow = new Table2(_x, _y, _width, _height, CellDefault, Border, Columns) { CellSpacing = CellSpacing };
			overflow.Rows.AddRange(Rows.Skip(visible));
			return overflow;
		}

		internal override void Draw(XGraphics gfx, float left, float top)
		{
			double tableLeft = left + _x;
			double y = top + _y + CellSpacing;
			foreach ((Row2 row, float height) in VisibleRows())
			{
				double x = tableLeft + CellSpacing;
				for (int i = 0; i < row.Cells.Count; i++)
				{
					Column2 column = Columns[i];
					Color background = PickStyle(row, column, d => d.BackgroundColor);
					if (background != null)
					{
						gfx.DrawRectangle(new XSolidBrush(background.Value), x, y, column.Width, height);
					}
					if ((PickValue(row, column, d => d.Border.LineStyle) ?? LineStyle.Solid) == LineStyle.Solid)
					{
						float lineWidth = PickValue(row, column, d => d.Border.Width) ?? 1f;
						DrawRule(gfx, PickStyle(row, column, d => d.Border.Top.Color), lineWidth, x, x + column.Width, y);
						DrawRule(gfx, PickStyle(row, column, d => d.Border.Bottom.Color), lineWidth, x, x + column.Width, y + height);
					}
					List<string> lines = CellLines(row, i, out XFont font, out float padding);
					double textTop = PickValue(row, column, d => d.VAlign) == VAlign.Bottom ? y + height - padding - lines.Count * font.GetHeight() : y + padding;
					Label.DrawLines(gfx, lines, font, PickValue(row, column, d => d.Align) ?? TextAlign.Left, x + padding, textTop, column.Width - 2 * padding);
					x += column.Width + CellSpacing;
				}
				y += height + CellSpacing;
			}
			if ((Border.LineStyle ?? LineStyle.Solid) == LineStyle.Solid)
			{
				float lineWidth = Border.Width ?? 1f;
				DrawRule(gfx, Border.Top.Color, lineWidth, tableLeft, tableLeft + _width, top + _y);
				DrawRule(gfx, Border.Bottom.Color, lineWidth, tableLeft, tableLeft + _width, y);
			}
		}

		// Rows fit, with their heights, while they end within the height. The first row always counts, so a row taller
		// than the table still gets a page of its own.
		private List<(Row2 Row, float Height)> VisibleRows()
		{
			List<(Row2 Row, float Height)> rows = new List<(Row2 Row, float Height)>();
			float bottom = CellSpacing;
			foreach (Row2 row in Rows)
			{
				float height = RowHeight(row);
				bottom += height + CellSpacing;
				if (rows.Count > 0 && bottom > _height)
				{
					break;
				}
				rows.Add((row, height));
			}
			return rows;
		}

		private float RowHeight(Row2 row)
		{
			float height = row.Height;
			for (int i = 0; i < row.Cells.Count; i++)
			{
				List<string> lines = CellLines(row, i, out XFont font, out float padding);
				height = Math.Max(height, (float)(lines.Count * font.GetHeight()) + 2 * padding);
			}
			return height;
		}

		private List<string> CellLines(Row2 row, int index, out XFont font, out float padding)
		{
			Column2 column = Columns[index];
			padding = PickValue(row, column, d => d.Padding.Value) ?? 0f;
			Font cellFont = PickStyle(row, column, d => d.Font) ?? row.Font;
			font = cellFont.ToXFont(row.FontSize);
			return cellFont.Wrap(row.Cells[index], row.FontSize, column.Width - 2 * padding);
		}

		private static void DrawRule(XGraphics gfx, Color color, float width, double x1, double x2, double y)
		{
			gfx.DrawLine(new XPen((color ?? RgbColor.Black).Value, width), x1, y, x2, y);
		}

		private T PickStyle<T>(Row2 row, Column2 column, Func<CellDefault, T> get) where T : class
		{
			return get(row.CellDefault) ?? get(column.CellDefault) ?? get(CellDefault);
		}

		private T? PickValue<T>(Row2 row, Column2 column, Func<CellDefault, T?> get) where T : struct
		{
			return get(row.CellDefault) ?? get(column.CellDefault) ?? get(CellDefault);
		}
	}
}
