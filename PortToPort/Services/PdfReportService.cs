/*
 * Builds a multi-page PDF voyage report with DynamicPDF from the voyage held in VoyageService and
 * a map snapshot, saves it to a folder the user picks, then opens it. GenerateVoyageReport sets
 * the shared static fields (map control, document, page counter) before any page writer runs, so
 * the Write methods must only be called through it. The summary page is laid out by hand with a
 * running y position. Each later section fills a TableInfo, and WriteTable spreads it over as many
 * pages as needed. Every page gets the same header and a footer carrying the current page number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.PageElements;
using PortToPort.Model;
using PortToPort.UserControls;
using Font = ceTe.DynamicPDF.Font;
using Image = ceTe.DynamicPDF.PageElements.Image;
using TextAlign = ceTe.DynamicPDF.TextAlign;

namespace PortToPort.Services
{
	internal class PdfReportService
	{
		/// <summary>
		/// Static state shared by all writer methods for one report run; GenerateVoyageReport
		/// resets it each time.
		/// </summary>
		private static UcMapControl _ucMapControl;
		private static Document _document;
		/// <summary>
		/// Holds the number of the page being written; the footer reads it before the page is
		/// added, and it is incremented after each page is added.
		/// </summary>
		private static int _pageNumber;

		private const string DatePattern = "ddd dd-MMM-yyyy HH:mm";
		private const string DoublePattern = "N2";
		private const string TimeSpanPattern = @"d\.hh\:mm";

		/// <summary>
		/// Entry point. Nothing is built if the user cancels the folder dialog. Pages are added in
		/// call order, so the order of the five Write calls is the order of pages in the PDF.
		/// </summary>
		internal static void GenerateVoyageReport(UcMapControl ucMapControl)
		{
			string folderName = GetFolder();
			if (folderName == null)
			{
				return;
			}
			_ucMapControl = ucMapControl;
			_pageNumber = 1;
			_document = new Document
			{
				Creator = "PortToPort",
				Author = "PortToPort",
				Title = "Voyage Summary Report"
			};

			WriteSummaryPage();
			WriteLegDetailsPage();
			WriteLegInformationPage();
			WriteWaypointDetailsPage();
			WriteWaypointInformationPage();

			// The timestamp is to the second, so two reports saved within the same second would
			// get the same name.
			string fullPath = $@"{folderName}\PortToPortReport_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
			try
			{
				// Drawing writes the file. On failure the user gets a message and the method
				// returns before trying to open a file that was not written.
				_document.Draw(fullPath);
			}
			catch (Exception)
			{
				MessageBox.Show($"There was an error in saving the report to {fullPath} .", "Report Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			// UseShellExecute makes the shell open the PDF with whatever viewer is registered for
			// the extension.
			Process.Start(new ProcessStartInfo(fullPath) { UseShellExecute = true });
		}

		/// <summary>
		/// The page y position starts at 10, becomes 30 after the 20-point header, then 80 after
		/// the 30-point title plus 20 padding. Each section below returns its height, so the next
		/// section starts after it.
		/// </summary>
		private static void WriteSummaryPage()
		{
			Page page = new Page(PageSize.Letter, PageOrientation.Portrait, 54.0f);
			const float padding = 10f;
			float yPos = padding;

			// Page Header 
			float offsetHeight = WritePageHeader(page);
			yPos += offsetHeight;

			// Voyage Summary Report
			string titleText = $"Voyage Summary Report\n{VoyageService.Voyage.FromPort.Name} To {VoyageService.Voyage.ToPort.Name}, Distance = {VoyageService.Voyage.Distance:N} Nm";
			offsetHeight = WriteTitle(page, yPos, titleText);
			yPos += offsetHeight + padding * 2;

			// Summary Content
			float endPos = WriteSummaryContent(yPos, page);
			yPos += endPos + padding;

			// SECA content
			endPos = WriteSecaContent(yPos, page);
			yPos += endPos + padding;

			// Loadline Content
			endPos = WriteLoadlineContent(yPos, page);
			yPos += endPos + padding * 2;

			// Route Image
			WriteRouteImage(yPos, page);

			// Page Footer 
			WritePageFooter(page);

			_document.Pages.Add(page);
			_pageNumber++;
		}

		/// <summary>
		/// Each voyage leg becomes one row. Departure and arrival times carry their UTC offset for
		/// that instant, as returned by DisplayOffset; for example, an offset of -3.5 hours is
		/// shown as "-03:30".
		/// </summary>
		private static void WriteLegDetailsPage()
		{
			// Leg Details - first line in bold
			TableInfo tableInfo = new TableInfo {
				Title = "Voyage Leg Details",
				NumberOfColumns = 5,
				ColumnSizes = new List<float> { 120f, 90f, 50f, 120f, 90f },
				ColumnAlignments = new List<TextAlign> { TextAlign.Left, TextAlign.Left, TextAlign.Right, TextAlign.Left, TextAlign.Left },
				Content = new List<List<string>> {
					new List<string> { "From", "Departing(Z)", "Distance", "To", "Arriving (Z)" }
				}
			};

			foreach (VoyageLeg vl in VoyageService.Voyage)
			{
				tableInfo.Content.Add(new List<string> { vl.FromPort.Name, vl.VoyageDurationItem.Etd.DateTime.ToString(DatePattern) + "  " + TimeZoneService.DisplayOffset(vl.VoyageDurationItem.Etd.TimeZone.GetUtcOffset(vl.VoyageDurationItem.Etd.DateTime).TotalHours), vl.Distance.ToString(DoublePattern), vl.ToPort.Name, vl.VoyageDurationItem.Eta.DateTime.ToString(DatePattern) + "  " + TimeZoneService.DisplayOffset(vl.VoyageDurationItem.Eta.TimeZone.GetUtcOffset(vl.VoyageDurationItem.Eta.DateTime).TotalHours) });
			}

			// WriteTable is called without a page, so the table gets its own page or pages, a
			// silver band on every even row and a bold header row.
			WriteTable(tableInfo, firstLineInBold: true);
		}

		private static void WriteLegInformationPage()
		{
			// Leg Information - first line in bold
			TableInfo tableInfo = new TableInfo {
				Title = "Voyage Leg Information",
				NumberOfColumns = 5,
				ColumnSizes = new List<float> { 120f, 90f, 50f, 120f, 90f },
				ColumnAlignments = new List<TextAlign> { TextAlign.Left, TextAlign.Left, TextAlign.Right, TextAlign.Left, TextAlign.Left },
				Content = new List<List<string>> {
					new List<string> { "From", "In Port", "Speed", "Steaming Time", "To" }
				}
			};
			foreach (VoyageLeg vl in VoyageService.Voyage)
			{
				tableInfo.Content.Add(new List<string> { vl.FromPort.Name, vl.VoyageDurationItem.InPortDelay.ToString(TimeSpanPattern), vl.VoyageDurationItem.Speed.ToString(DoublePattern), vl.VoyageDurationItem.SteamingTime, vl.ToPort.Name });
			}
			WriteTable(tableInfo, firstLineInBold: true);
		}

		/// <summary>
		/// The three distance columns are running totals. distSoFar accumulates across the whole
		/// voyage and distRemaining counts down from the voyage distance. distInLeg restarts at
		/// zero for each leg because ETAs are measured from that leg's own ETD.
		/// </summary>
		private static void WriteWaypointDetailsPage()
		{
			// Waypoint Details - first line in bold
			TableInfo tableInfo = new TableInfo {
				Title = "Waypoint Details (Distance in Nm)",
				NumberOfColumns = 6,
				ColumnSizes = new List<float> { 105f, 105f, 105f, 50f, 50f, 50f },
				ColumnAlignments = new List<TextAlign> { TextAlign.Left, TextAlign.Left, TextAlign.Left, TextAlign.Right, TextAlign.Right, TextAlign.Right },
				Content = new List<List<string>> {
					new List<string> { "Name", "Position", "ETA(Z)", "To Previous", "To Start", "To End" }
				}
			};
			double distSoFar = 0.0;
			double distRemaining = VoyageService.Voyage.Distance;
			foreach (VoyageLeg vl in VoyageService.Voyage)
			{
				double distInLeg = 0.0;
				foreach (Waypoint wpt in vl)
				{
					distSoFar += wpt.WptDistanceToPrevious;
					distRemaining -= wpt.WptDistanceToPrevious;
					distInLeg += wpt.WptDistanceToPrevious;
					// ETA is the leg ETD plus the travel time in minutes: distance in leg / speed,
					// scaled by (1 + WeatherFactor/100), times 60. For example, 120 Nm at 12 knots
					// with a weather factor of 0 adds 600 minutes. The result is converted from
					// the ETD time zone to the zone at the waypoint, first nudged forward in
					// 5-minute steps if it falls on an invalid or ambiguous local time.
					DateTime etaAtWaypoint = (TimeZoneService.ConvertDatetimeToDatetimeAtPoint(vl.VoyageDurationItem.Etd.DateTime + new TimeSpan(0, (int)(distInLeg / vl.VoyageDurationItem.Speed * (1 + vl.VoyageDurationItem.WeatherFactor / 100) * 60), 0), vl.VoyageDurationItem.Etd.TimeZone, wpt.Position));
					TimeZoneInfo tzInfo = DALRIVIO.Utilities.TimeZones.TimeZone.GetTimeZoneAtPoint(wpt.Position.LatGeodetic.Degrees, wpt.Position.Lon.Degrees);
					// The offset is taken for the waypoint's own time zone at the converted ETA,
					// so it matches the local time shown above it in the same cell.
					tableInfo.Content.Add(new List<string> { wpt.Name, wpt.TextPosition, etaAtWaypoint.ToString(DatePattern) + Environment.NewLine + TimeZoneService.DisplayOffset(tzInfo.GetUtcOffset(etaAtWaypoint).TotalHours), wpt.WptDistanceToPrevious.ToString(DoublePattern), distSoFar.ToString(DoublePattern), distRemaining.ToString(DoublePattern) });
				}
			}
			WriteTable(tableInfo, firstLineInBold: true);
		}

		/// <summary>
		/// Uses the same per-leg ETA calculation as the waypoint details page but no running
		/// distance totals. It lists the ECA, loadline and MARPOL values held on each waypoint.
		/// </summary>
		private static void WriteWaypointInformationPage()
		{
			// Waypoint Information - first line in bold
			TableInfo tableInfo = new TableInfo {
				Title = "Waypoint Information",
				NumberOfColumns = 5,
				ColumnSizes = new List<float> { 105f, 105f, 86f, 86f, 86f },
				ColumnAlignments = new List<TextAlign> { TextAlign.Left, TextAlign.Left, TextAlign.Left, TextAlign.Left, TextAlign.Left },
				Content = new List<List<string>> {
					new List<string> { "Name", "ETA(Z)", "ECA", "Loadline", "Marpol" }
				}
			};
			foreach (VoyageLeg vl in VoyageService.Voyage)
			{
				double distInLeg = 0.0;
				foreach (Waypoint wpt in vl)
				{
					distInLeg += wpt.WptDistanceToPrevious;
					DateTime etaAtWaypoint = (TimeZoneService.ConvertDatetimeToDatetimeAtPoint(vl.VoyageDurationItem.Etd.DateTime + new TimeSpan(0, (int)(distInLeg / vl.VoyageDurationItem.Speed * (1 + vl.VoyageDurationItem.WeatherFactor / 100) * 60), 0), vl.VoyageDurationItem.Etd.TimeZone, wpt.Position));
					TimeZoneInfo tzInfo = DALRIVIO.Utilities.TimeZones.TimeZone.GetTimeZoneAtPoint(wpt.Position.LatGeodetic.Degrees, wpt.Position.Lon.Degrees);
					tableInfo.Content.Add(new List<string> { wpt.Name, etaAtWaypoint.ToString(DatePattern) + "  " + TimeZoneService.DisplayOffset(tzInfo.GetUtcOffset(etaAtWaypoint).TotalHours), wpt.WptSeca, wpt.WptLoadline, wpt.WptMarpol });
				}
			}
			WriteTable(tableInfo, firstLineInBold: true);
		}

		// Helper Methods
		private static float WritePageHeader(Page page)
		{
			float pageWidth = page.Dimensions.Body.Width;
			float pageHeight = 20.0f;

			const string leftText = "Zalvedor";
			const string rightText = "PortToPort";
			string middleText = $@"Version {VersionInfo.GetAssemblyFileVersion()}   Distance Tables Version {EngineService.GetDataVersion()}   Dated {EngineService.GetDataDate():dd-MMM-yyy}";
			Font font = Font.Helvetica;
			const int fontsize = 8;
			const int yPos = 10;
			page.Elements.Add(new Label(leftText, 0.0f, yPos, font.GetTextWidth(leftText, fontsize), fontsize, Font.Helvetica, fontsize, TextAlign.Left));
			float rightTextWidth = font.GetTextWidth(rightText, fontsize);
			page.Elements.Add(new Label(rightText, pageWidth - rightTextWidth, yPos, rightTextWidth, fontsize, Font.Helvetica, fontsize, TextAlign.Right));
			float middleTextWidth = font.GetTextWidth(middleText, fontsize);
			page.Elements.Add(new Label(middleText, pageWidth / 2.0f - middleTextWidth / 2.0f, yPos, font.GetTextWidth(middleText, fontsize), fontsize, Font.Helvetica, fontsize, TextAlign.Center));

			page.Elements.Add(new Line(0.0f, pageHeight, pageWidth, pageHeight, 1.0f, RgbColor.DimGray, LineStyle.Solid));

			return pageHeight;
		}

		/// <summary>
		/// The title label spans the full body width and has a fixed 30-point height. The height is
		/// returned whatever the text length, so a two-line title must fit in 30 points.
		/// </summary>
		private static float WriteTitle(Page page, float yPos, string text)
		{
			const float height = 30f;
			page.Elements.Add(new Label(text, 0.0f, yPos, page.Dimensions.Body.Width, height, Font.HelveticaBold, 12.0f, TextAlign.Center));
			return height;
		}

		/// <summary>
		/// The Via row lists voyage ports whose names differ from both the start and end port
		/// names. A port with the same name as either end is therefore dropped even if it is an
		/// intermediate stop.
		/// </summary>
		private static float WriteSummaryContent(float yPos, Page page)
		{
			TableInfo summaryInfo = new TableInfo {
				Title = "",
				NumberOfColumns = 5,
				ColumnSizes = new List<float> { 180f, 295f },
				ColumnAlignments = new List<TextAlign> { TextAlign.Left, TextAlign.Left }
			};
			summaryInfo.Content = new List<List<string>> {
				new List<string> { "From", VoyageService.Voyage.FromPort.Name }
			};
			summaryInfo.Content.Add(new List<string> { "Departing", VoyageService.Voyage.VoyageDurationItem.Etd.DateTime.ToString(DatePattern) + "  " + TimeZoneService.DisplayOffset(VoyageService.Voyage.VoyageDurationItem.Etd.TimeZone.GetUtcOffset(VoyageService.Voyage.VoyageDurationItem.Etd.DateTime).TotalHours) });
			summaryInfo.Content.Add(new List<string> { "Via", string.Join(", ", VoyageService.Voyage.Ports.Select(x => x.Name).Where(x => x != VoyageService.Voyage.FromPort.Name && x != VoyageService.Voyage.ToPort.Name)) });
			summaryInfo.Content.Add(new List<string> { "To", VoyageService.Voyage.ToPort.Name });
			summaryInfo.Content.Add(new List<string> { "Arriving", VoyageService.Voyage.VoyageDurationItem.Eta.DateTime.ToString(DatePattern) + "  " + TimeZoneService.DisplayOffset(VoyageService.Voyage.VoyageDurationItem.Eta.TimeZone.GetUtcOffset(VoyageService.Voyage.VoyageDurationItem.Eta.DateTime).TotalHours) });
			summaryInfo.Content.Add(new List<string> { "Steaming Time", VoyageService.Voyage.VoyageDurationItem.SteamingTime });
			summaryInfo.Content.Add(new List<string> { "Average Speed", VoyageService.Voyage.VoyageDurationItem.Speed.ToString(DoublePattern) });
			// Passing a page makes WriteTable draw onto the summary page. It returns the table's
			// visible height instead of creating new pages.
			return WriteTable(summaryInfo, yPos, false, page);
		}

		/// <summary>
		/// Laid out as two side-by-side two-value blocks: per-zone distances on the left and voyage
		/// totals on the right. Columns three and six are empty spacers.
		/// </summary>
		private static float WriteSecaContent(float yPos, Page page)
		{
			TableInfo secaInfo = new TableInfo {
				Title = "",
				NumberOfColumns = 6,
				ColumnSizes = new List<float> { 150.0f, 50.0f, 50.0f, 150.0f, 50.0f, 17f },
				ColumnAlignments = new List<TextAlign> { TextAlign.Left, TextAlign.Right, TextAlign.Left, TextAlign.Left, TextAlign.Right, TextAlign.Left }
			};
			secaInfo.Content = new List<List<string>>
			{
				new List<string> { "Baltic ECA", VoyageService.Voyage.SecaDistances.DistanceInBalticZone.ToString(DoublePattern), "", "Distance to first zone", VoyageService.Voyage.SecaDistances.DistanceToFirstZone.ToString(DoublePattern), "" },
				new List<string> { "North Sea ECA", VoyageService.Voyage.SecaDistances.DistanceInNorthSeaZone.ToString(DoublePattern), "", "Inside ECA", VoyageService.Voyage.SecaDistances.TotalSecaDistance.ToString(DoublePattern), "" },
				new List<string> { "North America East ECA", VoyageService.Voyage.SecaDistances.DistanceInUsEcaEastZone.ToString(DoublePattern), "", "Outside ECA", (VoyageService.Voyage.Distance - VoyageService.Voyage.SecaDistances.TotalSecaDistance).ToString(DoublePattern), "" },
				new List<string> { "North America West ECA", VoyageService.Voyage.SecaDistances.DistanceInUsEcaWestZone.ToString(DoublePattern), "", "Total Distance", VoyageService.Voyage.Distance.ToString(DoublePattern), "" },
				new List<string> { "California ECA", VoyageService.Voyage.SecaDistances.DistanceInCaliforniaZone.ToString(DoublePattern), "", "", "", "" },
				new List<string> { "US Islands", VoyageService.Voyage.SecaDistances.DistanceInUsIslandsZone.ToString(DoublePattern), "", "", "", "" },
				new List<string> { "US Hawaii", VoyageService.Voyage.SecaDistances.DistanceInUsHawaiiIslandsZone.ToString(DoublePattern), "", "", "", "" },
				new List<string> { "Rep. of Korea", VoyageService.Voyage.SecaDistances.DistanceInKoreaZone.ToString(DoublePattern), "", "", "", "" },
				new List<string> { "China", VoyageService.Voyage.SecaDistances.DistanceInChinaZone.ToString(DoublePattern), "", "", "", "" }
			};
			// The section label is 20 points tall, but the table starts only 10 points below its
			// top.
			page.Elements.Add(new Label("ECA Zone Information", 0.0f, yPos, page.Dimensions.Body.Width, 20f, Font.HelveticaBold, 10f, TextAlign.Left));
			yPos += 10;
			return WriteTable(secaInfo, yPos, false, page);
		}

		private static float WriteLoadlineContent(float yPos, Page page)
		{
			TableInfo loadlineInfo = new TableInfo {
				Title = "",
				NumberOfColumns = 2,
				ColumnSizes = new List<float> { 180.0f, 295.0f },
				ColumnAlignments = new List<TextAlign> { TextAlign.Left, TextAlign.Left }
			};
			loadlineInfo.Content = new List<List<string>> {
				new List<string> { "Initial Loadline Zone", VoyageService.Voyage.InitialLoadlineZone },
				new List<string> { "Governing Loadline Zones", VoyageService.Voyage.GoverningLoadlineZone },
				new List<string> { "Loadline Zones Crossed", VoyageService.Voyage.LoadlineZonesCrossed }
			};
			// Moves down 10 points before the label and 10 after it. The returned height includes
			// an extra 30 points of gap before the route image.
			yPos += 10;
			page.Elements.Add(new Label("Loadline Zone Information", 0.0f, yPos, page.Dimensions.Body.Width, 20f, Font.HelveticaBold, 10f, TextAlign.Left));
			yPos += 10;
			return WriteTable(loadlineInfo, yPos, false, page) + 30f;
		}

		private static void WriteRouteImage(float yPos, Page page)
		{
			// Renders the map control to a 640×350 bitmap placed at the left edge of the body at
			// the current y position.
			page.Elements.Add(new Image(_ucMapControl.RenderToBitmap(640, 350), 0.0f, yPos));
		}

		/// <summary>
		/// Places the footer text 20 points above the bottom of the body, with a rule 2 points
		/// above that. It uses _pageNumber as it stands, so it must run before the caller
		/// increments it.
		/// </summary>
		private static float WritePageFooter(Page page)
		{
			float pageFooterYPos = page.Dimensions.Body.Height;
			const float pageHeight = 20.0f;

			string leftText = $@"Generated By: {AppDefaultsService.AppDefaults.InstallationDefaults.UserName}, {AppDefaultsService.AppDefaults.InstallationDefaults.CompanyName} on {DateTime.Now:dd-MMM-yyy}";
			Font font = Font.Helvetica;
			const int fontsize = 8;
			page.Elements.Add(new Label(leftText, 0.0f, pageFooterYPos - pageHeight, font.GetTextWidth(leftText, fontsize), fontsize, Font.Helvetica, fontsize, TextAlign.Left));

			string rightText = $"Page {_pageNumber}";
			float rightTextWidth = font.GetTextWidth(rightText, fontsize);
			page.Elements.Add(new Label(rightText, (page.Dimensions.Body.Width - rightTextWidth), pageFooterYPos - pageHeight, rightTextWidth, fontsize, Font.Helvetica, fontsize, TextAlign.Right));

			page.Elements.Add(new Line(0f, pageFooterYPos - pageHeight - 2, page.Dimensions.Body.Width, pageFooterYPos - pageHeight - 2, 1f, RgbColor.DimGray, LineStyle.Solid));

			return pageHeight;
		}

		/// <summary>
		/// Builds a table with 10-point, 8-point Helvetica rows and a 480×550 area. Columns are
		/// taken from ColumnSizes, with ColumnAlignments read by the same index, so that list needs
		/// at least as many entries. Each Content row adds its cells in order. With a page, the
		/// table is drawn there and its visible height returned for the caller's layout. Without
		/// one, the table is paginated onto new pages and 0 is returned.
		/// </summary>
		private static float WriteTable(TableInfo tableInfo, float yPos = 50.0f, bool firstLineInBold = true, Page page = null)
		{
			var table = new Table2(0.0f, yPos, 480.0f, 550.0f);
			table.CellDefault.Padding.Value = 0.0f;
			table.CellSpacing = 2.0f;
			table.Border.Top.Color = RgbColor.Black;
			table.Border.Bottom.Color = RgbColor.Black;
			table.Border.Width = 1.0f;
			table.Border.LineStyle = LineStyle.Solid;
			int n = 0;
			foreach (float columnSize in tableInfo.ColumnSizes)
			{
				table.Columns.Add(columnSize).CellDefault.Align = tableInfo.ColumnAlignments[n++];
			}
			int k = 1;
			foreach (List<string> rowContent in tableInfo.Content)
			{
				var row = table.Rows.Add(10.0f, Font.Helvetica, 8.0f);
				row.CellDefault.VAlign = VAlign.Bottom;
				row.CellDefault.Border.LineStyle = LineStyle.None;
				foreach (string rowCellContent in rowContent)
				{
					row.Cells.Add(rowCellContent);
				}
				// k counts rows from 1, so only the first Content row, used as the column header,
				// turns bold when requested.
				if (k == 1 & firstLineInBold)
				{
					row.CellDefault.Font = Font.HelveticaBold;
				}
				// Silver banding goes on even rows only for paginated tables. Tables embedded in
				// the summary page stay unshaded.
				if (k % 2 == 0 & page == null)
				{
					row.CellDefault.BackgroundColor = Grayscale.Silver;
				}
				k++;
			}
			if (page != null)
			{
				page.Elements.Add(table);
				return table.GetVisibleHeight();
			}

			// Page Break
			while (table != null)
			{
				Page pageEx = new Page(PageSize.Letter, PageOrientation.Portrait, 54.0f);
				const float padding = 10f;
				float yPosNew = padding;
				float offsetHeight = WritePageHeader(pageEx);
				yPosNew += offsetHeight;
				WriteTitle(pageEx, yPosNew, tableInfo.Title);
				pageEx.Elements.Add(table);
				// Overflow is read after the table is placed on the page, so the fit is judged
				// against that page.
				table = table.GetOverflowRows();
				WritePageFooter(pageEx);
				_document.Pages.Add(pageEx);
				_pageNumber++;
			}
			return 0f;
		}

		/// <summary>
		/// Describes one table for WriteTable. Each inner Content list is one row of cell strings.
		/// Title is shown only when the table is paginated onto its own pages.
		/// </summary>
		private class TableInfo
		{
			public string Title { get; set; }
			public int NumberOfColumns { get; set; }
			public List<float> ColumnSizes { get; set; }
			public List<TextAlign> ColumnAlignments { get; set; }
			public List<List<string>> Content { get; set; }
		}

		/// <summary>
		/// Returns the chosen folder, or null when the dialog is not confirmed with OK or the
		/// selected path is blank; the caller treats null as a cancel.
		/// </summary>
		private static string GetFolder()
		{
			using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
			{
				dlg.Description = "Select a folder where to save the generated PDF report.\nYou may need to install Adobe Acrobat PDF Reader to open the generated file.\n(https://get.adobe.com/uk/reader/)";
				var result = dlg.ShowDialog();
				if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dlg.SelectedPath))
				{
					return dlg.SelectedPath;
				}
			}
			return null;
		}
	}
}
