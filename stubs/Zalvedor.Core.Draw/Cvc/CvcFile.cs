// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer's shoreline format is not known; this reads its own plain one.
//
// A .cvcf file is UTF-8 text, one feature a line; blank lines and lines starting with '#' are skipped:
//   L lon,lat lon,lat ...   a land polygon (closed by itself)
//   W lon,lat lon,lat ...   a water polygon inside land (lake, inland sea), drawn over the land
//   B lon,lat lon,lat ...   a political boundary line (open)
// Points are decimal degrees, invariant culture, longitude first (-180..180), then latitude (-90..90), split by
// spaces. A feature may cross 180 degrees between two points; each step takes the short way round.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Zalvedor.Core.Geo;

namespace Zalvedor.Core.Draw.Cvc
{
	public class CvcFile
	{
		private CvcFile(List<(char Kind, SPoint[] Points)> features)
		{
			this.Features = features;
		}

		internal IReadOnlyList<(char Kind, SPoint[] Points)> Features { get; }

		/// <summary>
		/// Reads the whole file; a relative path is taken from the program's folder.
		/// </summary>
		public static CvcFile OpenRead(string path)
		{
			var features = new List<(char Kind, SPoint[] Points)>();
			foreach (string line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, path)))
			{
				if (line.Length == 0 || line[0] == '#')
					continue;

				var points = line.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries)
					.Select(pair => pair.Split(','))
					.Select(lonLat => new SPoint(double.Parse(lonLat[1], CultureInfo.InvariantCulture), double.Parse(lonLat[0], CultureInfo.InvariantCulture)))
					.ToArray();
				features.Add((line[0], points));
			}
			return new CvcFile(features);
		}
	}
}
