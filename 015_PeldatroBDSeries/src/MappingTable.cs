using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Rows of (value stored in the options, slider position, label) for the exposure sliders of
    /// the video settings forms. A value that is not in the table maps to the nearest row.
    /// </summary>
    public class MappingTable
    {
        private class Row
        {
            public double ExtValue;
            public double InValue;
            public string Representation;
        }

        private readonly List<Row> rows = new List<Row>();

        public int Count
        {
            get { return rows.Count; }
        }

        public void Add(double extValue, double inValue, string representation)
        {
            rows.Add(new Row { ExtValue = extValue, InValue = inValue, Representation = representation });
        }

        public double GetInValueByExtValue(double extValue)
        {
            return rows.OrderBy(r => Math.Abs(r.ExtValue - extValue)).First().InValue;
        }

        public double GetExtValueByInValue(double inValue)
        {
            return rows.OrderBy(r => Math.Abs(r.InValue - inValue)).First().ExtValue;
        }

        public double GetInValueByRepresentation(string representation)
        {
            return (rows.FirstOrDefault(r => r.Representation == representation) ?? rows.First()).InValue;
        }

        public string GetRepresentation(double inValue)
        {
            return rows.OrderBy(r => Math.Abs(r.InValue - inValue)).First().Representation;
        }
    }
}
