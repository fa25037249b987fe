namespace ResourceScanner
{
    public enum ValueFormat { Percent, Numbers }
    /// <summary>
    /// Only Deposit targets can be opened in the X-ray window.
    /// </summary>
    public enum Kind { Tree, Log, Stump, Rock, Deposit, Nest }
}
