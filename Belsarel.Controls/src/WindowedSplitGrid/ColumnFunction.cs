namespace Belsarel.Controls.WindowedSplitGrid
{
    /// <summary>
    /// The conversion a WindowedSplitGridItem applies to each cell; "" for non-empty input means
    /// the conversion failed.
    /// </summary>
    public delegate string ColumnFunction(string value);
}
