namespace Belsarel.Utilities.AXLibrary
{
    /// <summary>
    /// An expression of the AX parser, as held by AXSequenceException.
    /// </summary>
    public class Expression
    {
    }
}
