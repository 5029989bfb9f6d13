using System;

namespace IxriVia.Merge.Excel.DevData
{
    /// <summary>Kind of a tracked reference kept on the dev-data sheet.</summary>
    internal enum DevDataType { Cell, Row, Column }

    /// <summary>A cell, row or column tracked by id through a reference formula that Excel keeps up to date.</summary>
    internal abstract class DevReference
    {
        public abstract DevDataType DevType { get; }
    }

    /// <summary>The shapes of the reference formulas: ='Sheet'!B5+"id", ='Sheet'!5:5-"id", ='Sheet'!B:B*"id".</summary>
    internal static class ParserUtils
    {
        public const string SOURCE_POSITION_NONE = "#REF!";
        public const string CELL_FORMULA = "='{0}'!{1}{2}+\"{3}\"";
        public const string RANGE_FORMULA = "='{0}'!{1}:{1}{2}\"{3}\"";
        public const string OP_SINGLE_QUOTE = "'";
        public const string OP_ESCAPE_SINGLE_QUOTE = "''";
        public const string OP_ESCAPE_SINGLE_QUOTE_REPLACEMENT = "\u0001";
    }
}
