/*
 * Holds a per-type satellite count, made of a type character and used and tracked totals that
 * start at zero, and passes a dictionary of these counts, keyed by string, as event arguments.
 */
using System;
using System.Collections.Generic;

using Brimeto.Ssi.Interfaces.Gnss.Portable;

namespace CatalystFacadeDemo.Droid
{
	class SatelliteSummary
	{
		public char Type;
		public int Used;
		public int Tracked;

		internal SatelliteSummary(char type)
		{
			this.Type = type;
			this.Used = 0;
			this.Tracked = 0;
		}
	}

	class SatelliteSummaryUpdateArgs : EventArgs
	{
		public SatelliteSummaryUpdateArgs(Dictionary<string, SatelliteSummary> satelliteSummaries)
		{
			this.SatelliteSummaries = satelliteSummaries;
		}

		public Dictionary<string, SatelliteSummary> SatelliteSummaries { get; }
	}
}
