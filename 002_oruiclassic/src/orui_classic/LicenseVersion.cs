namespace orui_classic
{
    /// <summary>
    /// The licence the program runs under. Without an activation key it is the demo licence.
    /// </summary>
    public enum LicenseVersion
    {
        Demo
    }
}
